/*
 * Typed set of CreateEKBelegUserFieldDTO entries, adding nothing to DataContainerSet.
 */
using System.Web;
using Sagede.Core.Data;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateEKBelegUserFieldsDTO : DataContainerSet<CreateEKBelegUserFieldDTO>
    {
        public CreateEKBelegUserFieldsDTO()
        {
        }
    }
}
