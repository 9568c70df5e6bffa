/*
 * Binds the response DTO to the fixed name CreateBasisBelegServiceResponseSample for both singular
 * and plural, passing false for createList.
 */
using System.Web;

using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;

using Sagede.Core.Data;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBasisBelegServiceResponseDTOResource : CreateBasisBelegServiceResponseDTO
    {
        public CreateBasisBelegServiceResponseDTOResource() : base("CreateBasisBelegServiceResponseSample", "CreateBasisBelegServiceResponseSample", false) { }
    }
}
