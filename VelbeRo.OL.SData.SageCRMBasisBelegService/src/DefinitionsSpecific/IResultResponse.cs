/*
 * Declares the Mandant, IsValid and ResultMessage schema properties that a result resource
 * exposes.
 */
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsSpecific
{
    public interface IResultResponse
    {
        PropertyDefinition Mandant { get; }

        PropertyDefinition IsValid { get; }

        PropertyDefinition ResultMessage { get; }
    }
}
