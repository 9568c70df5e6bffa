/*
 * Builds SData schema resources from tracking resource classes found by reflection in a contract
 * assembly, and later serves each resource's data-source settings. StartBuildAll catalogs the
 * assembly's marker classes once per assembly simple name and hands each not-yet-built one to
 * BuildSingleResources. BuildSingleResources copies the declaration's plain properties onto a new
 * ResourceDefinition and adds its declared PropertyDefinitions, recursing into related child
 * classes first. It then reads the column layout of the declared SQL source to add one property
 * per remaining column. ResourceDataSource reads the same cached type list, so StartBuildAll must
 * have run for that assembly before it is called.
 */
using VelbeRo.OL.SData.Shared.Attributes;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Sagede.OfficeLine.Data;

namespace VelbeRo.OL.SData.Shared.Factories
{
    public class GenericResourceTrackingFactory : SingletonBase<GenericResourceTrackingFactory>
    {
        #region Fields

        /// <summary>
        /// dictionary with key-Assemblyname and value the tracking resource types in this assembly
        /// </summary>
        IDictionary<string, IEnumerable<Type>> _assembliesTypes;

        /// <summary>
        /// Per assembly simple name, an inner dictionary that BuildResourceCatalog resets to empty
        /// each time it runs for that assembly.
        /// </summary>
        IDictionary<string, IDictionary<string, string>> _assembliesUserTableTanColumnCatalog;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of GenericResourceTrackingFactory
        /// </summary>
        GenericResourceTrackingFactory()
        {
            // Both caches are ConcurrentDictionary instances keyed by the assembly simple name
            // that GetName().Name returns.
            if (_assembliesTypes == null)
            {
                _assembliesTypes = new ConcurrentDictionary<string, IEnumerable<Type>>();
            }

            if (_assembliesUserTableTanColumnCatalog == null)
            {
                _assembliesUserTableTanColumnCatalog = new ConcurrentDictionary<string, IDictionary<string, string>>();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Scans one contract assembly and caches its concrete classes that implement
        /// IGenericResourceTrackingMarker under the assembly's simple name; StartBuildAll calls it
        /// when no usable cache entry exists.
        /// </summary>
        void BuildResourceCatalog(Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                // A null assembly is logged and then rejected with ArgumentNullException before
                // any cache entry is touched.
                DevInternalLogger.LogError($"{nameof(GenericResourceTrackingFactory)}.{nameof(BuildResourceCatalog)}: masterSdataContractAssembly is null.");
                throw new ArgumentNullException(nameof(masterSdataContractAssembly), "masterSdataContractAssembly is null.");
            }

            var masterFullName = masterSdataContractAssembly.GetName().Name;
            // An existing entry is replaced. A repeat call happens when the cached
            // type list for this assembly is empty, because StartBuildAll then calls this method
            // again.
            _assembliesUserTableTanColumnCatalog[masterFullName] = new ConcurrentDictionary<string, string>();

            Type typeMarkerInterface = typeof(IGenericResourceTrackingMarker);
            // Where is lazy, so the stored sequence reapplies the filter to the GetTypes array
            // each time it is enumerated; StartBuildAll materialises it with ToList.
            IEnumerable<Type> types = masterSdataContractAssembly.GetTypes().Where(p => typeMarkerInterface.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);

            _assembliesTypes[masterFullName] = types;
        }

        /// <summary>
        /// StartBuildAll resources
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="mandant"></param>
        /// <param name="masterSdataContractAssembly"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant, Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError($"{nameof(GenericResourceTrackingFactory)}.{nameof(StartBuildAll)}: masterSdataContractAssembly is null.");
                throw new ArgumentNullException(nameof(masterSdataContractAssembly), "masterSdataContractAssembly is null.");
            }

            var masterFullName = masterSdataContractAssembly.GetName().Name;

            // The catalog is rebuilt when the key is missing, its value is null or it holds no
            // types, so an assembly without marker classes is rescanned on every call.
            if (!_assembliesTypes.ContainsKey(masterFullName) || _assembliesTypes[masterFullName] == null || !_assembliesTypes[masterFullName].Any())
            {
                BuildResourceCatalog(masterSdataContractAssembly);
            }

