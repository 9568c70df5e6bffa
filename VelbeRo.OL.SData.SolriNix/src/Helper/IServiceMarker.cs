/*
 * Declares the settable description of a service operation: its batching and invocation modes, its
 * request and response property definitions, and its name, documentation and path.
 */
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper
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
