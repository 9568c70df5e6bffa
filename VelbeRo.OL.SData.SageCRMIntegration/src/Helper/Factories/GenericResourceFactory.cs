/*
 * Registers SData resource definitions in a schema from template classes, which are the concrete
 * classes in the factory assemblies that implement IGenericResourceMarker. StartBuildAll creates
 * each template and passes it to BuildSingleResources. That method copies the template's simple
 * properties onto a new resource definition and adds its relationship and computed properties,
 * building a missing child resource first by recursion. It then runs the template's data source as
 * a zero-row query and adds one property per remaining column. Override attributes on template
 * properties can replace the column-derived flags. The schema is the shared state: a type named
 * after a resource plus "--list" is read as that resource already being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories
{
    public class GenericResourceFactory : SingletonBase<GenericResourceFactory>
    {
        /// <summary>
        /// Holds a deferred LINQ query, not a list, so each enumeration scans the types of the
        /// loaded assemblies again.
        /// </summary>
        private IEnumerable<Type> _types;

        private GenericResourceFactory()
        {
            this.BuildResourceCatalog();
        }

        private void BuildResourceCatalog()
        {

            var markerResourceType = typeof(IGenericResourceMarker);
            // Keeps only non-abstract classes that can be assigned to the marker interface, so
            // Activator.CreateInstance can build each one later.
            this._types = FactoryAssemblies.Loaded().SelectMany(s => s.GetTypes()).Where(p => markerResourceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
        {
            foreach (var resourceType in this._types)
            {
                // Needs a public parameterless constructor on every template. The template's
                // "Name" is read by reflection because the marker interface declares no members
                // this code uses.
                var resource = Activator.CreateInstance(resourceType);
                //overkill (for preventing loop to maximun level e.g. when divedeeper for parentresource not covered by resourcevorlagen
                if (schema.Types.FirstOrDefault(t => t.Name == (resource.GetType().GetProperty("Name").GetValue(resource) as string) + "--list") != null)
                {
                    // Skips templates whose list type is already in the schema. For example, a
                    // child resource built earlier by recursion from a parent is not built a
                    // second time.
                    continue;
                }
                try
                {
                    this.BuildSingleResources(resource, schema, mandant, null);
                }
                catch (Exception e)
                {
                    // The first failing template stops the whole loop, and its error becomes the
                    // inner exception.
                    throw new Exception("Building the resources failed.", e);
                }
            }
        }


        /// <summary>
        /// Returns true or throws. parentToChildFields lists the column names that link this
        /// resource to its parent; those columns get a relationship below. It is null for top-level
        /// resources and for children with no entry in the parent's dictionary.
        /// </summary>
        public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}: build resource '{1}'.", "GenericResourceFactory", resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));

            // Takes every template property except PropertyDefinition ones, which are handled in
            // the second pass.
            IEnumerable<PropertyInfo> resourcenParts = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));


            // Name, PluralName and CreateList are read by reflection. CreateList goes through
            // Convert.ToBoolean, so any convertible value is accepted.
            var resourcedef = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(), resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(), Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

            // Copies each remaining template value onto the property of the resource definition
            // with the same name. The six control properties named in the condition feed only this
            // method or ResourceDataSource.
            foreach (var resourceAndValue in resourcenParts)
            {
                //primitiv property: type BasicType / Schematype
                if (resourceAndValue.Name != "Name" && resourceAndValue.Name != "PluralName" && resourceAndValue.Name != "CreateList" && resourceAndValue.Name != "ChildResourcesParentToChildFields" && resourceAndValue.Name != "ResourceDataSourceQueryOrTable" && resourceAndValue.Name != "IsMandantInDependedTan")
                {
                    var setter = ((object)resourcedef).GetType().GetProperty(resourceAndValue.Name);
                    if (setter != null && setter.CanWrite)
                    {
                        PropertyInfo pi = resourcedef.GetType().GetProperty(resourceAndValue.Name);
                        pi.SetValue(resourcedef, resourceInstance.GetType().GetProperty(resourceAndValue.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                    {
                        // A template property with no writable counterpart on the definition is
                        // logged and ignored, not treated as an error.
                        DevInternalLogger.LogInformation("Property '" + resourceAndValue.Name + "' not supported by target object");
                    }
                }

            }

            // Only PropertyDefinition properties that carry a relationship attribute with
            // HasKindRelationship, or a QueryComputedColumnAttribute, are added here. Other
            // PropertyDefinition properties matter only as overrides for a column of the same
            // name.
            foreach (var templateProperty in resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition)))
            {
                if (templateProperty.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => (a as RelationshipAttribute).HasKindRelationship))
                {
                    // The child resource name comes from the Name of the template's
                    // PropertyDefinition value, not from the C# property name.
                    string kindName = ((PropertyDefinition)templateProperty.GetValue(resourceInstance, null)).Name; //e.g. postaladdress' >RelationshipAttribute' and 'lead' prop name 
                    var kindNameType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list"); //'kundenTPostaladdress' 
                    // Without the child's list type, the relationship cannot be typed, so the
                    // child is built first.
                    if (kindNameType == null)
                    {
                        // The child template is the class named after the child resource (as in ResourceDataSource).
                        var resType = this._types.FirstOrDefault(res => res.Name == kindName + "Resource");
                        // Recursion has no depth guard other than the list-type checks. A child
                        // found here is built with the link fields the parent declares for it.
                        if (resType != null)
                        {
                            object resInstance = Activator.CreateInstance(resType);
                            string newResourcePluralname = resInstance.GetType().GetProperty("PluralName").GetValue(resInstance, null).ToString();
                            DevInternalLogger.LogVerbose(() => string.Format("{0}: Dive deeper to build childresource '{1}'.", "GenericResourceFactory", newResourcePluralname));

                            // The parent's dictionary is keyed by the child's plural name. When no
                            // entry matches, FirstOrDefault returns a default pair with a null
                            // key, and p becomes null.
                            var childParentFields = resourceInstance.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields").FirstOrDefault(kvp => kvp.Key == newResourcePluralname);
                            ParentToChildFields p = childParentFields.Key == null ? null : childParentFields.Value;
                            var createdResource = BuildSingleResources(resInstance, schema, mandant, p);
                            DevInternalLogger.LogVerbose(() => string.Format("{0}: building childresource '{1}' finished. Now build master resource '{2}' properties.", "GenericResourceFactory", newResourcePluralname, resourcedef.Name));

                        }
                        else
                        {
                            // Aborts the build of this resource and, through StartBuildAll, the
                            // build of all remaining templates.
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }

                    var propertyDefinition = ((PropertyDefinition)templateProperty.GetValue(resourceInstance, null));
                    // Looks the type up again because the recursion above may have just created
                    // it. If it is still missing, the definition keeps the Type it already had.
                    var realType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    if (realType != null)
                    {
                        propertyDefinition.Type = realType;
                    }
                    if (propertyDefinition != null)
                    {
                        // Relationship properties are never sortable, and TypeName is kept in step
                        // with Type, or null when there is no Type.
                        propertyDefinition.CanSort = false;
                        propertyDefinition.TypeName = (propertyDefinition.Type == null) ? null : propertyDefinition.Type.Name;
                    }

                    // Added before the column pass, so a data source column with the same name is
                    // skipped there rather than added twice.
                    resourcedef.Properties.Add(propertyDefinition);

                    DevInternalLogger.LogVerbose(() => string.Format("{0}: property '{1}' added successfully.", "SpecificResourceFactory", propertyDefinition?.Name));
                }
                else if (templateProperty.GetCustomAttributes(typeof(QueryComputedColumnAttribute), false).Any())
                {
                    // Computed columns are added as defined in the template, with sorting turned
                    // off and TypeName taken from Type.
                    var propertyDefinition = ((PropertyDefinition)templateProperty.GetValue(resourceInstance, null));
                    if (propertyDefinition != null)
                    {
                        propertyDefinition.CanSort = false;
                        propertyDefinition.TypeName = (propertyDefinition.Type == null) ? null : propertyDefinition.Type.Name;

                    }

                    resourcedef.Properties.Add(propertyDefinition);

                    DevInternalLogger.LogVerbose(() => string.Format("{0}: property (QueryComputed) '{1}' added successfully.", "SpecificResourceFactory", propertyDefinition?.Name));

                }
            }

            // The value may be a full query. It is wrapped as a derived table below, so it must be
            // valid in a FROM clause.
            var dataSource = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            if (String.IsNullOrEmpty(dataSource))
            {
                DevInternalLogger.LogVerbose(() => string.Format("{0}: The datasource configuration in {1} is empty or undefined!", "GenericResourceFactory", resourceInstance));
                // Thrown outside the try below, so it reaches the caller without the
                // "propertydefinitions" wrapper.
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
            }

            var rowSet = new GenericRowSet();
            var rowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);


            try
            {
                // Top(0) makes Fill return only column metadata and no rows. For example, "Select
                // Nr, Name from T" becomes "Select Top(0) * from (Select Nr, Name from T) as
                // Datasource".
                var safesql = string.Format("Select Top(0) * from ({0}) as Datasource", dataSource);

                rowSetAdapter.Fill(rowSet, safesql);

                for (int i = 0; i < rowSet.Columns.Count; i++)
                {
                    ColumnInfo column = rowSet.Columns[i];

                    DevInternalLogger.LogVerbose(() => string.Format("{0}: Build up property '{1}' .", "GenericResourceFactory", column.Name));

                    // Case-sensitive name match against properties already added by the
                    // relationship and computed passes.
                    if (resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        continue;
                    }

                    //check for overrides - last name wins!
                    var overrideFlaggedpropertyInfo = resourceInstance.GetType().GetProperties().FirstOrDefault(pro => pro.PropertyType == typeof (PropertyDefinition)
                        && pro.GetCustomAttributes(typeof(Attributes.PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any()
                        && pro.Name == column.Name);
                

                    // Defaults come from the column metadata, and each value is replaced only when
                    // the override attribute marks it as set. A primary-key column that is not
                    // read-only gets CanPut false and IsUniqueKey true.
                    PropertyDefinition pdef = new PropertyDefinition
                    {
                        CanGet = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanGet"),
                        CanPut = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, !column.IsPrimaryKey && !column.IsReadOnly, "CanPut"),
                        IsReadOnly = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.IsReadOnly, "IsReadOnly"),
                        IsUniqueKey = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.IsPrimaryKey, "IsUniqueKey"),
                        Label = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, "Label"),
                        Name = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, "Name"),
                        IsNillable = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.AllowDBNull, "IsNillable")
                    };


                    // A short column may hold a yes/no flag, so a helper inspects the base table
                    // and column to pick the type reported to the schema.
                    if (column.DataType == typeof(short))
                    {
                        pdef.Type = (SchemaType)BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                        pdef.TypeName = pdef.Type.Name;
                    }

                    else if (column.DataType == typeof (Guid))
                    {
                        pdef.Type = (SchemaType)BasicType.BasicStringType;
                        pdef.TypeName = pdef.Type.Name;
                    }
                    else if (column.DataType == typeof (byte))
                    {
                        // Byte columns are widened to the Int32 schema type.
                        pdef.Type = (SchemaType)BasicType.BasicInt32Type;
                        pdef.TypeName = pdef.Type.Name;
                    }
                    else if (column.DataType == typeof (byte[]))
                    {
                        // Byte arrays map to the binary schema type.
                        pdef.Type = (SchemaType)BasicType.BasicBinaryType;
                        pdef.TypeName = pdef.Type.Name;
                    }
                    else
                    {
                        DevInternalLogger.LogVerbose(() => string.Format("{0}: property '{1}' and its type '{2}'.", "GenericResourceFactory", column.Name, column.DataType));

                        // Every other CLR type is mapped through BasicType.FromType.
                        pdef.Type = (SchemaType)BasicType.FromType(column.DataType);
                        pdef.TypeName = ((SchemaType) BasicType.FromType(column.DataType)).Name;
                    }

                    // These three flags do not depend on the column: posting and filtering are
                    // allowed and sorting is not, unless an override says otherwise.
                    pdef.CanPost = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanPost");
                    pdef.CanFilter = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanFilter");
                    pdef.CanSort = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, false, "CanSort");
                    pdef.MaxLength = column.DataType == typeof(Guid) ? Guid.NewGuid().ToString().Length : column.MaxLength;

                    //set relationship = true if its the connect to child resource
                    if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
                    {
                        // Marks the column that links this resource to its parent, using the field
                        // list passed in by the recursive call.
                        pdef.Relationship = Relationship.One2OneOrMore;
                    }


                    // Passing null as the origin means DefaultValue is assigned only when an
                    // override sets a non-null string.
                    var resolvedDefaultValueOverride = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, null, "DefaultValue");
                    if (resolvedDefaultValueOverride != null)
                    {
                        pdef.DefaultValue = resolvedDefaultValueOverride;
                    }
                    
                    resourcedef.Properties.Add(pdef);
                   
                    DevInternalLogger.LogVerbose(() => string.Format("{0}: property '{1}' added successfully.", "GenericResourceFactory", column.Name));

                }

            }
            catch (Exception ex)
            {

                // Any failure while filling or mapping columns is rethrown with the original as
                // its inner exception.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource",ex);
            }
            
            
            return true;

        }

        /// <summary>
        /// Finds the template by the naming rule resourceName + "Resource" and creates a fresh
        /// instance on each call. It returns the template's query, child link fields and mandant
        /// flag together.
        /// </summary>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("{0}: Get ResourceDataSource '{1}' .", "GenericResourceFactory", resourceName));

            var myclass = this._types.FirstOrDefault(t => t.Name.Equals(resourceName+"Resource"));
            if (myclass == null)
            {
                // Thrown when no template class follows the naming rule, for example resourceName
                // "Kunde" with no class called "KundeResource".
                throw new Exception(string.Format("Resolving of a class based on the resourcename: '{0}' >> class: ' {1}", resourceName, resourceName+"Resource") + "' as its name failed. Declared resourcename has to be included in the class name!");
            }
            object resource = Activator.CreateInstance(myclass);
            var resourcePartsChildResourcesParentToChildFields = resource.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
            var resourceResourceDataSourceQueryOrTable = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            var resourcePartsIsMandantInDependedTan = resource.GetPropValue<bool>("IsMandantInDependedTan");

            var ds = new SimpleResourceDatasource(resourceResourceDataSourceQueryOrTable, resourcePartsChildResourcesParentToChildFields, resourcePartsIsMandantInDependedTan);
            return ds;
        }

        /// <summary>
        /// Callers pass the template property that matches the column and carries the override
        /// attribute, or null. So attr is non-null whenever this code reaches it.
        /// </summary>
        private static T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            if (overrideFlaggedpropertyInfo == null)
            {
                return (T)originValue;
            }
            var attr = (PropertyDefinitionOverrideDataresourcePartsAttribute) overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

            // Only values flagged in AttributePropertySet replace the origin. An override that
            // sets only Label changes the label and leaves every other flag derived from the
            // column.
            if (attr.AttributePropertySet[propertyName])
            {
                return attr.GetPropValue<T>(propertyName);
            }
            // The cast to T must match the origin's type; a null origin works only for reference
            // types such as string.
            return (T)originValue;
        }
    }
}
