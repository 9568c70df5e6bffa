/*
 * Builds SData schema resource definitions from template classes found at run time. The
 * singleton's constructor records every concrete class that implements IGenericResourceMarker.
 * StartBuildAll instantiates each template and calls BuildSingleResources, which reads the
 * template's properties by reflection and first builds any child resources named by relationship
 * properties. It then runs the template's SQL with Top(0) to turn each result column into a
 * PropertyDefinition. ResourceDataSource maps a resource name back to its template to hand the
 * query and settings to the data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Core.Modules;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SolriNix.Helper.Extensions;

namespace VelbeRo.OL.SData.SolriNix.Helper.Factories
{
    /// <summary>
    /// Builds the SData resource definitions from the resource templates.
    /// </summary>
    public class GenericResourceFactory
        : SingletonBase<GenericResourceFactory>
    {
        #region Construtors

        /// <summary>
        /// Prevents a default instance of the <see cref="GenericResourceFactory" /> class from being created.
        /// </summary>
        private GenericResourceFactory()
        {
            // The catalog is set up here, once per singleton instance, before any build or lookup
            // uses _types.
            this.BuildResourceCatalog();
        }


        #endregion

        /// <summary>
        /// Holds a deferred LINQ query, not a list: each enumeration (every foreach and
        /// FirstOrDefault below) calls GetTypes again over the assemblies captured at construction.
        /// </summary>
        private IEnumerable<Type> _types;
          
        /// <summary>
        /// Builds the resource catalog.
        /// </summary>
        private void BuildResourceCatalog()
        {
            Type resmarker = typeof(IGenericResourceMarker);
            // GetAssemblies runs now and fixes the assembly array, so assemblies loaded afterwards
            // are never searched.
            this._types =
                AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => GetLoadableTypes(s)).Where(
                    p => 
                        resmarker.IsAssignableFrom(p) && 
                        p.IsClass && 
                        !p.IsAbstract);
        }

        private static IEnumerable<Type> GetLoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // Types that failed to load appear as null entries in the exception's Types array;
                // dropping them keeps the types that did load instead of losing the whole
                // assembly.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Each template needs a public parameterless constructor for Activator.CreateInstance. A
        /// template is skipped when the schema already holds its "&lt;Name&gt;--list" type, for
        /// example one built earlier as another resource's child.
        /// </summary>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
        {
            foreach (var type in _types)
            {
                var newresource = Activator.CreateInstance(type);

                if (schema.Types.FirstOrDefault(t => t.Name == (newresource.GetType().GetProperty("Name").GetValue(newresource, null) as string) + "--list") == null)
                {
                    try
                    {
                        this.BuildSingleResources(newresource, schema, mandant, null);
                    }
                    catch (Exception ex)
                    {
                        // The first failing template ends the whole loop, with the original error
                        // kept as the inner exception.
                        throw new Exception("Building the resources failed.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one resource definition in the schema from a template object and returns true;
        /// every failure is thrown instead. parentToChildFields lists column names that refer to a
        /// parent resource and is null for top-level builds.
        /// </summary>
        public bool BuildSingleResources(
            object resource, 
            SchemaDefinition schema, 
            Mandant mandant, 
            List<string> parentToChildFields)
        {
            DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: build resource '{0}'.", resource.GetType().GetProperty("PluralName").GetValue(resource, null)));

            // Settings only; PropertyDefinition-typed properties are handled after the definition
            // exists.
            var props = resource.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

            // Name, PluralName and CreateList are read by reflection, so a template lacking one of
            // them fails here with a NullReferenceException.
            var resourcedefinition = schema.CreateResourceDefinition(
                resource.GetType().GetProperty("Name").GetValue(resource, null).ToString(),
                resource.GetType().GetProperty("PluralName").GetValue(resource, null).ToString(),
                Convert.ToBoolean(resource.GetType().GetProperty("CreateList").GetValue(resource, null)));
            
            // Add basic resource inherited attributes
            foreach (var prop in props)
            {
                // Every other non-PropertyDefinition public property, such as
                // IsMandantInDependedTAN, is copied onto a writable ResourceDefinition property of
                // the same name; names the target lacks are only logged. The excluded names are
                // consumed elsewhere, such as the query read further down.
                if ((prop.Name != "Name" && prop.Name != "PluralName" && prop.Name != "CreateList") &&
                    prop.Name != "ChildResourcesParentToChildFields" && prop.Name != "ResourceDataSourceQueryOrTable")
                {
                    var targetProp = resourcedefinition.GetType().GetProperty(prop.Name);

                    if (targetProp != null && targetProp.CanWrite == true)
                    {
                        targetProp.SetValue(resourcedefinition, resource.GetType().GetProperty(prop.Name).GetValue(resource, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation("Property '" + prop.Name + "' not supported by target object");
                    }
                }
            }

            // property properties are not inherited from the basic abstract type
            // fetch all non base resource derived properties
            var resprops = resource.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));
            
            if (resprops != null)
            {
                // Add special resource custom datasource programmed relationships
                foreach (var prop in resprops)
                {
                    // Check if relationship is a connection to a child resource defined via attribute in the derived closed type
                    if (prop.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                    {
                        // Buld up the detail resource (childresource) list navigation link
                        var kindName = ((PropertyDefinition)prop.GetValue(resource, null)).Name;

                        // now build up a childresource navigation
                        var navigationRelationshipType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        // The child is built only when its list type is missing, so a child shared
                        // by several parents is built once.
                        if (navigationRelationshipType == null)
                        {
                            // The class named exactly "<kindName>Resource" is taken; only when
                            // there is none, the first class whose name contains kindName.
                            var childTemplateType = _types.FirstOrDefault(res => res.Name.Equals(kindName + "Resource"))
                                             ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));
                            if (childTemplateType != null)
                            {
                                // Erzeuge ein Instance vom typ
                                var newresourcesub = Activator.CreateInstance(childTemplateType);
                                DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: Dive deeper to build childresource '{0}'.", newresourcesub.GetType().GetProperty("PluralName").GetValue(newresourcesub, null)));

                                // The child receives this template's ParentToChildFields value
                                // (null if the template has none), so the child's columns named
                                // there become ToParent relationships; the child is complete
                                // before this resource's own columns are read.
                                this.BuildSingleResources(newresourcesub, schema, mandant, resource.GetPropValue<List<string>>("ParentToChildFields"));

                                DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: building childresource '{0}' finished. Now build master resource '{1}' properties.", newresourcesub.GetType().GetProperty("PluralName").GetValue(newresourcesub, null), resource.GetType().GetProperty("PluralName").GetValue(resource, null)));

                            }
                            else
                            {
                                // A relationship to a kind without a matching template class
                                // aborts the build.
                                throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                            }
                        }

                        // Set property on property from schema created above (needed for detail resource)                        
                        var dataproperty = (PropertyDefinition)prop.GetValue(resource, null);
                        // Looked up again because the recursive call may have just created the
                        // list type.
                        navigationRelationshipType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        if (navigationRelationshipType != null)
                        {
                            // The relationship property takes the child's list type, so it points
                            // at the child collection rather than a basic type.
                            dataproperty.Type = navigationRelationshipType;
                        }

                        if (dataproperty != null)
                        {
                            // Relationship and computed properties are never sortable, whatever
                            // the template set.
                            dataproperty.CanSort = false;
                        }

                        // add to resource definition
                        resourcedefinition.Properties.Add(dataproperty);
                    }
                    // Add calculated properties (no relationship exists like a detail resource relation)
                    else if (prop.GetCustomAttributes(typeof(QueryComputedColumnAttribute), false).Any())
                    {
                        // Computed properties are added as declared apart from CanSort.
                        // PropertyDefinition properties with neither attribute are not added here
                        // and can only act as overrides for query columns below.
                        var dataproperty = (PropertyDefinition)prop.GetValue(resource, null);
                        
                        if (dataproperty != null)
                        {
                            dataproperty.CanSort = false;
                        }
                        
                        resourcedefinition.Properties.Add(dataproperty);

                    }     
                }
            }
            
            // Build up now each unknown property based on the datasource query
            var resource_ds = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            // Checked before the try block, so this error is not wrapped in the
            // InvalidOperationException further down.
            if (string.IsNullOrEmpty(resource_ds))
            {
                DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: The datasource configuration in {0} is empty or undefined!", resource));
                throw new InvalidOperationException("The datasource configuration in " + resource + " is empty or undefined!");
            }

            GenericRowSet rowset = new GenericRowSet();
            // Reads through the mandant's MainDevice, so the columns reflect that database.
            GenericRowSetAdapter genericRowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // The derived table with Top(0) returns the result's columns and types without
                // fetching rows; for Grundlagen_Tracking this yields the change metadata, the
                // aliased change keys and every KHKGruppen column.
                var readDataAsTop0 = string.Format("Select Top(0) * from ({0}) as Datasource",
                    resource_ds);

                genericRowSetAdapter.Fill(rowset, readDataAsTop0);

                for (int i = 0; i < rowset.Columns.Count; i++)
                {
                    var column = rowset.Columns[i];

                    DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: Build up property '{0}' .", column.Name));
                    
                    // Names already added above, from relationships or computed properties, are
                    // not replaced; the comparison is exact and case-sensitive.
                    if (!resourcedefinition.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        // Read overridable customer properties (only for property properties available)
                        var overrideProperty = resource.GetType().GetProperties()
                            .FirstOrDefault(pro => pro.PropertyType == typeof(PropertyDefinition) && pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() && pro.Name == column.Name);

                        // An override applies only when a PropertyDefinition property carries
                        // PropertyDefinitionOverrideDataresourcePartsAttribute and its C# property
                        // name equals the column name, and each value is taken from it only if its
                        // flag is set. Without one, CanGet is true, CanPut holds only for columns
                        // that are neither key nor read-only, and the other values follow the
                        // column.
                        var propertydef = new PropertyDefinition
                        {
                            CanGet = ResolvePropertyOverrideValue<bool>(overrideProperty, true, "CanGet"),
                            CanPut = ResolvePropertyOverrideValue<bool>(overrideProperty, (!column.IsPrimaryKey && !column.IsReadOnly), "CanPut"),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(overrideProperty, column.IsReadOnly, "IsReadOnly"),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(overrideProperty, column.IsPrimaryKey, "IsUniqueKey"),
                            Label = ResolvePropertyOverrideValue<string>(overrideProperty, column.Name, "Label"),
                            Name = ResolvePropertyOverrideValue<string>(overrideProperty, column.Name, "Name"),
                            IsNillable = ResolvePropertyOverrideValue<bool>(overrideProperty, column.AllowDBNull, "IsNillable"),
                        };

                        // The type for short columns comes from
                        // OlDataTableHelper.CheckColumnForKHKBooleanType, given the column's base
                        // table and name.
                        if (column.DataType == typeof(short))
                        {
                            propertydef.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKHKBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                            propertydef.TypeName = propertydef.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            // Guids are exposed as strings; MaxLength is set to match further
                            // down.
                            propertydef.Type = BasicType.BasicStringType;
                            propertydef.TypeName = propertydef.Type.Name;
                        }
                        else if (column.DataType == typeof(byte))
                        {
                            // byte widens to Int32.
                            propertydef.Type = BasicType.BasicInt32Type;
                            propertydef.TypeName = propertydef.Type.Name;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            propertydef.Type = BasicType.BasicBinaryType;
                            propertydef.TypeName = propertydef.Type.Name;
                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => string.Format("SolriNix.GenericResourceFactory: property '{0}' and its type '{1}'.", column.Name, column.DataType));
                                                        
                            // Every other CLR type maps through BasicType.FromType.
                            propertydef.Type = BasicType.FromType(column.DataType);
                            propertydef.TypeName = BasicType.FromType(column.DataType).Name;
                        }
                        
                        // Set after the type and also overridable; sorting stays off unless an
                        // override turns it on.
                        propertydef.CanPost = this.ResolvePropertyOverrideValue<bool>(overrideProperty, true, "CanPost");
                        propertydef.CanFilter = this.ResolvePropertyOverrideValue<bool>(overrideProperty, true, "CanFilter");
                        propertydef.CanSort = this.ResolvePropertyOverrideValue<bool>(overrideProperty, false, "CanSort");

                        if (column.DataType == typeof(Guid))
                        {
                            // The length of Guid.ToString() in its default format: 36 characters,
                            // 32 hex digits plus 4 hyphens.
                            propertydef.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else
                        {
                            propertydef.MaxLength = column.MaxLength;
                        }

                        // Only columns named in the parent's list, passed in during recursion,
                        // become links to the parent; top-level builds pass null and mark none.
                        if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
                        {
                            propertydef.Relationship = Relationship.ToParent;
                        }

                        // DefaultValue stays unset unless an override supplies a non-null string.
                        var defaultValue = this.ResolvePropertyOverrideValue<string>(overrideProperty, null, "DefaultValue");
                        
                        if (defaultValue != null)
                        {
                            propertydef.DefaultValue = defaultValue;
                        }

                        // Add the property definition 
                        resourcedefinition.Properties.Add(propertydef);

                        DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: property '{0}' added successfully.", column.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the query, the type mapping or the overrides surfaces as this
                // exception, with the cause as its inner exception.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", ex);
            }
            
            // Reached only on success.
            return true;
        }

        /// <summary>
        /// Resolves a resource name to its template class and returns the template's query, child
        /// mapping and mandant flag, without touching the schema.
        /// </summary>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("GenericResourceFactory: Get ResourceDataSource '{0}' .", resourceName));

            // Requires an exact class name: "Grundlagen_Tracking" finds
            // Grundlagen_TrackingResource. Unlike the child lookup, there is no Contains fallback.
            var templateType = _types.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));

            if (templateType == null)
            {
                throw new Exception("Resolving of a class based on the resourcename: '" + resourceName + "' >> class: '" + resourceName + "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            }

            var resource = Activator.CreateInstance(templateType);

            // Through GetPropValue<T>, a missing property yields null for the dictionary and the
            // query, and false for the flag.
            var ChildResourcesParentToChildFields = resource.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");

            // get Datasource string
            var resourceDs = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            // Is datasource in down stream mandants supported
            var mandantDependedDatasource = resource.GetPropValue<bool>("IsMandantInDependedTAN");
            
            return new SimpleResourceDatasource(resourceDs, ChildResourcesParentToChildFields, mandantDependedDatasource);
        }

        /// <summary>
        /// Resolves the property override values
        /// </summary>
        private T ResolvePropertyOverrideValue<T>(System.Reflection.PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            // Read overridable values if needed
            if (overrideFlaggedpropertyInfo == null)
            {
                // This is an unboxing cast, so originValue must already be a T, as each caller
                // passes (a bool, a string or null).
                return (T)originValue;
            }

            var overrideAttribute = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo
                .GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

            // AttributePropertySet records, per property name, whether that value was set on the
            // attribute; only then is it read from the attribute by reflection.
            if (overrideAttribute != null && overrideAttribute.AttributePropertySet[propertyName] == true)
            {
                return overrideAttribute.GetPropValue<T>(propertyName);
            }
            else
            {
                DevInternalLogger.LogVerbose(() => "GenericResourceFactory: ResolvePropertyOverrideValue > Override attribute does not exist!");
            }

            // Also reached when the property has no such attribute or the flag for this name is
            // not set.
            return (T)originValue;
        }
    }
}
