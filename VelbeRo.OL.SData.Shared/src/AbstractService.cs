/*
 * Base for service descriptions implementing IServiceMarker. The name-taking constructor sets Name
 * and turns HasTemplate on. It leaves invocation mode, batching mode, documentation, path and both
 * property definition collections at their defaults for subclasses to assign.
 */
using Sagede.Shared.SData.Schema;

// ReSharper disable CheckNamespace
namespace VelbeRo.OL.SData.Shared
// ReSharper restore CheckNamespace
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

        private AbstractService()
        {

        }

        public AbstractService(string name)
        {
            Name = name;
            HasTemplate = true;
        }
    }
}
