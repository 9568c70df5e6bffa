/*
 * Holds the metadata of a service, such as its name, batching and invocation mode, request and
 * response property definitions, and documentation. The constructor sets the name and turns
 * HasTemplate on. Here HasTemplate is a plain property with no fallback to another flag.
 */
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public abstract class AbstractService : IServiceMarker
    {
        public string Name { get; set; }
        public BatchingMode BatchingMode { get; set; }
        public bool HasTemplate { get; set; }
        public InvocationMode InvocationMode { get; set; }
        public PropertyDefinitionCollection RequestPropertyDefinitions { get; set; }
        public PropertyDefinitionCollection ResponsePropertyDefinitions { get; set; }
        public string Documentation { get; set; }
        public string Path { get; set; }

        protected AbstractService(string name)
        {
            Name = name;
            // Standart
            HasTemplate = true;
        }
    }
}
