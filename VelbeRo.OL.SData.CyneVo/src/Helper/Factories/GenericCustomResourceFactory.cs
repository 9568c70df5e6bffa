/*
 * Builds SData resource definitions into a schema from every concrete class that implements
 * IGenericCustomResourceMarker, found in the loaded assemblies and in plugin DLLs beside the
 * executing assembly. The private constructor collects these types once per instance into _types,
 * which StartBuildAll, BuildSingleResources and ResourceDataSource all read. For each resource,
 * reflection copies its simple properties onto a new resource definition and adds its relationship
 * and computed PropertyDefinitions, building missing child resources recursively first. It then
 * runs the resource's query with Top(0) to turn each result column into a PropertyDefinition.
 * ResourceDataSource later maps a resource name back to its class to get the query and the
 * parent-to-child field mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VelbeRo.OL.SData.CyneVo.Helper.Extensions;
using VelbeRo.OL.SData.CyneVo.Helper.Attributes;
using VelbeRo.OL.SData.CyneVo.Interface;
using VelbeRo.OL.SData.CyneVo.Interface.Attributes;
using Sagede.Shared.SData.Schema;
using Sagede.OfficeLine.Engine;

using System.Reflection;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using System.IO;
using Sagede.Shared.SData.Service;
using System.ComponentModel.Composition;


namespace VelbeRo.OL.SData.CyneVo.Helper.Factories
{
    /// <summary>
    /// Singleton resource factory
    ///     build up the resource definitions of the schema
    ///     - collect the classes implementing 'IGenericCustomResourceMarker' in the loaded assemblies and the plugin assemblies
    ///     - the class definition can contain a unlimited number of PropertyDefinitions ('Sagede.Shared.SData.Schema.PropertyDefinition')
    ///     - get the Datasource Sql Query definition
    ///     - get schema in a memory object and build the PropertyDefinitions        
    /// </summary>
    public class GenericCustomResourceFactory : SingletonBase<GenericCustomResourceFactory>
    {
        
        /// <summary>
        /// Struc custom-ResourceDefinition Attribute reflecting a types list
        /// </summary>
        List<Type> _types;

        /// <summary>
        /// The type catalog is filled here, so _types is already populated before any public method
        /// can run on the instance.
        /// </summary>
        private GenericCustomResourceFactory()
        {            
            BuildResourceCatalog();
        }



        private void BuildResourceCatalog()
        {
            
            Type type = typeof(IGenericCustomResourceMarker);
            // Plugin paths are resolved before the scan, but their assemblies are loaded only in
            // the loop below, after the AppDomain scan has been taken.
            var files = ResolveCustomResourcePlugins();
            _types = new List<Type>();

            // Every loaded assembly is scanned. Types of an assembly that cannot be loaded are
            // skipped, and the loadable types of that assembly are still used.
            _types.AddRange(AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => GetLoadableTypes(s))
                .Where(p => type.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract)
                );

            // Plugin assemblies use GetTypes directly rather than GetLoadableTypes, so a plugin
            // with an unloadable type raises ReflectionTypeLoadException out of the constructor.
            foreach (var file in files)
                _types.AddRange(Assembly.LoadFrom(file)
                    .GetTypes()
                    .Where(p => type.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract));            
        }



        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // On a partial load failure, ReflectionTypeLoadException.Types holds null entries
                // for the types that failed, so only the non-null entries are returned.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// resolve in current assembly.location the Custom resource plugins
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> ResolveCustomResourcePlugins()
        {
            var uri = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
            var path = Path.GetDirectoryName(uri.LocalPath);
            // For an executing assembly named Abc the pattern is "Abc.Plugin*", which matches
            // files such as Abc.Plugin.Orders.dll in the same folder.
            var pattern = Assembly.GetExecutingAssembly().GetName().Name + ".Plugin*";
            if (path != null)
            {
                // Only the top directory is searched, and the ".dll" suffix check is
                // case-sensitive, so a file ending in ".DLL" is not loaded.
                var retVal = Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly)
                                        .Where(filename => filename.EndsWith(".dll"))
                                        .ToList();
                return retVal;
            }
            else
            {
                // With no directory, an empty list is returned, and the catalog then holds only
                // types from assemblies already loaded.
                DevInternalLogger.LogWarning("GenericCustomResourceFactory.ResolveCustomResourcePlugins: Resolving current path failed.");
                return new List<string>();
            }
        }
        

        /// <param name="schema"></param>
        /// <param name="mandant"></param>
        public void StartBuildAll(Sagede.Shared.SData.Schema.SchemaDefinition schema, Mandant mandant)
        {
            foreach (var type in _types)
            {
                // Each catalog type needs a public parameterless constructor, because
                // Activator.CreateInstance is called without arguments.
                var resource = Activator.CreateInstance(type);
                
                // The resource's Name property is read by reflection, and the resource is skipped
                // when the schema already holds "<Name>--list". For example, Name "Order" is
                // checked as "Order--list", which may already exist if an earlier resource built
                // it as a child.
                if (schema.Types.FirstOrDefault(t => t.Name == (resource.GetType()
                                                             .GetProperty("Name")
                                                             .GetValue(resource, null) as String) + "--list") == null)
                {
                    // build up Resource-Defenition
                    BuildSingleResources(resource, schema, mandant, null);
                }
               
            }
        }
        
        /// <param name="resource"></param>
        /// <param name="schema"></param>
        /// <param name="mandant"></param>
        /// <returns></returns>
        public bool BuildSingleResources(object resource, Sagede.Shared.SData.Schema.SchemaDefinition schema, Mandant mandant,List<string> parentToChildFields)
        {

            // The resource must expose PluralName, Name and CreateList properties; each is read by
            // name, so a missing one causes a NullReferenceException.
            DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: build resource '{0}'.", resource.GetType()
                                                             .GetProperty("PluralName")
                                                             .GetValue(resource, null)
                                                             .ToString()));

            //// ------ build resource root ------

            // collect not inherited properties of the class
            IEnumerable<PropertyInfo> basicProperties = resource.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

            // create root-ressourcedefinition
            var resDef = schema.CreateResourceDefinition(resource.GetType().GetProperty("Name").GetValue(resource, null).ToString(),
                                                            resource.GetType().GetProperty("PluralName").GetValue(resource, null).ToString(),
                                                            Convert.ToBoolean(resource.GetType().GetProperty("CreateList").GetValue(resource, null)));
            
            // Every public property that is not a PropertyDefinition and not one of the excluded
            // names is copied by name onto the definition. For example, a resource property
            // "Description" is assigned to resDef.Description if that property exists and is
            // writable.
            foreach (PropertyInfo prop in basicProperties)
            {                
                if ((prop.Name != "Name") && (prop.Name != "PluralName") && (prop.Name != "CreateList") && (prop.Name != "ParentToChildFields") && (prop.Name != "ResourceDataSourceQueryOrTable"))
                {
                    PropertyInfo pi = resDef.GetType().GetProperty(prop.Name);
                    if (pi != null && pi.CanWrite)
                    {                        
                        pi.SetValue(resDef, resource.GetType().GetProperty(prop.Name).GetValue(resource, null), null);
                    }
                    else
                    {
                        // Properties the definition lacks or cannot write are only logged, so the
                        // build continues.
                        DevInternalLogger.LogInformation("Property '" + prop.Name + "' not supported by target object");
                    }
                }
            }




            //// ------ build results datasource ------


            // get propertes that are relationships or calculated fields
            var definitionProperties = resource.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));

            if (definitionProperties != null)
            {
                // Only PropertyDefinition properties with a kind relationship or a
                // QueryComputedColumnAttribute are added here. Others may still act as overrides
                // for same-named columns in the column loop further down.
                foreach (var definitionProperty in definitionProperties)
                {
                    // build up childresources if any
                    if (definitionProperty.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                    {
                        
                        //Get the type of kind based on the RelationshipAttribute
                        var kindName = ((PropertyDefinition)definitionProperty.GetValue(resource, null)).Name;
                    
                        //try to read the list resource (catalog data)
                        SchemaType schemaRes = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    
                        // A child is built only when its list type is missing, so a child already
                        // in the schema is reused. For kindName "Customer" the lookup is
                        // "Customer--list", then the class "CustomerResource", and only then the
                        // first catalog type whose name contains "Customer".
                        if (schemaRes == null)
                        {
                            // The child class is matched by its exact name "<kindName>Resource".
                            // Only when no such class exists, the first type in _types whose name
                            // contains kindName is used.
                            Type newResType = _types.FirstOrDefault(res => res.Name.Equals(kindName + "Resource"))
                                              ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));

                            if (newResType != null)
                            {                               
                                // call itselfe
                                var newresource = Activator.CreateInstance(newResType);
                                DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: Dive deeper to build childresource '{0}'.", newresource.GetType()
                                                                                             .GetProperty("PluralName")
                                                                                             .GetValue(newresource, null)
                                                                                             .ToString()));
                                // The recursive call passes the parent's ParentToChildFields, so
                                // the child marks those columns as ManyToOne. The child's
                                // definition is complete before the parent continues.
                                BuildSingleResources(newresource, schema,mandant, resource.GetPropValue<List<string>>("ParentToChildFields"));
                                DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: building childresource '{0}' finished. Now build master resource '{1}' properties.",
                                                                      newresource.GetType()
                                                                                             .GetProperty("PluralName")
                                                                                             .GetValue(newresource, null)
                                                                                             .ToString(),
                                                                                              resource.GetType()
                                                                                             .GetProperty("PluralName")
                                                                                             .GetValue(resource, null)
                                                                                             .ToString()));
                            }
                            else
                            {
                                // A relationship whose child class cannot be matched aborts the
                                // whole build with this exception.
                                throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                            }
                        }

                        // build up properties for 1:n relation
                        var resPr = (PropertyDefinition)definitionProperty.GetValue(resource, null);
                        // The lookup is repeated because the recursive build may have just created
                        // the list type. If it still does not exist, the property keeps the Type
                        // it was declared with.
                        schemaRes = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                        if (schemaRes != null)
                        {
                            //Recursive
                            resPr.Type = schemaRes;
                        }
                        if (resPr != null)
                        {
                            // Relationship properties cannot be sorted. OneToMany is set only when
                            // the declared definition has no relationship of its own.
                            resPr.CanSort = false;
                            if (!resPr.Relationship.HasValue) resPr.Relationship = Relationship.OneToMany;
                        }
                        resDef.Properties.Add(resPr);
                    }
                    else if (definitionProperty.GetCustomAttributes(typeof(QueryComputedColumnAttribute), false).Any())
                    {
                       // build up properties for calculated fields
                       var resPr = (PropertyDefinition)definitionProperty.GetValue(resource, null);
                        // Computed-column definitions are added unsorted, with all other declared
                        // settings left as they are.
                        if (resPr != null)
                        {
                           resPr.CanSort = false;
                        }
                        resDef.Properties.Add(resPr);
                    }
                }
            }
            var ressourceDs = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            // Every resource, including any child reached by recursion, must provide a query or
            // table. Otherwise the build stops with an exception after logging.
            if (string.IsNullOrEmpty(ressourceDs))
            {
                DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: The datasource configuration in {0} is empty or undefined!", resource.ToString()));
                throw new InvalidOperationException("The datasource configuration in " + resource.ToString() + " is empty or undefined!");
            }

            GenericRowSet rowSet = new GenericRowSet();
            // The adapter works against the mandant's main device, so the column metadata comes
            // from that database.
            GenericRowSetAdapter adaptor = new GenericRowSetAdapter(mandant.MainDevice);
            
            try
            {
                // The source is wrapped as a derived table with Top(0), so only column metadata is
                // fetched and no rows come back. For example, "SELECT Id, Name FROM X" becomes
                // "Select Top(0) * from (SELECT Id, Name FROM X) as Datasource".
                var dataSourceQuery = String.Format("Select Top(0) * from ({0}) as Datasource", ressourceDs);
                adaptor.Fill(rowSet, dataSourceQuery);
                // Columns whose name already matches a definition added above, such as a
                // relationship or computed property, are skipped, so each name is added once.
                for (var i = 0; i < rowSet.Columns.Count; i++)
                {
                    var column = rowSet.Columns[i];
                    DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: Build up property '{0}' .", column.Name));

                    //build up PropertyDefinition based on the rowset
                    if (!resDef.Properties.Any(prop => prop.Name.Equals(rowSet.Columns[i].Name)))
                    {                        
                        // try to get propertydescription
                        var foundProperty = resource.GetType().GetProperties()
                            .FirstOrDefault(pro => pro.PropertyType == typeof (PropertyDefinition) && pro.GetCustomAttributes(typeof (PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() && pro.Name == rowSet.Columns[i].Name);


                        // Defaults come from the column metadata unless a same-named
                        // PropertyDefinition property with the override attribute flags that
                        // setting. For example, an unoverridden primary key column gets CanPut
                        // false and IsUniqueKey true, and a read-only column gets CanPut false and
                        // IsReadOnly true.
                        var prop = new PropertyDefinition()
                        {
                            CanGet = ResolvePropertyOverrideValue<bool>(foundProperty, true, "CanGet"),
                            CanPut = ResolvePropertyOverrideValue<bool>(foundProperty, !rowSet.Columns[i].IsPrimaryKey && !rowSet.Columns[i].IsReadOnly, "CanPut"),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(foundProperty, rowSet.Columns[i].IsReadOnly, "IsReadOnly"),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(foundProperty, rowSet.Columns[i].IsPrimaryKey, "IsUniqueKey"),
                            Label = ResolvePropertyOverrideValue<string>(foundProperty, rowSet.Columns[i].Name, "Label"),
                            Name = ResolvePropertyOverrideValue<string>(foundProperty, rowSet.Columns[i].Name, "Name"),
                            IsNillable  = ResolvePropertyOverrideValue<bool>(foundProperty, rowSet.Columns[i].AllowDBNull, "IsNillable")
                        };

                        if (rowSet.Columns[i].DataType == typeof(Int16))
                        {
                            // For Int16 columns, the schema type is whatever
                            // OLDataTableHelper.CheckColumnForKHKBooleanType returns for the
                            // column's base table and name, so the same column width can map to
                            // different schema types.
                            prop.Type = BasicType.FromType(OLDataTableHelper.CheckColumnForKHKBooleanType(mandant, rowSet.Columns[i].BaseTableName, rowSet.Columns[i].Name, rowSet.Columns[i].DataType));
                            prop.TypeName = prop.Type.Name;
                        }
                        else if (rowSet.Columns[i].DataType == typeof(Guid))
                        {
                            // Guid columns are exposed as strings. Their MaxLength is set further
                            // down to the length of a formatted Guid.
                            prop.Type = BasicType.BasicStringType;
                            prop.TypeName = prop.Type.Name;
                        }
                        else if (rowSet.Columns[i].DataType == typeof(Byte))
                        {
                            // Byte columns are widened to the Int32 schema type.
                            prop.Type = BasicType.BasicInt32Type;
                            prop.TypeName = prop.Type.Name;
                        }
                        else if (rowSet.Columns[i].DataType == typeof(Byte[]))
                        {
                            // Byte arrays map to the binary schema type.
                            prop.Type = BasicType.BasicBinaryType;
                            prop.TypeName = prop.Type.Name;
                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: property '{0}' and its type '{1}'.", 
                                                                        column.Name, column.DataType));


                            // All remaining CLR types go through BasicType.FromType, and TypeName
                            // is taken from the resulting SchemaType.
                            prop.Type = BasicType.FromType(rowSet.Columns[i].DataType);
                            prop.TypeName = (BasicType.FromType(rowSet.Columns[i].DataType) as SchemaType).Name;
                            
                        }

                        
                        // These three flags are set for every column and are not subject to the
                        // override attribute.
                        prop.CanPost    = true;
                        prop.CanFilter  = true;
                        prop.CanSort    = false;

                        // Guid.NewGuid().ToString() uses the default hyphenated format, which is
                        // 36 characters long, so every Guid column gets MaxLength 36. Other
                        // columns keep the length the rowset reports.
                        prop.MaxLength = rowSet.Columns[i].DataType == typeof(Guid) ? Guid.NewGuid().ToString().Length : rowSet.Columns[i].MaxLength;

                        // The list is non-null only when this resource is being built as a child.
                        // For example, if the parent lists "OrderId", the child's OrderId column
                        // becomes ManyToOne.
                        if (parentToChildFields != null)
                        {
                            if(parentToChildFields.Contains(rowSet.Columns[i].Name))
                                prop.Relationship = Relationship.ManyToOne;
                        }

                        // The origin value is null, so DefaultValue is set only when the override
                        // attribute supplies one.
                        var defaultValue = ResolvePropertyOverrideValue<string>(foundProperty, null, "DefaultValue");

                        if (defaultValue != null)
                            prop.DefaultValue = defaultValue;

                        resDef.Properties.Add(prop);

                        DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: property '{0}' added successfully.", column.Name));

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in this block, whether from SQL, type mapping or overrides, is
                // rethrown with the original exception as the inner exception.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", e);
            }

            // The result is always true; every failure leaves this method as an exception instead.
            return true;
        }

        /// <param name="resourceName"></param>
        /// <returns></returns>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            // Unlike the child lookup during schema building, the class is found only by the exact
            // name "<resourceName>Resource", with no fallback to a partial name match.
            DevInternalLogger.LogVerbose(() => String.Format("GenericCustomResourceFactory: Get ResourceDataSource '{0}' .", resourceName));
            var type = _types.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));
            if (type == null)
                throw new Exception("Resolving of a class based on the resourcename: '" + resourceName + "' >> class: '" + resourceName + "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            var resource = Activator.CreateInstance(type);

            // The resource must expose ChildResourcesParentToChildFields as a dictionary and
            // ResourceDataSourceQueryOrTable as a string. Both are read by name and passed on
            // unchanged.
            var ParentToChildFields = resource.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");

            string ds = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            SimpleResourceDatasource simpleResourceDatasource = new SimpleResourceDatasource(ds, ParentToChildFields);  // resolve in resource

            return simpleResourceDatasource;
            
        }



        /// <summary>
        /// Helper for PropertyDefinitionOverrideDataresourcePartsAttribute based solution for overriding default property values
        /// </summary>
        /// <typeparam name="T">value type return</typeparam>
        /// <param name="overrideFlaggedpropertyInfo">property flagged with the override attribute providing the new value (can be null)</param>
        /// <param name="originValue">origin value if the override attribute does not set the property</param>
        /// <param name="propertyName">new value property</param>
        /// <returns>new value</returns>
        T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            // With no override property, the origin value is returned unchanged. For bool it is
            // the boxed column flag, and for DefaultValue it is null, which casts to a null
            // string.
            if (overrideFlaggedpropertyInfo == null)
                return (T)originValue;


            // In the column loop, foundProperty is chosen only if it carries this attribute, so
            // the attribute is present whenever this line runs.
            PropertyDefinitionOverrideDataresourcePartsAttribute overrideAttribute = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();
                
            // AttributePropertySet is keyed by setting name. When it is true for that key, the
            // attribute's own property of the same name supplies the value; for example, a set
            // "Label" replaces the column name as the label.
            if (overrideAttribute.AttributePropertySet[propertyName])
                return overrideAttribute.GetPropValue<T>(propertyName);

            return (T)originValue;
        }

    }
}
