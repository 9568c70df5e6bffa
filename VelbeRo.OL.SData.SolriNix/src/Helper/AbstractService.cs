/*
 * Base for service descriptors implementing IServiceMarker, holding name, batching and invocation
 * modes, request and response property definitions, documentation and path as settable properties.
 */
using System.Xml.Serialization;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.ServerScripting;

namespace VelbeRo.OL.SData.SolriNix.Helper {
	public abstract class AbstractService: IServiceMarker
	{
		private AbstractService() { }
		/// <summary>
		/// Subclasses must call this constructor because the parameterless one is private; it sets
		/// the name and turns HasTemplate on.
		/// </summary>
		public AbstractService(string name)
		{
			this.Name = name;
			this.HasTemplate = true;
		}

		public string Name { get; set; }
		public BatchingMode BatchingMode { get; set; }
		public bool HasTemplate { get; set; }
		public InvocationMode InvocationMode { get; set; }
		public PropertyDefinitionCollection RequestPropertyDefinitions { get; set; }
		public PropertyDefinitionCollection ResponsePropertyDefinitions { get; set; }
		public string Documentation { get; set; }
		public string Path { get; set; }
	}
}
