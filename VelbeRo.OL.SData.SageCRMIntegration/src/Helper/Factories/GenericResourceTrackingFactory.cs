using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Shared.SData.Schema;
using System.Collections;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories
{
    public class GenericResourceTrackingFactory : SingletonBase<GenericResourceTrackingFactory>
    {
        private IEnumerable<Type> _types;

        private GenericResourceTrackingFactory()
        {
            // The catalog is built once per singleton instance.
            BuildResourceCatalog();
        }

        /// <summary>
        /// Builds up the types that should be considered for integration into the resource domain service.  
        /// </summary>
        private void BuildResourceCatalog()
        {
            var marker = typeof(IGenericResourceTrackingMarker);

            // Scans every loaded assembly for concrete classes implementing the marker. The query
            // is deferred, so it is re-evaluated each time _types is enumerated. Assemblies loaded
            // after construction are then included, and a GetTypes failure surfaces at use rather
            // than here.
            _types =
                FactoryAssemblies.Loaded()
                    .SelectMany((Func<Assembly, IEnumerable<Type>>) (s => s.GetTypes()))
                    .Where(p => marker.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        /// <summary>
        /// The difference between the types and the givin type schemaDefinition in the daty hub (generic access) will
        /// be placed as new generic resource (CRM -> CallMonitor and CRM -> CallMonitorList)
        /// </summary>
        /// <param name="schema"></param>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
        {
            foreach (var type in _types)
            {
                // Each model class needs a public parameterless constructor.
                var instance = Activator.CreateInstance(type);
                // A resource whose list type ("Name--list") is already in the schema is skipped.
                // This also covers children that were built recursively as part of an earlier
                // parent.
                if (
                    schema.Types.FirstOrDefault(
                        t => t.Name == (instance.GetType().GetProperty("Name").GetValue(instance, null) as string) + "--list")
                    == null)
                {
                    try
                    {
                        BuildSingleResources(instance, schema, mandant, null);
                    }
                    catch (Exception e)
                    {
                        // Stops at the first failing resource. Resources built earlier stay in the
                        // schema.
                        throw new Exception("Building the resources failed.", e);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a singe resource for several datatypes that are based on the generation pattern (Generator using a template). It
        /// supports the mapping parentrelations and childnodes. 
        /// </summary>
        /// <param name="resourceInstance">Added resources (cdr, queueentries ect.)</param>
        /// <returns></returns>
        public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields)
        {
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: build resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}'.");
            // PropertyDefinition-typed properties are excluded here because they are handled as
            // schema properties in the next loop.
            var properties = resourceInstance.GetType().GetProperties()
                                              .Where(p => p.PropertyType != typeof(PropertyDefinition));

            // The third argument comes from the model's CreateList value. A null value converts to
            // false.
            var resourcedef =
                schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(),
                resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(), Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

            /* CreateList is existing in model class but should be handled like IsMandantInDependedTan in resourcedef. The purpose is that because of
             * the request-pipeline CreateList has to be part of the resourceinstance but not of the resourcedefinition later.*/

            foreach (var property in properties)
            {
                // These properties steer schema building or request handling and must not be
                // copied onto the resource definition. Any other public property is copied by name
                // when the definition has a writable property of that name. Otherwise it is only
                // logged.
                if (property.Name != "Name" && property.Name != "PluralName" &&
                    property.Name != "CreateList" && property.Name != "ChildResourcesParentToChildFields" &&
                    property.Name != "ResourceDataSourceQueryOrTable" && property.Name != "IsMandantInDependedTan")
                {
                    var propinfo = resourcedef.GetType().GetProperty(property.Name);
                    if (propinfo != null && propinfo.CanWrite)
                    {
                        propinfo.SetValue(resourcedef, resourceInstance.GetType().GetProperty(property.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                        DevInternalLogger.LogInformation("Property '" + property.Name + "' not supported by target object");
                }
            }

            //Takes care of childnodes out of the .cs classes directly
            foreach (var property in resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition)))
            {
                //If child resources are declared in the model they will be transformed in their containing property based propertydefinition
                //Searches for the "property" hosted attribute "RelationshipAttribute" with the option HasKindRelationship
                if (property.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                {
                    var kindName = ((PropertyDefinition)property.GetValue(resourceInstance, null)).Name;
                    var childListType = schema.Types.FirstOrDefault(
                        t => t.Name == kindName + "--list");

                    //Proves if kind resource already exists
                    if (childListType == null)
                    {
                        // A class named "<kindName>Resource" is preferred. Otherwise matching is by
                        // substring of the class name, and enumeration order decides between
                        // several candidates.
                        var childInstance = _types.FirstOrDefault(res => res.Name == kindName + "Resource")
                                            ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));

                        if (childInstance != null)
                        {
                            //Dive deeper until the childinstance has no children left. Than give it back to this method
                            var newResourceInstance = Activator.CreateInstance(childInstance);
                            // PluralName is looked up on the child's own type and read from the
                            // child instance.
                            var newResourcePluralname = newResourceInstance.GetType().GetProperty("PluralName").GetValue(newResourceInstance, null).ToString();

                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Dive deeper to build childresource '{newResourcePluralname}'.");
                            var parToChildFields = resourceInstance.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields").FirstOrDefault(kvp => kvp.Key == newResourcePluralname);
                            // The child is built first so that its "--list" type exists before the
                            // parent's property is wired to it below. The parent-to-child field
                            // list comes from the parent's dictionary entry keyed by the child's
                            // plural name. It is null when there is no entry.
                            BuildSingleResources(newResourceInstance, schema, mandant, parToChildFields.Key != null ? parToChildFields.Value : null);
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: building childresource '{newResourcePluralname}' finished. Now build master resource '{resourcedef.Name}' properties.");
                        }
                        else
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                    }

                    var realproperty = (PropertyDefinition)property.GetValue(resourceInstance, null);
                    // Looked up again because the recursive call above may have just added the
                    // child's list type.
                    childListType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    //Kind based on the path customization the propertydefinition containing a kind-schematype has to be attached
                    //to the modelproperty-Type (in case its based on the kind resource otherwise it will be based on query generated resource
                    if (childListType != null)
                    {
                        realproperty.Type = childListType;
                    }

                    if (realproperty != null)
                    {
                        realproperty.CanSort = false;
                        // TypeName is kept in step with Type. A property whose Type is null throws
                        // here.
                        realproperty.TypeName = realproperty.Type.Name;
                    }

                    resourcedef.Properties.Add(realproperty);

                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{realproperty?.Name}' added successfully.");

                }
                    //In case its not a kind (child element) it has to be an independent property definition
                else
                {
                    var realproperty = (PropertyDefinition)property.GetValue(resourceInstance, null);

                    if (realproperty != null)
                    {
                        realproperty.CanSort = false;
                        realproperty.TypeName = realproperty.Type.Name;
                    }

                    resourcedef.Properties.Add(realproperty);

                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{realproperty?.Name}' added successfully.");
                }
            }

            //Datasource
            var datasource = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            //In the gen. pattern one resource from one query
            if (string.IsNullOrEmpty(datasource))
            {
                DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: The datasource configuration in {resourceInstance} is empty or undefined!");
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
            }

            //Info: Because of the resource datasources the result columns of the custom SQL statements will be treated the
            //same as if they were on the top level of the schema. Avoiding of duplicates avoids an error because MSSQL isnt able to 
            //handle it (same behavior with tables). 

            var dataset = new GenericRowSet();
            var adapter = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // Top(0) returns only the result columns and no rows, so the query's schema can be
                // read without loading data. The sync-version placeholder is replaced with 0 only
                // so the statement parses; its value does not matter when no rows come back.
                var sqlStatement = string.Format("Select Top(0) * from ({0}) as Datasource", datasource.Replace("$[LAST_SYNCHRONIZATION_VERSION]", "0"));

                adapter.Fill(dataset, sqlStatement);

                for (int i = 0; i < dataset.Columns.Count; i++)
                {
                    var column = dataset.Columns[i];

                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Build up property '{column.Name}' .");

                    // Properties already added from the model, or from an earlier column with the
                    // same name, take precedence. A duplicate column name is skipped rather than
                    // added twice.
                    if (!resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        var overrideFlaggedpropertyInfo = resourceInstance.GetType().GetProperties()
                                                                          .FirstOrDefault(
                                                                              pro =>
                                                                                  pro.PropertyType ==
                                                                                  typeof(PropertyDefinition) &&
                                                                                  pro.GetCustomAttributes(
                                                                                         typeof(
                                                                                             PropertyDefinitionOverrideDataresourcePartsAttribute
                                                                                         ),
                                                                                         false
                                                                                     )
                                                                                     .Any() &&
                                                                                  pro.Name == column.Name);

                        //Resolving overriden properties
                        var pd = new PropertyDefinition
                        {
                            CanGet =
                                ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanGet"),

                            CanPut =
                                ResolvePropertyOverrideValue<bool>(
                                    overrideFlaggedpropertyInfo,
                                    !column.IsPrimaryKey && !column.IsReadOnly,
                                    "CanPut"
                                ),

                            IsReadOnly =
                                ResolvePropertyOverrideValue<bool>(
                                    overrideFlaggedpropertyInfo,
                                    column.IsReadOnly,
                                    "IsReadOnly"
                                ),

                            IsUniqueKey =
                                ResolvePropertyOverrideValue<bool>(
                                    overrideFlaggedpropertyInfo,
                                    column.IsPrimaryKey,
                                    "IsUniqueKey"
                                ),

                            Label =
                                ResolvePropertyOverrideValue<string>(
                                    overrideFlaggedpropertyInfo,
                                    column.Name,
                                    "Label"
                                ),

                            Name = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, "Name"),

                            IsNillable = ResolvePropertyOverrideValue<bool>(
                                overrideFlaggedpropertyInfo,
                                column.AllowDBNull,
                                "IsNillable"
                                )
                        };

                        //Allowed types
                        if (column.DataType == typeof(short))
                        {
                            // Smallint columns may hold boolean flags, so the helper decides from
                            // the base table and column which CLR type to map to.
                            pd.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                            pd.TypeName = pd.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            pd.Type = BasicType.BasicStringType;
                            pd.TypeName = pd.Type.Name;
                        }
                        else if (column.DataType == typeof(byte))
                        {
                            pd.Type = BasicType.BasicInt32Type;
                            pd.TypeName = pd.Type.Name;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            pd.Type = BasicType.BasicBinaryType;
                            pd.TypeName = pd.Type.Name;
                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{column.Name}' and its type '{column.DataType}'.");

                            pd.Type = BasicType.FromType(column.DataType);
                            pd.TypeName = BasicType.FromType(column.DataType).Name;
                        }

                        //Post, filter and sort can be overridden by DataResourceParts properties (model).
                        pd.CanPost = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanPost");
                        pd.CanFilter = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, "CanFilter");
                        pd.CanSort = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, false, "CanSort");

                        // Guid columns are exposed as strings, so the length is that of a
                        // formatted Guid: 36 characters, e.g. 8-4-4-4-12 hex digits plus four
                        // hyphens.
                        pd.MaxLength = column.DataType == typeof(Guid) ? Guid.NewGuid().ToString().Length : column.MaxLength;

                        // Columns named in the parent's field list for this child are marked as
                        // parent links.
                        if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
                            pd.Relationship = Relationship.Parent;

                        //This parts looks for any defaultvalue attribute (chooses the more specialized version for datasource columns) to attach to the
                        //propertydefinitions. 
                        var defAtt = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, null, "DefaultValue");

                        // A default value is set only when an override supplies one.
                        if (defAtt != null)
                        {
                            pd.DefaultValue = defAtt;
                        }


                        resourcedef.Properties.Add(pd);

                        DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{column.Name}' added successfully.");
                    }
                }
            }
            catch (Exception e)
            {
                // Failures from the query or from mapping are wrapped together, so the inner
                // exception holds the real cause.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", e);
            }

            return true;
        }

        /// <summary>
        /// Providing and resolving the Datasource by resource name
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Get ResourceDataSource '{resourceName}' .");
            // Resolution relies on the naming convention "<resourceName>Resource". It is an exact,
            // case-sensitive match.
            var resUsageType = _types.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));

            if (resUsageType == null)
            {
                throw new Exception($"Resolving of a class based on the resourcename: '{resourceName}' >> class: ' {resourceName}Resource' as its name failed. Declared resourcename has to be included in the class name!");
            }

            var instance = Activator.CreateInstance(resUsageType);

            //Register relationship on childresource containing data as parenttochild relationship
            var dicrel = instance.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
            var datasource = instance.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            var mandantInDependedTan = instance.GetPropValue<bool>("IsMandantInDependedTan");
            return new SimpleResourceDatasource(datasource, dicrel, mandantInDependedTan);
        }

        /// <summary>
        /// Returns originValue unless the model property carries the override attribute and
        /// AttributePropertySet marks propertyName as set. In that case the attribute's own value
        /// of that name wins. For example, an override with only CanSort set changes CanSort and
        /// keeps the column-derived defaults for all other fields.
        /// </summary>
        private static T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue,
            string propertyName)
        {
            if (overrideFlaggedpropertyInfo == null)
                return (T)originValue;

            var attr =
                (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(
                    typeof(PropertyDefinitionOverrideDataresourcePartsAttribute),
                    false
                ).FirstOrDefault();

            // This assumes the attribute is present, which the caller's filter guarantees. It also
            // assumes AttributePropertySet has an entry for every name passed in. A missing key
            // throws from the dictionary indexer.
            if (attr.AttributePropertySet[propertyName])
                return attr.GetPropValue<T>(propertyName);

            return (T)originValue;
        }
    }
}
