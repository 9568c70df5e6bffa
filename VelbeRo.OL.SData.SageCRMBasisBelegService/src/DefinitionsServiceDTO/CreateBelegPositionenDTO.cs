/*
 * A typed set of CreateBelegPositionDTO items, held by the request as its CreateBelegPositionen
 * child.
 */
using Sagede.Core.Data;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBelegPositionenDTO : DataContainerSet<CreateBelegPositionDTO>
    {
        public CreateBelegPositionenDTO()
            : base()
        { }
    }
}
