/*
 * Typed collection of CreateBelegPositionDTO elements with no members of its own.
 */
using Sagede.Core.Data;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
	public class CreateBelegPositionenDTO : DataContainerSet<CreateBelegPositionDTO>
    {
    }
}
