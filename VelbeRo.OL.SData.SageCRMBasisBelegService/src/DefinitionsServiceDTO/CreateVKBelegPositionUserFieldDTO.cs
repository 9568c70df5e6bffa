/*
 * Defines one user-field record for VK Beleg positions, tagged with the source table
 * KHKVKBelegePositionen. Given a non-empty ResourceDefinitionCollection, it fetches the definition
 * stored under its own Name and writes each property's DefaultValue into the container by property
 * name. A null or empty collection, or a name not found, writes nothing. The other constructors
 * only set CanPost and HasTemplate.
 */
using System.Linq;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    [UserFieldsSource(SourceTablename = "KHKVKBelegePositionen")]
    public class CreateVKBelegPositionUserFieldDTO : AbstractServiceResourceDTO
    {
        private ResourceDefinitionCollection _resourceDefinitions;
        public CreateVKBelegPositionUserFieldDTO() : base("CreateVKBelegPositionUserField", "CreateVKBelegPositionUserFields", true)
        {
        }

        public CreateVKBelegPositionUserFieldDTO(ResourceDefinitionCollection ResourceDefinitions) : base("CreateVKBelegPositionUserField", "CreateVKBelegPositionUserFields", true)
        {
            _resourceDefinitions = ResourceDefinitions;

            if (_resourceDefinitions != null && _resourceDefinitions.Any())
            {
                ResourceDefinition resDef = null;
                // TryGetByName reports a miss through its result, so an unknown name skips the
                // loop instead of stopping construction. A definition with three properties yields
                // three defaulted entries.
                if (_resourceDefinitions.TryGetByName(Name, out resDef))
                {
                    foreach (PropertyDefinition propDef in resDef.Properties)
                    {
                        this[propDef.Name] = propDef.DefaultValue;
                    }
                }
            }
        }

        public CreateVKBelegPositionUserFieldDTO(Sagede.Core.Data.IDataContainerElement DataContainer) : base(DataContainer)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateVKBelegPositionUserFieldDTO(string name, string pluralName) : base(name, pluralName, true)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateVKBelegPositionUserFieldDTO(string name, string pluralName, bool createList) : base(name, pluralName, createList)
        {
            CanPost = true;
            HasTemplate = true;
        }
    }
}
