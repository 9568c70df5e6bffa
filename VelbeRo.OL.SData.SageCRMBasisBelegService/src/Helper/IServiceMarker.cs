/*
 * Describes an SData service operation rather than a resource: it has no operation or paging
 * flags, but an invocation mode and separate request and response property definition collections.
 */
using System.Diagnostics.CodeAnalysis;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  public interface IServiceMarker
  {
    BatchingMode BatchingMode { get; set; }
    bool HasTemplate { get; set; }
    InvocationMode InvocationMode { get; set; }
    PropertyDefinitionCollection RequestPropertyDefinitions { get; set; }
    PropertyDefinitionCollection ResponsePropertyDefinitions { get; set; }
    string Name { get; set; }
    string Documentation { get; set; }
    string Path { get; set; }
  }
}
