using System;
using System.Collections.Generic;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Shared.SData.Schema;
using System.Reflection;
using System.Linq;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories
{
    /// <summary>
    /// Builds the catalog of marker-implementing resource classes once, on first access of the
    /// singleton instance.
    /// </summary>
    public class SpecificResourceFactory : SingletonBase<SpecificResourceFactory>
    {
        private SpecificResourceFactory()
        {
            BuildResourceCatalog();
        }
        
        private void BuildResourceCatalog()
        {
            var type = typeof(ISpecificResourceMarker);
            // Scans every loaded assembly; the query is lazy, so it is re-evaluated each time
            // _types is enumerated, and only assemblies loaded at that moment are seen.
            _types = FactoryAssemblies.Loaded().SelectMany(s => s.GetTypes())
                .Where(p => type.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        private IEnumerable<Type> _types;

        public void StartBuildAll(SchemaDefinition schema)
        {
            // Each resource class needs a public parameterless constructor and public Name,
            // PluralName and CreateList properties, read by reflection.
            foreach (var t in _types)
            {
                var resource = Activator.CreateInstance(t);

                // A resource counts as built once a schema type named Name + "--list" exists, so
                // resources already built as children of another are not built twice.
                if (schema.Types.FirstOrDefault(x => x.Name == resource.GetType().GetProperty("Name").GetValue(resource, null) as string + "--list") == null)
                    BuildSingleResources(resource, schema);
            }
        }

        /// <summary>
        /// Maps a resource template into a schema resource definition: plain properties are copied
        /// by name, PropertyDefinition properties are added as schema properties, and Kind
        /// relationships trigger building the referenced resource first.
        /// </summary>
        public bool BuildSingleResources(object resource, SchemaDefinition schema)
        {
            DevInternalLogger.LogVerbose(() => $"SpecificResourceFactory: build resource '{resource.GetType().GetProperty("PluralName").GetValue(resource, null)}'.");

            //collect all non propertydefinitions (they descripe individual (or exceptional with own complex types, like sub collections or refs for resources) resource features)
            var resourceProperties = resource.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

            //output container function CreateResourceDefinition 
            var resourceObject = schema.CreateResourceDefinition(
                resource.GetType().GetProperty("Name").GetValue(resource, null).ToString(), //Name
                resource.GetType().GetProperty("PluralName").GetValue(resource, null).ToString(), //PluralName
                Convert.ToBoolean(resource.GetType().GetProperty("CreateList").GetValue(resource, null))); //CreateList

            //  .. map them automatically 
            foreach (var definiedProperty in resourceProperties) 
            {
                // These three values are already passed to CreateResourceDefinition and must not
                // be copied again.
                if (definiedProperty.Name != "Name" && //skip property with name Name 
                    definiedProperty.Name != "PluralName" && //skip property with name PluralName 
                    definiedProperty.Name != "CreateList") //skip property with name CreateList 
                {
                    // Properties with no writable counterpart on the definition are only logged,
                    // never fatal.
                    var targetProperty = resourceObject.GetType().GetProperty(definiedProperty.Name);

                    if (targetProperty != null && targetProperty.CanWrite)
                        targetProperty.SetValue(resourceObject,
                            resource.GetType().GetProperty(definiedProperty.Name).GetValue(resource, null));
                    else
                        DevInternalLogger.LogInformation($"Property '{definiedProperty.Name}' not supported by target object");
                }
            }

            //create propertydefinitions
            var resourcePropertyDefinitions = resource.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));

            //special handling for resources which have a reference/relationship to other resources
            //special handling for properties which have overrides defined
            foreach (var rpD in resourcePropertyDefinitions)
            {
                // Only a RelationshipAttribute whose relationship is Kind takes this path; other
                // relationships are handled like ordinary properties below.
                if (rpD.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                {
                    var kindName = ((PropertyDefinition)rpD.GetValue(resource, null)).Name;
                    var isAlreadyBuildedType = schema.Types.FirstOrDefault(x => x.Name == kindName + "--list");

                    #region REF|Relationship->KIND (we have to understand that this could easily request the whole db in worst case (or when used as header in $select) - so you have to act and resolve/remove this to use it more meaningful ;-) )
                    // The referenced resource must be in the schema before its list type can be
                    // assigned to this property.
                    if (isAlreadyBuildedType == null)
                    {
                        // A class named "<kindName>Resource" is preferred. Otherwise matching is by
                        // substring of the class name, so the first catalog class whose name
                        // contains kindName wins.
                        var lookupKindResource = _types.FirstOrDefault(res => res.Name == kindName + "Resource")
                                                 ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));
                        if (lookupKindResource != null)
                        {
                            // Recursion has no cycle guard of its own; it relies on the "--list"
                            // check above for resources already built.
                            var newresource = Activator.CreateInstance(lookupKindResource);

                            DevInternalLogger.LogVerbose(() => $"SpecificResourceFactory: Dive deeper to build childresource '{newresource.GetType().GetProperty("PluralName").GetValue(newresource, null)}'.");

                            //recursive call to enable creation of sub resources
                            BuildSingleResources(newresource, schema);

                            DevInternalLogger.LogVerbose(() => $"SpecificResourceFactory: building childresource '{newresource.GetType().GetProperty("PluralName").GetValue(newresource, null)}' finished. " + $"Now build master resource '{resource.GetType().GetProperty("PluralName").GetValue(resource, null)}' properties.");
                        }
                        else
                        {
                            // A Kind relationship naming a resource with no matching template
                            // class stops the whole schema build.
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }
                    #endregion

                    // since we build recursively we might already hit this pdef so it has type assigned already.
                    isAlreadyBuildedType = schema.Types.FirstOrDefault(x => x.Name == kindName + "--list");
                    // Here the property value is used without a null check, unlike the ordinary
                    // branch below.
                    var realproperty = (PropertyDefinition)rpD.GetValue(resource, null);

                    //assign type reference to propertydefinition
                    if (isAlreadyBuildedType != null) //(can be null when starting with complex child)
                        realproperty.Type = isAlreadyBuildedType;

                    //avoid squashed data tables
                    if(realproperty != null) realproperty.CanSort = false;

                    // The same PropertyDefinition instance from the template is added, so changes
                    // to it are visible through the template too.
                    resourceObject.Properties.Add(realproperty);
                    DevInternalLogger.LogVerbose(()=> $"SpecificResourceFactory: property '{realproperty.Name}' added successfully.");
                }
                else
                {
                    // Any failure while reading or overriding a property is wrapped, with the
                    // original exception kept as the inner one.
                    try
                    {
                        var realproperty = (PropertyDefinition)rpD.GetValue(resource, null);
                        // A null property value skips overrides but is still added to the property
                        // list below.
                        if (realproperty != null)
                        {
                            //exclude sorting for all defined complexkind types in model since thats squashing biz logic data in our case (wouldnt display anything)
                            //--because of that and it doesnt make send we will ban it for now.
                            realproperty.CanSort = false;

                            //get a DEFINED override for this property (we simply currently dont allow multiple overriding attributes on this model-resource-builder-orchestration-level, please see 2nd param 'false')
                            var overEx =
                                resource.GetType().GetProperties().FirstOrDefault(
                                    pro =>
                                        pro.PropertyType == typeof(PropertyDefinition) && //search for (other) PropertyDefinitions
                                        pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() //with override attribute
                                        && pro.Name == realproperty.Name); //which name is identical

                            //use attribute of overridden propertydefinition or (if bjet has'nt been overridden use origin propertydefinition (hope thats the right one then (problem: that attribute has default values for some property if not overridden))
                            realproperty.CanGet = ResolvePropertyOverrideValue<Boolean>(overEx, realproperty.CanGet, "CanGet");
                            // Each Resolve call falls back to the current value when no override
                            // attribute or no explicit setting exists.
                            realproperty.CanPut = ResolvePropertyOverrideValue<bool>(overEx, realproperty.CanPut, "CanPut");
                            realproperty.IsReadOnly = ResolvePropertyOverrideValue<bool>(overEx, realproperty.IsReadOnly, "IsReadOnly");
                            realproperty.IsUniqueKey = ResolvePropertyOverrideValue<bool>(overEx, realproperty.IsUniqueKey, "IsUniqueKey");
                            realproperty.Label = ResolvePropertyOverrideValue<string>(overEx, realproperty.Label, "Label");
                            // Name is overridden after the override lookup, which matched on the
                            // original name.
                            realproperty.Name = ResolvePropertyOverrideValue<string>(overEx, realproperty.Name, "Name");
                            realproperty.IsNillable = ResolvePropertyOverrideValue<bool>(overEx, realproperty.IsNillable, "IsNillable");
                            realproperty.DefaultValue = ResolvePropertyOverrideValue<string>(overEx, realproperty.DefaultValue, "DefaultValue");
                        }

                        resourceObject.Properties.Add(realproperty);
                        DevInternalLogger.LogVerbose(() => $"SpecificResourceFactory: property '{realproperty.Name}' added successfully.");
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException(
                            "Error in build up propertydefinitions based on defined and maybe overridden propertydefinitions",
                            ex);
                    }
                }
            }

            //return operation success
            return true;
        }


        /// <summary>
        /// Search for PropertyDefinitionOverride attribute to check if any override property was specified and is therefore not null. If not, return origin value (if set).
        /// </summary>
        /// <param name="overrideFlaggedpropertyInfo">PropertyInfo which may have PropertyDefinitionOverride attribute applied</param>
        /// <param name="originValue">Value in PropertyDefintion in model which might have been overridden.</param>
        /// <param name="propertyName">Compareable name.</param>
        /// <returns>Return original value in the case that property value wasn't specified in PropertyDefinitionOverride attribute.</returns>
        private T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            //search in user defined propertydefinitionoverride attributes for this value
            if (overrideFlaggedpropertyInfo == null)
                return (T) originValue;
            
            // Only the first override attribute is used.
            var overAttributes = 
                (PropertyDefinitionOverrideDataresourcePartsAttribute) 
                overrideFlaggedpropertyInfo.GetCustomAttributes(
                    typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), 
                    false).
                    FirstOrDefault();

            // Only properties recorded as explicitly set on the attribute override the original,
            // so attribute defaults never replace model values.
            if (overAttributes != null && overAttributes.AttributePropertySet[propertyName])
            {
                //read and return from overridden attribute property
                return
                    overAttributes.GetPropValue<T>(propertyName);
            }
            else
            {
                //return original value since we can't find a override for this property
                DevInternalLogger.LogVerbose(() => "SpecificResourceFactory: ResolvePropertyOverrideValue > Override attribute does not exist!");
                // The cast throws if originValue is null and T is a value type.
                return (T)originValue;
            }
        }
    }
}
