namespace VelbeRo.OL.SData.Shared.Factories
{
    #region

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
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
    using Sagede.Shared.SData.Schema;

    #endregion

    /// <summary>
    /// A nice factory singleton for building up generic resouce type and resource related data source.
    /// We can choose if we want: 
    /// StartBuildAll(SchemaDefinition schema, Type)
    /// or overloaded StartBuildAll(SchemaDefinition schema, Type type, Mandant mandant) 
    /// this means we could optionally start the resource type build of with or without executing one or more user table tan queries.
    /// Mandant dependent resource types are not under supported properly right now. 
    /// </summary>
    public class GenericCustomResourceFactory : SingletonBase<GenericCustomResourceFactory>
    {
        #region Fields

        /// <summary>
        /// Catalog with registered base contract types. 
        /// The main type which has to be passed as master type to the StartBuildAll method is the base assembly contract. 
        /// The plugin assemblies are holding content extending the base assembly content.
        /// The resource definitions includes all of the resources of the assemblies loaded.
        /// (base assembly and registered addons assemblies for resource extension)
        /// </summary>
        private IDictionary<string, IEnumerable<Type>> _assembliesTypes;

        /// <summary>
        /// A catalog for registering converted viewsources
        /// </summary>
        private IDictionary<string, IDictionary<string, string>> _assembliesUserTableTanColumnCatalog;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericCustomResourceFactory"/> class.
        /// </summary>
        private GenericCustomResourceFactory()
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
        #endregion

        #region Public Methods

        /// <summary> The resource build up catalog method. 
        /// Requires master contract library assembly and searches for plugin libraries for resource extensions.
        /// </summary>
        /// <param name="masterSdataContractAssembly">The masters sdata contract assembly.</param>
        private void BuildResourceCatalog(Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError($"{nameof(GenericCustomResourceFactory)}.{nameof(BuildResourceCatalog)}: {nameof(masterSdataContractAssembly)} is null.");
                throw new ArgumentNullException(nameof(masterSdataContractAssembly), $"{nameof(masterSdataContractAssembly)} is null.");
            }

            var masterSdataContractAssemblyName = masterSdataContractAssembly.GetName().Name;

            // add new entry in catalog for registrating decombined user table tan columns. (Master assembly name as key for all converted user table tan columns)
            _assembliesUserTableTanColumnCatalog[masterSdataContractAssemblyName] =
                new ConcurrentDictionary<string, string>();

            var genericResourceType = typeof(IGenericResourceMarker);

            var assemblyPluginFilenames = ResolveCustomResourcePlugins(masterSdataContractAssembly);
            // Only concrete classes that implement the marker interface count as resources. The
            // master types come first and plugin types are appended after them, so when names
            // repeat, a FirstOrDefault lookup by name prefers the master type.
            var allResourcesTypes = masterSdataContractAssembly.GetTypes()
                .Where(p => genericResourceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract).ToList();

            foreach (var resourceAssemblyPluginAssemblyPath in assemblyPluginFilenames)
            {
                // LoadFrom loads each plugin into the current AppDomain. Once loaded, it cannot be
                // unloaded there.
                var pluginAssembly = Assembly.LoadFrom(resourceAssemblyPluginAssemblyPath);

                var assemblyPluginResources = pluginAssembly.GetTypes()
                    .Where(
                        p => genericResourceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract).ToList();

                allResourcesTypes.AddRange(assemblyPluginResources);
            }

            _assembliesTypes[masterSdataContractAssemblyName] = allResourcesTypes;
        }

        /// <summary>
        /// Resolves assembly filenames of any plugin assemblies.
        /// </summary>
        /// <param name="masterSdataContractAssembly">The master resource data contract assembly.</param>
        /// <returns>An <see cref="IEnumerable{String}"/> holding the resource assembly file paths.</returns>
        private IEnumerable<string> ResolveCustomResourcePlugins(Assembly masterSdataContractAssembly)
        {
            // CodeBase is a URI, so it is converted to a local path before the directory is taken
            // from it.
            var uri = new Uri(masterSdataContractAssembly.GetName().CodeBase);
            var path = Path.GetDirectoryName(uri.LocalPath);
            // Plugins are found by file name only, as "<MasterAssemblyName>.Plugin*.dll", in the
            // master assembly's own folder and not in its subfolders.
            var folderFilter = masterSdataContractAssembly.GetName().Name + "." + "Plugin*";
            if (path != null)
            {
                return
                    Directory.GetFiles(path, folderFilter, SearchOption.TopDirectoryOnly)
                        .Where(filename => filename.EndsWith(".dll")).ToList();
            }

            DevInternalLogger.LogWarning($"{nameof(GenericCustomResourceFactory)}.{nameof(ResolveCustomResourcePlugins)}: Resolving current path failed.");
            return new List<string>();
        }

