/*
 * Finds concrete classes that implement IGenericCustomResourceTrackingMarker, both in the
 * assemblies already loaded and in plugin DLLs placed next to this assembly, and keeps them in
 * _types, which the constructor fills once. StartBuildAll turns each class into a resource
 * definition inside a SchemaDefinition. It copies the class's plain property values onto the
 * definition and adds its PropertyDefinition properties, building any child resources they point
 * to first by recursion. It then adds one property for each column of the class's data-source
 * query, read from the query's result metadata. ResourceDataSource later finds a class by name and
 * returns its query and its parent-to-child field map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelbeRo.OL.SData.CyneVo.Interface;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;
using Sagede.OfficeLine.Data;
using VelbeRo.OL.SData.CyneVo.Helper.Extensions;
using Sagede.Core.Tools;
using System.IO;


namespace VelbeRo.OL.SData.CyneVo.Helper.Factories
{
    public class GenericCustomResourceTrackingFactory : SingletonBase<GenericCustomResourceTrackingFactory>
    {
        /// <summary>
        /// Catalog of resource classes that StartBuildAll, the child lookup in BuildSingleResources
        /// and ResourceDataSource all search; it is filled only in BuildResourceCatalog.
        /// </summary>
        private List<Type> _types;
        private GenericCustomResourceTrackingFactory()
        {
            // Building the catalog here means _types is filled before any public method reads it.
            BuildResourceCatalog();
        }
        private void BuildResourceCatalog()
        {
            Type type = typeof(IGenericCustomResourceTrackingMarker);
            var assemblyNames = ResolveCustomResourcePlugins();
            _types = new List<Type>();

            // Scans every assembly already loaded in the domain; types that cannot be resolved
            // in a loaded assembly are skipped.
            _types.AddRange(AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => GetLoadableTypes(s)).Where(p => type.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract));

            // Plugin assemblies are read with GetTypes directly rather than through
            // GetLoadableTypes, so a type-load failure in a plugin leaves the constructor as an
            // exception.
            foreach (var assemblyName in assemblyNames)
            {
                _types.AddRange(Assembly.LoadFrom(assemblyName).GetTypes().Where(p => type.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract));
            }
        }
        /// <summary>
        /// When some types cannot be loaded, ReflectionTypeLoadException.Types holds null in their
        /// slots; filtering out the nulls keeps the types that did load, so one broken dependency
        /// does not hide a whole assembly.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
        private static IEnumerable<string> ResolveCustomResourcePlugins()
        {
            // CodeBase is a file URI, and LocalPath turns it into a file-system path so the
            // directory can be taken from it.
            var uri = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
            var path = Path.GetDirectoryName(uri.LocalPath);
            // For an assembly named "X" the pattern is "X.Plugin*", so "X.Plugin.Extra.dll"
            // matches; the EndsWith check is case-sensitive and drops names such as
            // "X.Plugin.Extra.DLL" or "X.Plugin.Extra.pdb".
            var filenamepattern = Assembly.GetExecutingAssembly().GetName().Name + ".Plugin*";
            if (path != null)
            {
                return
                    Directory.GetFiles(path, filenamepattern, SearchOption.TopDirectoryOnly)
                        .Where(filename => filename.EndsWith(".dll"))
                        .ToList();
            }
            DevInternalLogger.LogWarning(
                "GenericCustomResourceTrackingFactory.ResolveCustomResourcePlugins: Resolving current path failed.");
            return new List<string>();
        }

        /// <summary>
        /// Builds a resource only when the schema has no type named Name + "--list". For Name
        /// "Order", the resource is skipped if "Order--list" already exists, for example because it
        /// was built earlier as a child of another resource in this loop; every other catalog class
        /// is built at top level with no parent-to-child fields.
        /// </summary>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
        {
            foreach (var type in _types)
            {
                var resource = Activator.CreateInstance(type);

                if (schema.Types.FirstOrDefault(t => t.Name == (resource.GetType().GetProperty("Name").GetValue(resource, null) as string) + "--list") == null)
                {
                    //ein ChildSchema kann auch zum gesamten ParentSchema gehören -- d.h. im Profil eines ParentSchemas
                    BuildSingleResources(resource, schema, mandant, null);
                }
            }
        }

        /// <summary>
        /// Works in three steps: plain property values are copied onto the new resource definition,
        /// PropertyDefinition-typed properties are added (child resources first), and one property
        /// per data-source column is added. It returns true whenever it finishes; failures leave as
        /// InvalidOperationException. parentToChildFields lists the column names to mark as
        /// references, or null at top level.
        /// </summary>
        public bool BuildSingleResources(object resource, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields)
        {
            DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: build resource '{0}'.", resource.GetType().GetProperty("PluralName").GetValue(resource, null).ToString()));

            //Alle Properties zusammenstellen
            var properties =
                resource.GetType()
                    .GetProperties()
                    .Where(p => p.PropertyType != typeof(PropertyDefinition));

            //Versuchen die vordefinerten Properties zu befüllen
            var resourceDefinition = schema.CreateResourceDefinition(resource.GetType().GetProperty("Name").GetValue(resource, null).ToString(),
                resource.GetType().GetProperty("PluralName").GetValue(resource, null).ToString(),
                Convert.ToBoolean(resource.GetType().GetProperty("CreateList").GetValue(resource, null))
                );
            foreach (var prop in properties)
            {
                // These names are handled elsewhere: Name, PluralName and CreateList go to
                // CreateResourceDefinition, ParentToChildFields is handed to child builds, and
                // ResourceDataSourceQueryOrTable supplies the column query; all of them stay off
                // the definition object.
                if (prop.Name != "Name" && prop.Name != "PluralName" && prop.Name != "CreateList" && prop.Name != "ParentToChildFields" && prop.Name != "ResourceDataSourceQueryOrTable")
                {
                    PropertyInfo pd = resourceDefinition.GetType().GetProperty(prop.Name);

                    // Values are matched to the definition purely by property name; a name the
                    // definition lacks, or a read-only one, is only logged and skipped.
                    if (pd != null && pd.CanWrite)
                        pd.SetValue(resourceDefinition, resource.GetType().GetProperty(prop.Name).GetValue(resource, null), null);
                    else
                    {
                        DevInternalLogger.LogInformation("Property '" + prop.Name + "' not supported by target object");
                    }
                }
            }

            var definitionProperties =
                resource.GetType()
                    .GetProperties()
                    .Where(pro => pro.PropertyType == typeof(PropertyDefinition));

            //Jetzt auf Kind-Ressource prüfen
            if(definitionProperties != null)
            foreach (var prop in definitionProperties)
            {
                // Only properties marked with a RelationshipAttribute whose HasKindRelationship is
                // true count as links to a child resource; all other PropertyDefinition properties
                // are added as they stand.
                if (prop.GetCustomAttributes(typeof(Interface.Attributes.RelationshipAttribute), false)
                                .Any(a => ((Interface.Attributes.RelationshipAttribute)a).HasKindRelationship))
                {
                    var kindName = ((PropertyDefinition)prop.GetValue(resource, null)).Name;
                    // A child whose list type already exists is not built again; only its property
                    // is linked below.
                    var childResourceInCaseOfMissing = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    if (childResourceInCaseOfMissing == null)
                    {
                        // Prefers the class named exactly kindName + "Resource"; otherwise the
                        // first catalog type whose name contains kindName is taken.
                        var childClassType = _types.FirstOrDefault(res => res.Name == kindName + "Resource") ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));
                        if (childClassType != null)
                        {
                            var newresource = Activator.CreateInstance(childClassType);
                            DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: Dive deeper to build childresource '{0}'.", newresource.GetType().GetProperty("PluralName").GetValue(newresource, null).ToString()));
                            // The child receives this resource's ParentToChildFields list, so
                            // columns of the child with those names get a Reference relationship
                            // when the child's columns are built.
                            BuildSingleResources(newresource, schema, mandant, resource.GetPropValue<List<string>>("ParentToChildFields"));
                            DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: building childresource '{0}' finished. Now build master resource '{1}' properties.", newresource.GetType().GetProperty("PluralName").GetValue(newresource, null).ToString(), resource.GetType().GetProperty("PluralName").GetValue(resource, null).ToString()));
                        }
                        else
                        {
                            // A child link that no catalog class can satisfy stops the whole build
                            // of this resource.
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }

                    var propertyDefinition = (PropertyDefinition)prop.GetValue(resource, null);

                    // The lookup is repeated after the child build, so the property's type becomes
                    // the child's list type when one now exists; otherwise the type set by the
                    // resource class is kept.
                    var listType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    if (listType != null)
                    {
                        propertyDefinition.Type = listType;
                    }
                    if(propertyDefinition!= null)
                    propertyDefinition.CanSort = false;

                    resourceDefinition.Properties.Add(propertyDefinition);

                }
                else
                {
                    // Plain PropertyDefinition properties are added with sorting switched off,
                    // matching the columns added below.
                    var propertyDefinition = (PropertyDefinition)prop.GetValue(resource, null);
                    if (propertyDefinition != null)
                        propertyDefinition.CanSort = false;
                    resourceDefinition.Properties.Add((PropertyDefinition)prop.GetValue(resource, null));
                }
            }

            var propertyValue = resource.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            // The query is checked before any database access, so a resource without a data source
            // fails at once.
            if (string.IsNullOrEmpty(propertyValue))
            {
                DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: The datasource configuration in {0} is empty or undefined!",resource.ToString()));
                throw new InvalidOperationException("The datasource configuration in " + resource.ToString() + " is empty or undefined!");
            }

            var genericRowSet = new GenericRowSet();
            var rowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // Top(0) over the query as a derived table returns columns but no rows, which is
                // enough for the metadata used below; the $[LAST_SYNCHRONIZATION_VERSION] token is
                // replaced by 0 so the text can run on its own.
                var sqlString = string.Format(@"Select Top(0) * from ({0}) as Datasource", propertyValue.Replace("$[LAST_SYNCHRONIZATION_VERSION]","0") );

                rowSetAdapter.Fill(genericRowSet, sqlString);
                for (var index = 0; index < genericRowSet.Columns.Count; index++)
                {
                    var column = genericRowSet.Columns[index];

                    DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: Build up property '{0}' .", column.Name));

                    // Primary-key and read-only columns cannot be written by PUT; a primary key
                    // becomes the unique key, and nullability follows AllowDBNull.
                    var propDef = new PropertyDefinition
                    {
                        CanGet = true,
                        CanPut =  !column.IsPrimaryKey && !column.IsReadOnly,
                        IsReadOnly = column.IsReadOnly,
                        IsUniqueKey = column.IsPrimaryKey,
                        Label = column.Name,
                        Name = column.Name,
                        IsNillable = column.AllowDBNull
                    };
                    // Short columns are checked against their base table: a column that
                    // CheckColumnForKHKBooleanType maps to Boolean is exposed as Boolean, and any
                    // other stays a short.
                    if (column.DataType == typeof(short))
                    {
                        propDef.Type = BasicType.FromType(
                            OLDataTableHelper.CheckColumnForKHKBooleanType(mandant
                                , column.BaseTableName
                                , column.Name
                                , column.DataType));
                        propDef.TypeName = propDef.Type.Name;
                    }
                    else if (column.DataType == typeof(Guid))
                    {
                        // Guid columns are exposed as strings and byte columns widened to Int32;
                        // byte arrays become binary, and every other type is mapped directly by
                        // BasicType.FromType.
                        propDef.Type = BasicType.BasicStringType;
                        propDef.TypeName = propDef.Type.Name;
                    }
                    else if (column.DataType == typeof(byte))
                    {
                        propDef.Type = BasicType.BasicInt32Type;
                        propDef.TypeName = propDef.Type.Name;
                    }
                    else if (column.DataType == typeof(byte[]))
                    {
                        propDef.Type = BasicType.BasicBinaryType;
                        propDef.TypeName = propDef.Type.Name;
                    }
                    else
                    {

                        DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: property '{0}' and its type '{1}'.", column.Name, column.DataType));


                        propDef.Type = BasicType.FromType(
                            column.DataType);
                        propDef.TypeName = BasicType.FromType(column.DataType).Name;
                    }

                    // Every column can be posted and filtered but not sorted, and it takes its
                    // maximum length from the column metadata.
                    propDef.CanPost = true;
                    propDef.CanFilter = true;
                    propDef.CanSort = false;
                    propDef.MaxLength = column.MaxLength;

                    //Wenn aus einem Hierarchie, den Primärschlüssel

                    if (parentToChildFields != null && parentToChildFields.Contains(column.Name)) {
                        propDef.Relationship = Relationship.Reference;
                    }

                    resourceDefinition.Properties.Add(propDef);

                    DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: property '{0}' added successfully.", column.Name));
                }

            }
            catch (Exception ex)
            {
                // Any failure while querying or mapping columns, including one from
                // CheckColumnForKHKBooleanType, is wrapped here, and the original exception is
                // kept as the inner one.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", ex);
            }

            return true;
        }



        /// <summary>
        /// Unlike the child lookup in BuildSingleResources, this accepts only the exact class name:
        /// resourceName "Order" needs a class "OrderResource". A new instance is created on each
        /// call, and its child field map and query string are packed into a
        /// SimpleResourceDatasource.
        /// </summary>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            DevInternalLogger.LogVerbose(() => string.Format("GenericCustomResourceTrackingFactory: Get ResourceDataSource '{0}' .", resourceName));


            var type = _types.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));
            if (type == null) throw new Exception("Resolving of a class based on the resourcename: '" + resourceName + "' >> class: '" + resourceName + "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            var concreteClassValue = Activator.CreateInstance(type);
            var propertyValueChildResourcesParentToChildFields = concreteClassValue.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
            var propertyValueResourceDataSourceQueryOrTable = concreteClassValue.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            var dataSource = new SimpleResourceDatasource(propertyValueResourceDataSourceQueryOrTable,
                propertyValueChildResourcesParentToChildFields);
            return dataSource;
        }
    }
}
