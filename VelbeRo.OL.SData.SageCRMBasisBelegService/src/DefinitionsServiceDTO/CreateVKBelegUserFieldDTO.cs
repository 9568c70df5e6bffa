/*
 * Defines a user-field record for VK Belege, with source table KHKVKBelege. The
 * ResourceDefinitionCollection constructor looks up the definition under this object's Name and
 * copies each property's default value into the container. Nothing is written when the collection
 * is null or empty or holds no matching name. The parameterless constructor does no lookup, and
 * the others only set the capability flags.
 */
using System.Linq;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    [UserFieldsSource(SourceTablename = "KHKVKBelege")]
    public class CreateVKBelegUserFieldDTO : AbstractServiceResourceDTO
    {
        private ResourceDefinitionCollection _resourceDefinitions;

        public CreateVKBelegUserFieldDTO() : base("CreateVKBelegUserField", "CreateVKBelegUserFields", true)
        {
        }

        public CreateVKBelegUserFieldDTO(ResourceDefinitionCollection ResourceDefinitions) : base("CreateVKBelegUserField", "CreateVKBelegUserFields", true)
        {
            _resourceDefinitions = ResourceDefinitions;

            if (_resourceDefinitions != null && _resourceDefinitions.Any())
            {
                ResourceDefinition resDef = null;
                if (_resourceDefinitions.TryGetByName(Name, out resDef))
                {
                    foreach (PropertyDefinition propDef in resDef.Properties)
                    {
                        // Values are keyed by property name, so two properties sharing a name
                        // leave only the last DefaultValue in place.
                        this[propDef.Name] = propDef.DefaultValue;
                    }
                }
            }
        }

        public CreateVKBelegUserFieldDTO(Sagede.Core.Data.IDataContainerElement DataContainer) : base(DataContainer)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateVKBelegUserFieldDTO(string name, string pluralName) : base(name, pluralName, true)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateVKBelegUserFieldDTO(string name, string pluralName, bool createList) : base(name, pluralName, createList)
        {
            CanPost = true;
            HasTemplate = true;
        }
    }
}
