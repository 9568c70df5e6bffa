/*
 * Binds the request DTO to the fixed name CreateBasisBelegServiceRequestSample for both singular
 * and plural, passing false for createList.
 */
using System.Web;

using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;

using Sagede.Core.Data;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBasisBelegServiceRequestDTOResource : CreateBasisBelegServiceRequestDTO
    {
        public CreateBasisBelegServiceRequestDTOResource() : base("CreateBasisBelegServiceRequestSample", "CreateBasisBelegServiceRequestSample", false) { }
    }
}
