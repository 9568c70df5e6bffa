/*
 * Declares the three schema properties, Mandant, IsValid and ResultMessage, that a result response
 * exposes.
 */
using Sagede.Shared.SData.Schema;

 

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsSpecific
{
  public interface IResultResponse
  {
    PropertyDefinition Mandant { get; }
    PropertyDefinition IsValid { get; }
    PropertyDefinition ResultMessage { get; }
  }
}
