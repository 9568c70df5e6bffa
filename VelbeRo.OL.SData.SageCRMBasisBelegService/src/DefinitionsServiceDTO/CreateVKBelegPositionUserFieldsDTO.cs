/*
 * Typed set of CreateVKBelegPositionUserFieldDTO entries, which CreateBelegPositionDTO attaches as
 * its VK user-field child.
 */
using System.Web;
using Sagede.Core.Data;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateVKBelegPositionUserFieldsDTO : DataContainerSet<CreateVKBelegPositionUserFieldDTO>
    {
        public CreateVKBelegPositionUserFieldsDTO()
        {
        }
    }
}