            // The list is materialised once and passed down as the IList that recursive child
            // lookups search by class name.
            var types = _assembliesTypes[masterFullName].ToList();

            foreach (var type in types)
            {
                // Each marker class needs a public parameterless constructor, because it is
                // instantiated with Activator.CreateInstance.
                object resourceInstance = Activator.CreateInstance(type);

                // A class is skipped when the schema already holds a type named after its Name
                // value plus "--list", e.g. Name "Order" matches "Order--list";
                // BuildSingleResources checks the same name before it recurses into a child.
                if (schema.Types.FirstOrDefault(t => t.Name == ((resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list")) == null)
                {
                    try
                    {
                        BuildSingleResources(resourceInstance, schema, mandant, null, types, masterFullName);
                    }
                    catch (Exception e)
                    {
                        // Any failure while building a resource is wrapped in a plain Exception
                        // with the original as InnerException, and it ends the loop for all later
                        // types.
                        throw new Exception($"{nameof(GenericResourceTrackingFactory)}: Building the resources failed.", e);
                    }
                }
            }
        }

        /// <summary>
        /// Build a single resource
        /// </summary>
        /// <param name="resourceInstance"></param>
        /// <param name="schema"></param>
        /// <param name="mandant"></param>
        /// <param name="parentToChildFields"></param>
        /// <param name="types"></param>
        /// <param name="masterAssemblyName"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields, IList<Type> types, string masterAssemblyName)
        {
            // The message is passed as a lambda, so the PluralName reflection inside it runs only
            // if the logger invokes it.
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: build resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}'.");

            // Only properties not typed PropertyDefinition are gathered here; those are copied
            // onto the ResourceDefinition by name, while PropertyDefinition-typed ones are handled
            // in the second loop.
            IEnumerable<PropertyInfo> props = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));
            // Name, PluralName and CreateList are read by reflection and go into
            // CreateResourceDefinition, so every declaration class must expose all three or this
            // line throws.
            ResourceDefinition resource = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(), resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(), Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

            foreach (PropertyInfo prop in props)
            {
                // These six properties are consumed elsewhere (constructor arguments or
                // data-source settings) and are never copied to the target.
                if ((prop.Name != "Name") && (prop.Name != "PluralName") && (prop.Name != "CreateList") && (prop.Name != "ChildResourcesParentToChildFields") && (prop.Name != "ResourceDataSourceQueryOrTable") && (prop.Name != "IsMandantInDependentTan"))
                {
                    // Check if property exists at the target object.
                    PropertyInfo targetProperty = resource.GetType().GetProperty(prop.Name);
                    // A declaration property with no writable counterpart of the same name on the
                    // ResourceDefinition is only logged, not treated as an error.
                    if (targetProperty != null && targetProperty.CanWrite)
                    {
                        // The value is copied as-is with no conversion, so the declaration
                        // property's type must be assignable to the target property's type.
                        targetProperty.SetValue(resource, resourceInstance.GetType().GetProperty(prop.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation($"{nameof(GenericResourceTrackingFactory)}:Property '{prop.Name}' not supported by target object");
                    }
                }

                // If there is no explicitely override of the label, it will be filled with 'Name' per default.
                if (prop.Name.Equals("Label") && string.IsNullOrWhiteSpace(Convert.ToString(resourceInstance.GetType().GetProperty(prop.Name).GetValue(resourceInstance, null))))
                {
                    // Runs after the Label copy in the same iteration, so a blank copied Label is
                    // overwritten with the Name value.
                    PropertyInfo defaultLabelProperty = resource.GetType().GetProperty("Label");
                    if (defaultLabelProperty != null && defaultLabelProperty.CanWrite)
                    {
                        defaultLabelProperty.SetValue(resource, resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null), null);
                    }
                }
            }

            // PropertyDefinition-typed declaration properties become schema properties directly;
            // related ones also make sure their child resource is built first.
            IEnumerable<PropertyInfo> propsPropertyDefinitionType = resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));
            foreach (PropertyInfo propDef in propsPropertyDefinitionType)
            {
                if (propDef.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                {
                    // kindName is the Name of the PropertyDefinition instance, not the C# property
                    // name, and it decides both the "--list" type and the child class to look for.
                    string kindName = ((PropertyDefinition)propDef.GetValue(resourceInstance, null)).Name;
                    SchemaType kind = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                    if (kind == null)
                    {
                        // The child class is found by name, e.g. kindName "Address" matches
                        // "Address_Tracking_MinValid_VersionResource" or
                        // "Address_TrackingResource", whichever comes first in the list.
                        Type newTypeResource = types.FirstOrDefault(res => res.Name.Equals($"{kindName}_Tracking_MinValid_VersionResource") || res.Name.Equals($"{kindName}_TrackingResource"));

                        if (newTypeResource != null)
                        {
                            object newresourceInstance = Activator.CreateInstance(newTypeResource);
                            // The PropertyInfo comes from the child's own type and is read on the
                            // child instance.
                            string newResourcePluralname = newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance, null).ToString();
                            // Deferred like the other verbose messages; the child's PluralName is
                            // read again only when the message is logged.
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Dive deeper to build childresource '{newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance, null)}'.");

                            //Searching for parenttochildfield. Needed for the creation of a EntityRelationshipDefinition.
                            KeyValuePair<string, ParentToChildFields> kv = resourceInstance.GetPropValue<Dictionary<string, ParentToChildFields>>(nameof(IGenericResourceDeclaration.ChildResourcesParentToChildFields)).FirstOrDefault(kvp => kvp.Key == newResourcePluralname);
                            // FirstOrDefault on the dictionary yields a default pair with a null
                            // Key when no entry matches the child's PluralName, and that case maps
                            // to null so the child gets no parent-relationship columns.
                            ParentToChildFields currp2cField = kv.Key == null ? null : kv.Value;

                            // Depth-first: the child resource is built completely, including its
                            // own children and columns, before the parent continues with its
                            // remaining properties.
                            BuildSingleResources(newresourceInstance, schema, mandant, currp2cField, types, masterAssemblyName);
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: building childresource '{newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance, null)}' finished. Now build master resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}' properties.");
                        }
                        else
                        {
                            // With no matching child class the build stops with
                            // InvalidOperationException naming kindName; StartBuildAll then wraps
                            // it.
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }

                    var newPropertyDef = (PropertyDefinition)propDef.GetValue(resourceInstance, null);

                    // The lookup is repeated because the recursion above may have added the
                    // child's list type; if one is found, the property's Type points to it.
                    kind = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                    if (kind != null)
                    {
                        newPropertyDef.Type = kind;
                    }

                    if (newPropertyDef != null)
                    {
                        // Declared properties are always marked not sortable, and a blank Label
                        // falls back to the PropertyDefinition's Name.
                        newPropertyDef.CanSort = false;
                        if (string.IsNullOrWhiteSpace(newPropertyDef.Label))
                        {
                            newPropertyDef.Label = newPropertyDef.Name;
                        }
                    }

                    resource.Properties.Add(newPropertyDef);
                }
                else
                {
                    // Declarations without a kind relationship get the same CanSort and Label
                    // defaults but no Type change.
                    var newPropertyDef = (PropertyDefinition)propDef.GetValue(resourceInstance, null);
                    if (newPropertyDef != null)
                    {
                        newPropertyDef.CanSort = false;
                        if (string.IsNullOrWhiteSpace(newPropertyDef.Label))
                        {
                            newPropertyDef.Label = newPropertyDef.Name;
                        }
                    }

                    resource.Properties.Add(newPropertyDef);
                }
            }

