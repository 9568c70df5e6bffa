/*
 * Builds SData schema resource definitions from concrete classes that implement
 * IGenericResourceTrackingMarker, found in a contract assembly and in plugin DLLs beside it, and
 * later serves each resource's data-source settings. StartBuildAll fills a per-assembly type
 * catalog on first use, creates an instance of each class and passes it to BuildSingleResources.
 * That method copies scalar settings onto a new resource definition, adds the declared
 * PropertyDefinition members, and builds related child resources first by recursion. It then adds
 * more properties derived from the columns of a zero-row query against the resource's data source.
 * ResourceDataSource reads the catalog that StartBuildAll filled, so StartBuildAll must have run
 * for the same assembly name first.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VelbeRo.OL.SData.Shared.Attributes;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;

#endregion

namespace VelbeRo.OL.SData.Shared.Factories
{
    /// <summary>
    /// Process-wide factory whose two catalogs are keyed by an assembly's simple name, so repeated
    /// builds for the same contract assembly reuse one type list.
    /// </summary>
    public class GenericCustomResourceTrackingFactory : SingletonBase<GenericCustomResourceTrackingFactory>
    {
        /// <summary>
        /// Prefix used in every log line and in the wrapping exception message in StartBuildAll.
        /// </summary>
        private const string FactoryName = "GenericCustomResourceTrackingFactory";

        /// <summary>
        /// Marker-implementing types per assembly simple name, filled by BuildResourceCatalog and
        /// read by StartBuildAll and the public ResourceDataSource.
        /// </summary>
        private IDictionary<string, IEnumerable<Type>> _assembliesTypes;
        /// <summary>
        /// BuildResourceCatalog resets the entry for an assembly to a new empty dictionary on each
        /// catalog build.
        /// </summary>
        private IDictionary<string, IDictionary<string, string>> _assembliesUserTableTanColumnCatalog;

        /// <summary>
        /// The fields have no initializers, so both null checks pass here and both concurrent
        /// dictionaries are always created.
        /// </summary>
        private GenericCustomResourceTrackingFactory()
        {
            if (_assembliesTypes == null)
            {
                _assembliesTypes = new ConcurrentDictionary<string, IEnumerable<Type>>();
            }
            if (_assembliesUserTableTanColumnCatalog == null)
            {
                _assembliesUserTableTanColumnCatalog = new ConcurrentDictionary<string, IDictionary<string, string>>();
            }
        }

        private void BuildResourceCatalog(Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(string.Format("{0}.BuildResourceCatalog: masterSdataContractAssembly is null.",
                                                         FactoryName));
                throw new ArgumentNullException("masterSdataContractAssembly", "masterSdataContractAssembly is null.");
            }

            // The key is the simple name only, so two assemblies with the same simple name share
            // one catalog entry.
            var assemblyKey = masterSdataContractAssembly.GetName().Name;

            // Written before any plugin is loaded, so this entry is replaced even when type
            // scanning later throws.
            _assembliesUserTableTanColumnCatalog[assemblyKey] = new ConcurrentDictionary<string, string>();

            var baseType = typeof(IGenericResourceTrackingMarker);

            // Plugin files are resolved from the assembly's own folder before its types are
            // scanned.
            var pluginFilenames = ResolveCustomResourcePlugins(masterSdataContractAssembly);

            // Only non-abstract classes assignable to the marker interface qualify; interfaces and
            // abstract base resources are left out.
            var types = masterSdataContractAssembly.GetTypes().Where(
                p => baseType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract).ToList();

            foreach (var pluginFilename in pluginFilenames)
            {
                // Each plugin DLL is loaded with LoadFrom and its qualifying types are appended
                // after the master assembly's types, so for equal names the master's class comes
                // first in later FirstOrDefault lookups.
                types.AddRange(Assembly.LoadFrom(pluginFilename).GetTypes().Where(
                    p => baseType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract));
            }

            // Stored only after every plugin has been scanned; an exception above leaves the
            // previous type list in place.
            _assembliesTypes[assemblyKey] = types;
        }

        private IEnumerable<string> ResolveCustomResourcePlugins(Assembly masterSdataContractAssembly)
        {
            // CodeBase is a file URI; LocalPath turns it into a file-system path whose directory
            // is then searched.
            var uri = new Uri(masterSdataContractAssembly.GetName().CodeBase);
            var path = Path.GetDirectoryName(uri.LocalPath);
            // For an assembly named "A.Contracts" the pattern is "A.Contracts.Plugin*", which
            // matches files such as "A.Contracts.Plugin.X.dll" and also their .pdb or .xml
            // companions.
            var filter = masterSdataContractAssembly.GetName().Name + ".Plugin*";

            if (path != null)
            {
                // Only the top folder is searched, and the case-sensitive ".dll" check drops
                // companion files and names ending in ".DLL".
                return Directory.GetFiles(path, filter, SearchOption.TopDirectoryOnly).Where(
                    filename => filename.EndsWith(".dll")).ToList();
            }

            // GetDirectoryName returns null for a root path; the build then continues with the
            // master assembly's types only.
            DevInternalLogger.LogWarning(
                string.Format("{0}.ResolveCustomResourcePlugins: Resolving current path failed.", FactoryName));

            return new List<string>();
        }

        #region building resources

        /// <summary>
        /// Entry point. Each top-level resource class that has no "--list" type in the schema yet
        /// is built into it; the catalog is built on demand first.
        /// </summary>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant, Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(string.Format("{0}.StartBuildAll: masterSdataContractAssembly is null.",
                                                         FactoryName));
                throw new ArgumentNullException("masterSdataContractAssembly", "masterSdataContractAssembly is null.");
            }

            var assemblyKey = masterSdataContractAssembly.GetName().Name;

            // Rebuilds when the entry is missing, null or empty, so an assembly with no marker
            // classes is rescanned on every call.
            if (!_assembliesTypes.ContainsKey(assemblyKey) || _assembliesTypes[assemblyKey] == null ||
                !_assembliesTypes[assemblyKey].Any())
            {
                BuildResourceCatalog(masterSdataContractAssembly);
            }

            // The snapshot is passed down as the pool from which child resource classes are looked
            // up by name.
            var types = _assembliesTypes[assemblyKey].ToList();

            foreach (var type in types)
            {
                // Activator.CreateInstance needs a public parameterless constructor; an instance
                // is created even for types that end up skipped.
                var resourceInstance = Activator.CreateInstance(type);
                // A class whose Name is "Order" is skipped when the schema already has
                // "Order--list". This also stops a resource that was already built as another
                // resource's child from being built again later in this loop.
                if (schema.Types.FirstOrDefault(t => t.Name == (resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list") == null)
                {
                    try
                    {
                        BuildSingleResources(resourceInstance, schema, mandant, null, types, assemblyKey);
                    }
                    catch (Exception ex)
                    {
                        // The first failing resource stops the loop, and the original error is
                        // kept as the inner exception.
                        throw new Exception(string.Format("{0}: Building the resources failed.", FactoryName), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one resource definition to the schema and returns true when it finishes.
        /// parentToChildFields is null for top-level resources and holds the parent-link column
        /// names when called recursively for a child.
        /// </summary>
        private bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant,
                                          List<string> parentToChildFields, IList<Type> types,
                                          string masterAssemblyName)
        {
            DevInternalLogger.LogVerbose(
                () =>
                string.Format("{0}: build resource '{1}'.", FactoryName,
                              resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));

            // Members that are not PropertyDefinition are the resource's scalar settings;
            // PropertyDefinition members are handled separately below.
            var props = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

            // Name, PluralName and CreateList are read by reflection, so every resource class must
            // expose all three; Convert.ToBoolean turns a null CreateList into false.
            var resourceDefinition = schema.CreateResourceDefinition((resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null)).ToString(),
                resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(),
                                                                     Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

            foreach (var prop in props)
            {
                // These six members drive the build itself or are read later through
                // ResourceDataSource, so they are not copied onto the resource definition.
                if (prop.Name != "Name" && prop.Name != "PluralName" && prop.Name != "CreateList" &&
                    prop.Name != "ChildResourcesParentToChildFields" &&
                    prop.Name != "ResourceDataSourceQueryOrTable" &&
                    prop.Name != "IsMandantInDependentTan")
                {
                    // Any other setting is copied onto the resource definition's writable property
                    // of the same name; settings without a counterpart are only logged.
                    var resourceDefinitionPropInfo = resourceDefinition.GetType().GetProperty(prop.Name);
                    if (resourceDefinitionPropInfo != null && resourceDefinitionPropInfo.CanWrite)
                    {
                        resourceDefinitionPropInfo.SetValue(resourceDefinition,
                                                            resourceInstance.GetType().GetProperty(prop.Name).GetValue(resourceInstance, null),
                                                            null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation(
                            string.Format("{0}:Property '{1}' not supported by target object", FactoryName, prop.Name));
                    }
                }

                // Runs after the copy above, so an empty or whitespace Label that was just copied
                // is overwritten with the resource Name.
                if (prop.Name.Equals("Label") && string.IsNullOrWhiteSpace(Convert.ToString(resourceInstance.GetType().GetProperty(prop.Name).GetValue(resourceInstance, null))))
                {
                    var resourceDefinitionLabelInfo = resourceDefinition.GetType().GetProperty("Label");
                    if (resourceDefinitionLabelInfo != null && resourceDefinitionLabelInfo.CanWrite)
                    {
                        resourceDefinitionLabelInfo.SetValue(resourceDefinition,
                                                             resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null),
                                                            null);
                    }
                }

            }

            // Declared PropertyDefinition members become schema properties, either as
            // relationships to other resources or as plain properties.
            var resourcePropDefs = resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));

            foreach (var resourcePropDef in resourcePropDefs)
            {
                // A member with a RelationshipAttribute whose HasKindRelationship is set points to
                // another resource whose list type must exist before this property can be typed.
                if (resourcePropDef.GetCustomAttributes(typeof(RelationshipAttribute), false)
                                   .Any(a => ((RelationshipAttribute) a).HasKindRelationship))
                {
                    // The related resource is identified by the Name of the PropertyDefinition
                    // value, not by the C# member name.
                    var kindName = ((PropertyDefinition) resourcePropDef.GetValue(resourceInstance, null)).Name;

                    var schemaType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                    if (schemaType == null)
                    {
                        // For kindName "Order" the class must be named
                        // "Order_Tracking_MinValid_VersionResource" or "Order_TrackingResource";
                        // the first match in the type list wins.
                        var childResourceType = types.FirstOrDefault(
                                res => res.Name.Equals(string.Format("{0}_Tracking_MinValid_VersionResource", kindName)) ||
                                    res.Name.Equals(string.Format("{0}_TrackingResource", kindName)));
                        
                        if (childResourceType != null)
                        {
                            // The child is built before the parent's remaining properties, so its
                            // "--list" type can be assigned to this property afterwards.
                            var newresourceInstance = Activator.CreateInstance(childResourceType);
                            var newResourcePluralname =
                                newresourceInstance.GetType()
                                                .GetProperty("PluralName")
                                                .GetValue(newresourceInstance, null).ToString();

                            DevInternalLogger.LogVerbose(
                                () =>
                                string.Format("{0}: Dive deeper to build childresource '{1}'.", FactoryName,
                                              newresourceInstance.GetType().GetProperty("PluralName").GetValue(
                                                  newresourceInstance, null)));

                            // The parent's map is keyed by the child's PluralName, and its value
                            // names the child's columns that link back to the parent.
                            var kv =
                                resourceInstance.GetPropValue<Dictionary<string, ParentToChildFields>>(
                                    "ChildResourcesParentToChildFields")
                                                .FirstOrDefault(kvp => kvp.Key == newResourcePluralname);

                            // FirstOrDefault on key/value pairs yields a pair with a null Key when
                            // nothing matches, which is read here as "no parent-link columns".
                            var kvParentToChildFields = kv.Key != null ? kv.Value : null;

                            // builds child resource into schema!
                            BuildSingleResources(newresourceInstance, schema, mandant, kvParentToChildFields, types,
                                                 masterAssemblyName);
                            DevInternalLogger.LogVerbose(
                                () =>
                                string.Format(
                                    "{0}: building childresource '{1}' finished. Now build master resource '{2}' properties.",
                                    FactoryName,
                                    newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance,
                                                                                                  null),
                                    resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance,
                                                                                                  null)));
                        }
                        else
                        {
                            // A related resource with no matching class stops the build;
                            // StartBuildAll wraps this exception.
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }

                    var prop = (PropertyDefinition)resourcePropDef.GetValue(resourceInstance, null);


                    // Looked up again because the recursive build may have just added the type; if
                    // it is still absent, the property keeps the type it was declared with.
                    schemaType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                    if (schemaType != null)
                    {
                        prop.Type = schemaType;
                    }

                    // Relationship properties get the same presentation defaults as plain ones:
                    // sorting off and Label falling back to Name.
                    if(prop != null)
                    {
                        prop.CanSort = false;
                        if (string.IsNullOrWhiteSpace(prop.Label))
                        {
                            prop.Label = prop.Name;
                        }
                    }
                    resourceDefinition.Properties.Add(prop);

                }
                else
                {
                    var prop = (PropertyDefinition) resourcePropDef.GetValue(resourceInstance, null);
                    if (prop != null)
                    {
                        prop.CanSort = false;
                        if (string.IsNullOrWhiteSpace(prop.Label))
                        {
                            prop.Label = prop.Name;
                        }
                    }
                    resourceDefinition.Properties.Add(prop);
                }
            }

            // The query or table text is required; without it no column-based properties can be
            // derived.
            var sqlCommand = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            if (String.IsNullOrEmpty(sqlCommand))
            {
                DevInternalLogger.LogVerbose(
                    () =>
                    string.Format("{0}: The datasource configuration in {1} is empty or undefined!", FactoryName,
                                  resourceInstance));
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance +
                                                    " is empty or undefined!");
            }

            // rowset is used to access the resolved columns of the user tracking table of the resource

            var rowSet = new GenericRowSet();

            // The row set is filled through the tenant's main device, so the column metadata comes
            // from that tenant's database.
            var rowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);

            try
            {
                // resolve metadata of underlying user tracking table t_[me]_trans_[xyz]
                var sqlQuery = string.Format("Select Top(0) * from ({0}) as Datasource",
                                             sqlCommand.Replace(
                                                 "$[LAST_SYNCHRONIZATION_VERSION]", "0"));

                rowSetAdapter.Fill(rowSet, sqlQuery);
                
                for (var i = 0; i < rowSet.Columns.Count; i++)
                {
                    var column = rowSet.Columns[i];

                    DevInternalLogger.LogVerbose(
                        () =>
                        string.Format("{0}: Build up property '{1}' .", FactoryName, column.Name));
                    

                        // Columns whose name already matches a property, whether declared or added
                        // earlier, are skipped, so declared PropertyDefinitions take precedence
                        // over the data source. The comparison is case-sensitive.
                        if (!resourceDefinition.Properties.Any(prop => prop.Name.Equals(column.Name)))
                        {
                            // An override is a PropertyDefinition member carrying
                            // PropertyDefinitionOverrideDataresourcePartsAttribute whose C# member
                            // name equals the column name; its attribute can replace individual
                            // defaults below.
                            var overrideProperty = resourceInstance.GetType().GetProperties()
                                .FirstOrDefault(pro =>
                                                pro.PropertyType == typeof (PropertyDefinition) &&
                                                pro.GetCustomAttributes(typeof (PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() &&
                                                pro.Name == column.Name);

                            // Defaults come from the column: a primary-key column gets IsUniqueKey
                            // true and CanPut false, a read-only column gets IsReadOnly true and
                            // CanPut false, and other columns get CanPut true.
                            var newPropertyDefinition = new PropertyDefinition
                            {
                                CanGet = ResolvePropertyOverrideValue<bool>(overrideProperty, true, "CanGet"),
                                CanPut = ResolvePropertyOverrideValue<bool>(overrideProperty, !column.IsPrimaryKey && !column.IsReadOnly, "CanPut"),
                                IsReadOnly = ResolvePropertyOverrideValue<bool>(overrideProperty, column.IsReadOnly, "IsReadOnly"),
                                IsUniqueKey = ResolvePropertyOverrideValue<bool>(overrideProperty, column.IsPrimaryKey, "IsUniqueKey"),
                                Label = ResolvePropertyOverrideValue<string>(overrideProperty, column.Name, "Label"),
                                Name = ResolvePropertyOverrideValue<string>(overrideProperty, column.Name, "Name"),
                                IsNillable =
                                    ResolvePropertyOverrideValue<bool>(overrideProperty, column.AllowDBNull, "IsNillable")
                            };

                            // special case! cast from bool to integer if column is from type SMALLINT an user table
                            if (column.DataType == typeof(short))
                            {
                                // The helper receives the tenant, base table and column name and
                                // returns a CLR type, which is then mapped to the schema type.
                                newPropertyDefinition.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName,
                                                                                   column.Name, column.DataType));
                                newPropertyDefinition.TypeName = newPropertyDefinition.Type.Name;
                            }
                            else if (column.DataType == typeof(System.Guid))
                            {
                                // Guid columns are exposed as strings; their MaxLength is set
                                // further down.
                                newPropertyDefinition.Type = BasicType.BasicStringType;
                                newPropertyDefinition.TypeName = newPropertyDefinition.Type.Name;
                            }
                            else if (column.DataType == typeof(byte))
                            {
                                // Byte columns are widened to a 32-bit integer type.
                                newPropertyDefinition.Type = BasicType.BasicInt32Type;
                                newPropertyDefinition.TypeName = newPropertyDefinition.Type.Name;
                            }
                            else if (column.DataType == typeof(byte[]))
                            {
                                // Byte-array columns, such as rowversion or varbinary, map to the
                                // binary type.
                                newPropertyDefinition.Type = BasicType.BasicBinaryType;
                                newPropertyDefinition.TypeName = newPropertyDefinition.Type.Name;
                            }
                            else
                            {
                                DevInternalLogger.LogVerbose(
                                   () =>
                                   string.Format("{0}: property '{1}' and its type '{2}'.", FactoryName, column.Name, column.DataType));
                                
                                // build property type based on the datatype in the user tracking table
                                newPropertyDefinition.Type = BasicType.FromType(column.DataType);
                                // Every other CLR type is mapped directly, and the type name is
                                // taken from the same mapping.
                                newPropertyDefinition.TypeName = BasicType.FromType(column.DataType).Name;
                            }

                            // New properties default to postable and filterable but not sortable,
                            // matching the CanSort false given to declared properties.
                            newPropertyDefinition.CanPost =ResolvePropertyOverrideValue<bool>(overrideProperty, true, "CanPost");
                            newPropertyDefinition.CanFilter = ResolvePropertyOverrideValue<bool>(overrideProperty, true, "CanFilter");
                            newPropertyDefinition.CanSort = ResolvePropertyOverrideValue<bool>(overrideProperty, false, "CanSort");

                            // do not try to import maxlength for guids!
                            if (column.DataType == typeof (Guid))
                            {
                                // The default Guid string format is 36 characters, so Guid columns
                                // get MaxLength 36 regardless of the column's metadata.
                                newPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                            }
                            else
                            {
                                newPropertyDefinition.MaxLength = column.MaxLength;
                            }


                            // Only columns listed by the parent's
                            // ChildResourcesParentToChildFields entry are marked as the link to
                            // the parent; top-level resources pass null, so none of their columns
                            // are marked.
                            if (parentToChildFields != null &&
                                parentToChildFields.Contains(column.Name))
                            {
                                newPropertyDefinition.Relationship = Relationship.Parent;
                            }

                            // A default value is set only when an override attribute supplies one;
                            // otherwise the definition's own default stays.
                            var defaultValue = ResolvePropertyOverrideValue<string>(overrideProperty, null, "DefaultValue");
                            
                            if (defaultValue != null)
                            {
                                newPropertyDefinition.DefaultValue = defaultValue;
                            }

                            // Adding each column right away also makes the check above skip later
                            // columns with the same name.
                            resourceDefinition.Properties.Add(newPropertyDefinition);
                            DevInternalLogger.LogVerbose(
                                () =>
                                string.Format("{0}: property '{1}' added successfully.", FactoryName,
                                              column.Name));
                        }
                }
            }
            catch (Exception ex)
            {
                // Any failure while querying or mapping columns, including SQL errors, surfaces as
                // this exception with the cause kept inside.
                throw new InvalidOperationException(
                    "Error in build up the propertydefinitions based on the datasource", ex);
            }

            return true;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when StartBuildAll has not yet built a catalog
        /// for this assembly name.
        /// </summary>
        public SimpleResourceDatasource ResourceDataSource(string resourceName, string baseContractAssemblyName)
        {
            var resourceUnderlyingTypes = _assembliesTypes[baseContractAssemblyName];

            return ResourceDataSource(resourceName, resourceUnderlyingTypes);
        }

        /// <summary>
        /// Returns the runtime settings of a resource: its query or table, its child parent-link
        /// map and its IsMandantInDependentTan flag.
        /// </summary>
        private SimpleResourceDatasource ResourceDataSource(string resourceName, IEnumerable<Type> resourceUnderlyingTypes)
        {
            DevInternalLogger.LogVerbose(
                () => string.Format("{0}: Get ResourceDataSource '{1}' .", FactoryName, resourceName));

            // The class must be named resourceName plus "Resource", compared case-sensitively; for
            // example, resource "Order_Tracking" resolves to class "Order_TrackingResource".
            var type = resourceUnderlyingTypes.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));
            if (type == null)
            {
                throw new Exception("Resolving of a class based on the resourcename: '" + resourceName +
                                    "' >> class: '" + resourceName +
                                    "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            }

            // A fresh instance is created on every call, so the values returned reflect that
            // class's current property getters.
            var resourceInstance = Activator.CreateInstance(type);

            var childResourcesParentToChildFields =
                resourceInstance.GetPropValue<Dictionary<string, ParentToChildFields>>(
                    "ChildResourcesParentToChildFields");

            var resourceDataSourceQueryOrTable = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            var isMandantInDependentTan = resourceInstance.GetPropValue<bool>("IsMandantInDependentTan");

            return new SimpleResourceDatasource(resourceDataSourceQueryOrTable, childResourcesParentToChildFields,
                                                isMandantInDependentTan);
        }

        #endregion

        #region helper
        /// <summary>
        /// Returns the override attribute's value for propertyName when the attribute marks that
        /// property as set, and otherwise returns originValue cast to T. For example, with CanPut
        /// marked as set on the attribute, the attribute's CanPut wins over the column-derived
        /// default.
        /// </summary>
        private T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, Object originValue,
                                                  string propertyName)
        {
            if (overrideFlaggedpropertyInfo == null)
            {
                // no override flag attribute found -> return default value
                return (T) originValue;
            }

            var flagAttribute =
                (PropertyDefinitionOverrideDataresourcePartsAttribute)
                overrideFlaggedpropertyInfo.GetCustomAttributes(typeof (PropertyDefinitionOverrideDataresourcePartsAttribute),
                                                                false).FirstOrDefault();

            // AttributePropertySet records which properties were explicitly given on the
            // attribute, so an unset property does not override the default with the attribute's
            // own default value.
            if (flagAttribute != null && flagAttribute.AttributePropertySet[propertyName])
            {
                return flagAttribute.GetPropValue<T>(propertyName);
            }

            // Reached both when the member has no attribute and when the attribute leaves this
            // property unset.
            DevInternalLogger.LogVerbose(
                () =>
                string.Format("{0}: ResolvePropertyOverrideValue > Override attribute does not exist!",
                              FactoryName));

            // override flag attribute found but property has no override for the current property -> return default value
            return (T) originValue;
        }

        #endregion
    }
}