        /// <summary>
        /// Build all resources with its given properties and discoverd relational resource props again recursivly.
        /// All resources which are defined are Dataset resources. nothing else than Datasets.
        /// </summary>
        /// <param name="schema">The current schema definition to work with</param>
        /// <param name="mandant">An option mandant if we want to get Userdefinded Tan columns and convert its values.
        /// An option... try to use Mandant derived innerResource types to implement mandant driven innerResource as user table tan columns base.
        /// This means we have the option to derive later to different mandants.... nice.</param>
        /// <param name="masterSdataContractAssembly">The master sdata contract assembly.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here."), SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Reviewed. Suppression is OK here.")]
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant, Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError($"{nameof(GenericCustomResourceFactory)}.{nameof(StartBuildAll)}: {nameof(masterSdataContractAssembly)} is null.");
                throw new ArgumentNullException(nameof(masterSdataContractAssembly), $"{nameof(masterSdataContractAssembly)} is null.");
            }

            var masterSdataContractAssemblyName = masterSdataContractAssembly.GetName().Name;
            
            // The catalog is built lazily, once per master assembly. If an entry exists but holds
            // no types, the catalog is rebuilt and BuildResourceCatalog replaces the existing
            // entries.
            if (!_assembliesTypes.ContainsKey(masterSdataContractAssemblyName) || _assembliesTypes[masterSdataContractAssemblyName] == null || !_assembliesTypes[masterSdataContractAssemblyName].Any())
            {
                BuildResourceCatalog(masterSdataContractAssembly);
            }

            var types = _assembliesTypes[masterSdataContractAssemblyName].ToList();

            foreach (var type in types)
            {   // extra class instance for the single resource
                var currentResourceInstance = Activator.CreateInstance(type);
                // Resources already registered under their "<Name>--list" type are skipped. One
                // resource may already have been built as the child of an earlier one, so this
                // check stops it from being defined twice.
                if (schema.Types.FirstOrDefault(t => t.Name == (currentResourceInstance.GetType().GetProperty("Name").GetValue(currentResourceInstance, null) as string) + "--list") == null)
                {
                    // So everything effectively happens here.
                    try
                    {
                        BuildSingleResources(currentResourceInstance, schema, mandant, null, types, masterSdataContractAssemblyName);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"{nameof(GenericCustomResourceFactory)}: Building the resources failed.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one resource definition and adds it to the schema. It first copies the plain
        /// settings, then handles relationship and computed properties, and then derives one column
        /// property per query column. Relationship kinds that are not yet in the schema are built
        /// first, before this resource's own properties, by recursing into the matching
        /// "&lt;Kind&gt;Resource" class. A missing class throws. The method always returns true and
        /// otherwise fails by exception.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here."), SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods")]
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
        private bool BuildSingleResources(
            object resourceInstance,
            SchemaDefinition schema,
            Mandant mandant,
            List<string> parentToChildFields,
            IList<Type> types,
            string masterAssemblyName)
        {
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: build resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}'.");
            var resourceProperties = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

            var resourcedef = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(),resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(),Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));
            foreach (var property in resourceProperties)
            {
                // These members control how the resource is built and are not copied onto the
                // resource definition. Every other non-PropertyDefinition member is copied by name
                // when the definition has a writable property of the same name.
                if (property.Name != "Name"
                    && property.Name != "PluralName"
                    && property.Name != "CreateList"
                    && property.Name != "ChildResourcesParentToChildFields"
                    && property.Name != "ResourceDataSourceQueryOrTable"
                    && property.Name != "IsMandantInDependentTan")
                {
                    // we search for properties on resource to copy by the same names
                    var target = resourcedef.GetType().GetProperty(property.Name);
                    if (target != null && target.CanWrite)
                    {
                        target.SetValue(resourcedef, resourceInstance.GetType().GetProperty(property.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation($"{nameof(GenericCustomResourceFactory)}:Property '{property.Name}' not supported by target object");
                    }
                }

                if (property.Name.Equals("Label"))
                {
                    // An empty or whitespace Label falls back to the resource Name, which keeps
                    // the label from ending up blank.
                    if (string.IsNullOrWhiteSpace(Convert.ToString(resourceInstance.GetType().GetProperty(property.Name).GetValue(resourceInstance, null))))
                    {
                        var target = resourcedef.GetType().GetProperty("Label");
                        if (target != null && target.CanWrite)
                        {
                            target.SetValue(resourcedef, resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null), null);
                        }
                    }
                }
            }

            var properties = resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));

            foreach (var property in properties)
            {
                if (property.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                {
                    string kindName = ((PropertyDefinition)property.GetValue(resourceInstance, null)).Name;

                    // see if there is a type, generated with
                    // GenericGenericBuilder.BuildComplexResourceType
                    var innerResourceCsdlType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                    // if not, attempt to do call
                    // CreateSchemaPropertyDefinitionForCustomResourceDefintionType
                    // for the type requried, and use the type property from that result
                    // again, reusing the sdata model as the custom model, as above
                    if (innerResourceCsdlType == null)
                    {
                        // Same assembly check. The following resourceDefinitionClassReference should be resolvable in assemblies which are in use (object instance types in use ... lack of knowledge can lead to exceptions right now).
                        var dependendResourceClass =
                            types.FirstOrDefault(res => res.Name.Equals($"{kindName}Resource"));

                        if (dependendResourceClass != null)
                        {
                            var newresourceInstance = Activator.CreateInstance(dependendResourceClass);

                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: Dive deeper to build childresource '{newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance, null)}'.");

                            BuildSingleResources(
                                newresourceInstance,
                                schema,
                                mandant,
                                resourceInstance.GetPropValue<List<string>>("ParentToChildFields"),
                                types,
                                masterAssemblyName);

                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: building childresource '{newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance, null)}' finished. Now build master resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}' properties.");
                        }
                        else
                        {
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }

                    // for all cases, clone SchemaProperty from call to
                    // CreateSchemaPropertyDefinitionForCustomResourceDefintionType and
                    // add it to resourcedef.Properties collection.
                    // this is required because else the same object would be used in
                    // multiple places in the model
                    var innerResourcePropertyObject = (PropertyDefinition)property.GetValue(resourceInstance, null);
                    // The lookup runs again because the recursive build above may only now have
                    // registered the "--list" type.
                    innerResourceCsdlType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    
                    if (innerResourceCsdlType != null)
                    {
                        innerResourcePropertyObject.Type = innerResourceCsdlType;
                    }

                    if (innerResourcePropertyObject != null)
                    {
                        innerResourcePropertyObject.CanSort = false;
                        if (string.IsNullOrWhiteSpace(innerResourcePropertyObject.Label))
                        {
                            innerResourcePropertyObject.Label = innerResourcePropertyObject.Name;
                        }
                    }

                    // The same PropertyDefinition object from the resource instance is added. A
                    // new instance is created for each build, so separate builds do not share it.
                    resourcedef.Properties.Add(innerResourcePropertyObject);

                    // see if the PropertyInfo container we are reflecting on has certain speciality attributes.
                }
                else if (property.GetCustomAttributes(typeof(QueryComputedColumnAttribute), false).Any())
                {
                    var finalComputedQueriedResourceProperty = (PropertyDefinition)property.GetValue(resourceInstance, null);
                    if (finalComputedQueriedResourceProperty != null)
                    {
                        finalComputedQueriedResourceProperty.CanSort = false;
                    }

                    resourcedef.Properties.Add(finalComputedQueriedResourceProperty);
                }

                if (property.GetCustomAttributes(typeof(UserTableTanColumnAttribute), false).Any())
                {
                    // Only the first tan column of each resource is recorded. Any later ones are
                    // logged and ignored.
                    if (!_assembliesUserTableTanColumnCatalog[masterAssemblyName].ContainsKey(resourcedef.Name))
                    {
                        _assembliesUserTableTanColumnCatalog[masterAssemblyName].Add(resourcedef.Name, property.Name);
                    }
                    else
                    {
                        DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: The usertable resource '{resourcedef.Name}' is already registered and contains '{_assembliesUserTableTanColumnCatalog[masterAssemblyName][resourcedef.Name]}'. Adding new value '{property.Name}' was not possible.");
                    }
                }
            }

            var datasource = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            if (string.IsNullOrEmpty(datasource))
            {
                DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: The datasource configuration in {resourceInstance} is empty or undefined!");
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
            }

            GenericRowSet result = new GenericRowSet();
            // The mandant must not be null here, because its main device serves as the database
            // connection. The mandant is also needed for the check of short columns further below.
            GenericRowSetAdapter adapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            try
            {
                // Top(0) makes the query return column metadata and no rows, so only the schema of
                // the data source is read. The data source is used as a derived table, so it may
                // be either a table name or a full select statement. The derived table must be
                // aliased, which is why "as Datasource" is needed.
                var selectClause = $"Select Top(0) * from ({datasource}) as Datasource";
                adapter.Fill(result, selectClause);
                for (int i = 0; i < result.Columns.Count; i++)
                {
                    var column = result.Columns[i];
                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: Build up property '{column.Name}' .");
                    // Columns whose names are already taken by a relationship or computed property
                    // are skipped, so an explicit property definition always wins over the derived
                    // column.
                    if (!resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        // Override data comes from a PropertyDefinition property that carries the
                        // override attribute and has exactly the column's name. If there is none,
                        // every value falls back to the column metadata.
                        var propertyOverridenColumnProperties = resourceInstance.GetType().GetProperties().FirstOrDefault(pro => pro.PropertyType == typeof(PropertyDefinition) && pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() && pro.Name == column.Name);

                        var columnProperty = new PropertyDefinition
                        {
                            CanGet = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, true, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanGet)),
                            CanPut = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, !column.IsPrimaryKey && !column.IsReadOnly, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanPut)),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, column.IsReadOnly, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.IsReadOnly)),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, column.IsPrimaryKey, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.IsUniqueKey)),
                            Label = ResolvePropertyOverrideValue<string>(propertyOverridenColumnProperties, column.Name, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.Label)),
                            Name = ResolvePropertyOverrideValue<string>(propertyOverridenColumnProperties, column.Name, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.Name)),
                            IsNillable = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, column.AllowDBNull, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.IsNillable))
                        };

                        //try to set the correct data type for boolean {short}
                        if (column.DataType == typeof(short))
                        {
                            // Short columns may hold boolean values, so the helper decides from
                            // the base table and column whether the schema type becomes boolean or
                            // stays a short.
                            columnProperty.Type = Sagede.Shared.SData.Schema.BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                            columnProperty.TypeName = columnProperty.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            columnProperty.Type = Sagede.Shared.SData.Schema.BasicType.BasicStringType;
                            columnProperty.TypeName = columnProperty.Type.Name;
                        }
                        else if (column.DataType == typeof(byte))
                        {
                            columnProperty.Type = Sagede.Shared.SData.Schema.BasicType.BasicInt32Type;
                            columnProperty.TypeName = columnProperty.Type.Name;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            columnProperty.Type = Sagede.Shared.SData.Schema.BasicType.BasicBinaryType;
                            columnProperty.TypeName = columnProperty.Type.Name;
                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: property '{column.Name}' and its type '{column.DataType}'.");
                            columnProperty.Type = Sagede.Shared.SData.Schema.BasicType.FromType(column.DataType);
                            columnProperty.TypeName = Sagede.Shared.SData.Schema.BasicType.FromType(column.DataType).Name;
                        }

                        columnProperty.CanPost = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, true, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanPost));
                        columnProperty.CanFilter = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, true, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanFilter));
                        columnProperty.CanSort = ResolvePropertyOverrideValue<bool>(propertyOverridenColumnProperties, false, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.CanSort));

                        if (column.DataType == typeof(Guid))
                        {
                            // A Guid is exposed as a string, so its length is the length of its
                            // default text form, which is 36 characters (32 hex digits plus 4
                            // hyphens).
                            columnProperty.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else
                        {
                            columnProperty.MaxLength = column.MaxLength;
                        }

                        // Columns named in the parent's ParentToChildFields become a left
                        // relationship, so a child resource can be joined back to its parent.
                        if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
                        {
                            columnProperty.Relationship = Sagede.Shared.SData.Schema.Relationship.Left;
                        }

                        var currentOverridenColumnDefaultValue = ResolvePropertyOverrideValue<string>(propertyOverridenColumnProperties, null, nameof(PropertyDefinitionOverrideDataresourcePartsAttribute.DefaultValue));
                        if (currentOverridenColumnDefaultValue != null)
                        {
                            columnProperty.DefaultValue = currentOverridenColumnDefaultValue;
                        }

                        resourcedef.Properties.Add(columnProperty);
                        DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: property '{column.Name}' added successfully.");
                    }
                }
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", exception);
            }

            return true;
        }

        /// <summary>
        /// Gets a resource entity resource datasource.
        /// This method does not support mandant resource types right now.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="baseContractAssemblyName">Name of the assembly which containes the resource</param>
        /// <returns>The final <see cref="SimpleResourceDatasource"/> for the resource passed in.</returns>
        public SimpleResourceDatasource ResourceDataSource(string resourceName, string baseContractAssemblyName)
        {
            // This throws KeyNotFoundException if StartBuildAll has not yet run for this assembly
            // name.
            var types = _assembliesTypes[baseContractAssemblyName];
            return this.ResourceDataSource(resourceName, types);
        }

        private SimpleResourceDatasource ResourceDataSource(string resourceName, IEnumerable<Type> resourceUnderlyingTypes)
        {
            DevInternalLogger.LogVerbose(()=> $"{nameof(GenericCustomResourceFactory)}: Get ResourceDataSource '{resourceName}' .");

            // The class is resolved by naming convention, so resource "Foo" must be implemented by
            // a class named "FooResource".
            var dependendResourceClass =
                resourceUnderlyingTypes.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));

            if (dependendResourceClass == null)
            {
                throw new Exception($"Resolving of a class based on the resourcename: '{resourceName}' >> class: '{resourceName}{"Resource'"} as its name failed. Declared resourcename has to be included in the class name!");
            }

            var asInstance = Activator.CreateInstance(dependendResourceClass);

            var chResParentToChildFields = asInstance.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");

            var dataSource = asInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            // This reads the property named "IsMandantInDependentTan" and passes it on as
            // isMandantDependent.
            bool isMandantDependent = asInstance.GetPropValue<bool>("IsMandantInDependentTan");

            return new SimpleResourceDatasource(dataSource, chResParentToChildFields, isMandantDependent);
        }

        private static T ResolvePropertyOverrideValue<T>(
            PropertyInfo overrideFlaggedpropertyInfo,
            object originValue,
            string propertyName)
        {
            // Without an override property, the origin value is returned unchanged. For T = bool,
            // originValue must not be null, or the unboxing cast throws.
            if (overrideFlaggedpropertyInfo == null)
            {
                return (T)originValue;
            }

            var attribute =
                (PropertyDefinitionOverrideDataresourcePartsAttribute)
                overrideFlaggedpropertyInfo.GetCustomAttributes(
                    typeof(PropertyDefinitionOverrideDataresourcePartsAttribute),
                    false).FirstOrDefault();

            // An attribute value is used only when it was set explicitly, as recorded in
            // AttributePropertySet. This lets an explicit false or null override a derived value.
            // The indexer must contain propertyName.
            if (attribute != null && attribute.AttributePropertySet[propertyName])
            {
                return attribute.GetPropValue<T>(propertyName);
            }

            DevInternalLogger.LogVerbose(() => $"{nameof(GenericCustomResourceFactory)}: ResolvePropertyOverrideValue > Override attribute does not exist!");
            return (T)originValue;
        }

        public bool IsUserTableColumnTanDependent(string resourceName, string columnName, string baseContractAssemblyName)
        {
            return this.IsUserTableColumnTanDependentIntern(resourceName, columnName, baseContractAssemblyName);
        }

        /// <summary>
        /// Returns false when either the assembly or the resource has no entry.
        /// </summary>
        private bool IsUserTableColumnTanDependentIntern(string resourceName, string columnName, string assemblyName)
        {
            if (!_assembliesUserTableTanColumnCatalog.ContainsKey(assemblyName))
            {
                DevInternalLogger.LogError($"{nameof(GenericCustomResourceFactory)}: the {nameof(_assembliesUserTableTanColumnCatalog)} doesn't contain a key called '{assemblyName}' ");
                return false;
            }

            if (!_assembliesUserTableTanColumnCatalog[assemblyName].ContainsKey(resourceName))
            {
                return false;
            }

            // The stored value is a single column name, so the column name must equal it exactly.
            return _assembliesUserTableTanColumnCatalog[assemblyName][resourceName].Equals(columnName);
        }
        #endregion

    }
}