            #region Building up the propertydefinitions based on the datasource

            //Here the datasource gets queried and the info of columns are taken to create the propertydefinitions based on the datasource.
            var queryDatasource = resourceInstance.GetPropValue<string>(nameof(IGenericResourceDeclaration.ResourceDataSourceQueryOrTable));

            //If there is no datasource configuration, an exception will be thrown.
            if (string.IsNullOrEmpty(queryDatasource))
            {
                // An empty or missing source is logged and then rejected, because the column
                // properties cannot be derived without it.
                DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: The datasource configuration in {resourceInstance} is empty or undefined!");
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
            }

            GenericRowSet columnInfo = new GenericRowSet();
            // The adapter runs on the mandant's MainDevice, so column metadata comes from that
            // mandant's database connection.
            GenericRowSetAdapter gra = new GenericRowSetAdapter(mandant.MainDevice);

            try
            {
                // Top(0) returns the column layout with no rows, and the
                // $[LAST_SYNCHRONIZATION_VERSION] placeholder is replaced by 0 so the wrapped
                // query can run without a real synchronization version.
                var sqlQueryColumns = $"Select Top(0) * from ({queryDatasource.Replace("$[LAST_SYNCHRONIZATION_VERSION]", "0")}) as Datasource";
                gra.Fill(columnInfo, sqlQueryColumns);

                for (int i = 0; i < columnInfo.Columns.Count; i++)
                {
                    Sagede.OfficeLine.Data.Schema.ColumnInfo column = columnInfo.Columns[i];
                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Build up property '{column.Name}' .");

                    // Columns whose name equals an already added property are skipped, so
                    // explicitly declared PropertyDefinitions take precedence over derived ones.
                    if (!resource.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        // An override is a PropertyDefinition-typed declaration property that
                        // carries the override attribute and whose C# property name equals the
                        // column name.
                        PropertyInfo ovverideFlaggedpropertyInfo = resourceInstance.GetType().GetProperties().FirstOrDefault(pro =>
                            pro.PropertyType == typeof(PropertyDefinition) &&
                            pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() &&
                            pro.Name == column.Name);

                        // Each value comes from the override attribute if it marks that part as
                        // set, otherwise from column metadata; e.g. a primary-key column that is
                        // not read-only gets CanPut false and IsUniqueKey true, while CanGet stays
                        // true.
                        PropertyDefinition newProp = new PropertyDefinition()
                        {
                            // First in the resource property is checked if this is explicit overriden and if so this value is taken.
                            // If not overriden the original value is taken which is processed without override based on the datasource column parts.
                            CanGet = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, true, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanGet)),
                            CanPut = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, (!column.IsPrimaryKey && !column.IsReadOnly), nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanPut)),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, column.IsReadOnly, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.IsReadOnly)),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, column.IsPrimaryKey, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.IsUniqueKey)),
                            Label = ResolvePropertyOverrideValue<string>(ovverideFlaggedpropertyInfo, column.Name, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.Label)),
                            Name = ResolvePropertyOverrideValue<string>(ovverideFlaggedpropertyInfo, column.Name, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.Name)),
                            IsNillable = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, column.AllowDBNull, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.IsNillable))
                        };

                        // short columns are resolved through OlDataTableHelper with the base table
                        // and column name, and the type it returns is mapped with
                        // BasicType.FromType.
                        if (column.DataType == typeof(short))
                        {
                            newProp.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                            newProp.TypeName = newProp.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            // Guid, byte and byte[] columns map to fixed basic types (string,
                            // Int32 and binary); every other type goes through BasicType.FromType.
                            newProp.Type = BasicType.BasicStringType;
                            newProp.TypeName = newProp.Type.Name;
                        }
                        else if (column.DataType == typeof(byte))
                        {
                            newProp.Type = BasicType.BasicInt32Type;
                            newProp.TypeName = newProp.Type.Name;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            newProp.Type = BasicType.BasicBinaryType;
                            newProp.TypeName = newProp.Type.Name;
                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{column.Name}' and its type '{column.DataType}'.");
                            newProp.Type = BasicType.FromType(column.DataType);
                            newProp.TypeName = BasicType.FromType(column.DataType).Name;
                        }

                        // The rest of the propertydefinition can only be changed by the attribute.
                        // If nothing changed there is no attribute and the state is false.
                        newProp.CanPost = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, true, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanPost));
                        // CanPost and CanFilter default to true and CanSort to false unless the
                        // attribute marks them as set.
                        newProp.CanFilter = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, true, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanFilter));
                        newProp.CanSort = ResolvePropertyOverrideValue<bool>(ovverideFlaggedpropertyInfo, false, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanSort));

                        if (column.DataType == typeof(Guid))
                        {
                            // The length of a Guid in default string format is 36 characters,
                            // which matches the string type chosen above for Guid columns.
                            newProp.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else
                        {
                            newProp.MaxLength = column.MaxLength;
                        }
                        
                        // Columns listed in the parent-to-child fields passed in by the parent's
                        // recursion are marked as the Parent relationship; at top level the list
                        // is null and nothing is marked.
                        if ((parentToChildFields != null) && parentToChildFields.Contains(column.Name))
                        {
                            newProp.Relationship = Relationship.Parent;
                        }

                        // null is the fallback, so DefaultValue is assigned only when the override
                        // attribute marks it as set and supplies a non-null value.
                        string defaultValue = ResolvePropertyOverrideValue<string>(ovverideFlaggedpropertyInfo, null, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.DefaultValue));

                        if (defaultValue != null)
                        {
                            newProp.DefaultValue = defaultValue;
                        }

                        resource.Properties.Add(newProp);
                        DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{column.Name}' added successfully.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including the database probe, is wrapped in
                // InvalidOperationException with the original as InnerException.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", ex);
            }
            #endregion

            // Every failure path throws, so the method either returns true or does not return.
            return true;
        }

        /// <summary>
        /// Getter for specific resource datasource.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="baseContractAssemblyName"></param>
        /// <returns></returns>
        public SimpleResourceDatasource ResourceDataSource(string resourceName, string baseContractAssemblyName)
        {
            // The IDictionary indexer throws KeyNotFoundException when StartBuildAll has not yet
            // cataloged this assembly simple name.
            IEnumerable<Type> masterResTypes = _assembliesTypes[baseContractAssemblyName];
            return ResourceDataSource(resourceName, masterResTypes);
        }

        SimpleResourceDatasource ResourceDataSource(string resourceName, IEnumerable<Type> resourceUnderlyingTypes)
        {
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Get ResourceDataSource '{resourceName}' .");
            // The class is found by appending "Resource" to resourceName, e.g. "Order" resolves to
            // class "OrderResource"; a missing class is reported with both names.
            Type type = resourceUnderlyingTypes.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));
            if (type == null)
            {
                throw new Exception("Resolving of a class based on the resourcename: '" + resourceName + "' >> class: '" + resourceName + "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            }

            // A fresh declaration instance is created on each call, and its three data-source
            // settings are read by property name.
            object res = Activator.CreateInstance(type);

            Dictionary<string, ParentToChildFields> currChildRes = res.GetPropValue<Dictionary<string, ParentToChildFields>>(nameof(IGenericResourceDeclaration.ChildResourcesParentToChildFields));
                    
            string sqlDataSource = res.GetPropValue<string>(nameof(IGenericResourceDeclaration.ResourceDataSourceQueryOrTable));

            bool isMandantInDependentTan = res.GetPropValue<bool>(nameof(IGenericResourceDeclaration.IsMandantInDependentTan));
            return new SimpleResourceDatasource(sqlDataSource, currChildRes, isMandantInDependentTan);
        }

        /// <summary>
        /// Returns the attribute's value for propertyName when the override property has the
        /// attribute and its AttributePropertySet flag for that name is true; otherwise originValue
        /// cast to T.
        /// </summary>
        private T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            if(overrideFlaggedpropertyInfo == null)
            {
                // No override property means the column-derived value is used; the cast requires
                // originValue to be a T or, for reference types such as string, null.
                return (T)originValue;
            }

            PropertyDefinitionOverrideDataresourcePartsAttribute customAttribute = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

            // The AttributePropertySet lookup separates "explicitly set" from "left at default",
            // so an attribute whose CanPut is false but not flagged still yields the
            // column-derived value.
            if (customAttribute != null && customAttribute.AttributePropertySet[propertyName])
            {
                return customAttribute.GetPropValue<T>(propertyName);
            }
            else
            {
                DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: ResolvePropertyOverrideValue > Override attribute does not exist!");

                return (T)originValue;
            }
        }

        #endregion
    }
}
