/*
 * Builds SData resource definitions in a schema from template classes found by reflection, and
 * resolves the data source settings for a named resource. The singleton holds a lazy query over
 * the marker-implementing template classes. StartBuildAll creates an instance of each template,
 * skips any whose list type already exists in the schema, and hands the rest to
 * BuildSingleResources. That method copies template settings onto a new resource definition and
 * attaches the template's PropertyDefinition properties, first recursing into child templates for
 * relationship kinds the schema lacks. It then probes the data source with a zero-row query and
 * adds one property per column. ResourceDataSource separately maps a resource name to a template
 * class and reads its data source settings.
 */
using VelbeRo.OL.SData.SolriNix.Helper.Extensions;

using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data;
using Sagede.Shared.Reflection;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VelbeRo.OL.SData.SolriNix.Helper.Factories
{
    /// <summary>
    /// The constructor is private, so instances are obtained through the SingletonBase base type,
    /// and the catalog query is set up once per instance.
    /// </summary>
    public class GenericResourceTrackingFactory : SingletonBase<GenericResourceTrackingFactory>
    {
        #region private fields
        /// <summary>
        /// Enumerated by StartBuildAll, by the child-template lookup and by ResourceDataSource, so
        /// each of those runs repeats the assembly scan.
        /// </summary>
        private IEnumerable<Type> _types;
        #endregion private fields

        #region ctor and class preparation
        private GenericResourceTrackingFactory()
        {
            BuildResourceCatalog();
        }

        private void BuildResourceCatalog()
        {
            var type = typeof(IGenericResourceTrackingMarker);

            // The catalog is every concrete class implementing the marker in any loaded assembly.
            // The query is lazy, so assemblies are scanned again on each enumeration, and
            // assemblies loaded after this point are still picked up. Types that cannot be loaded
            // are skipped.
            _types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => GetLoadableTypes(s)).Where(p => type.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        /// <summary>
        /// When some types of an assembly fail to load, GetTypes throws
        /// ReflectionTypeLoadException, whose Types array holds null for the failed entries.
        /// Keeping the non-null ones means one partly broken assembly does not abort the whole
        /// catalog.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
        #endregion ctor

        #region public methods

        /// <summary>
        /// start a resource finding and resource building process (bottom to top based on it schema type definitions!)
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="mandant"></param>
        public void StartBuildAll (SchemaDefinition schema, Mandant mandant)
        {
            foreach(Type t in _types)
            {
                // The false argument allows only a public parameterless constructor, so a template
                // class without one throws MissingMethodException here.
                var resourceTemplateObject = Activator.CreateInstance(t, false);

                // A schema type named after the template's Name plus "--list" counts as proof that
                // the resource is already built, e.g. Name "CLIENT" looks for "CLIENT--list".
                // Templates already built as children by an earlier recursion are skipped this
                // way. A template without a Name property fails here with a
                // NullReferenceException.
                var existing = schema.Types.FirstOrDefault(_ => _.Name == (resourceTemplateObject.GetType().GetProperty("Name").GetValue(resourceTemplateObject, null) as string) + "--list");
                if (existing == null)
                {
                    // Top-level builds pass no parent-to-child field list, so none of their
                    // columns is marked as a child relationship.
                    BuildSingleResources(resourceTemplateObject, schema, mandant, null);
                }
            }
        }

        /// <summary>
        /// start the execution process to cascade down building of resources and its relationchips (based on childresources)
        /// </summary>
        /// <param name="resourceTemplate"></param>
        /// <param name="schema"></param>
        /// <param name="mandant"></param>
        /// <param name="parentToChildFields"></param>
        /// <returns></returns>
        public bool BuildSingleResources(object resourceTemplate, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields)
        {
            DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: build resource '{resourceTemplate.GetType().GetProperty("PluralName").GetValue(resourceTemplate, null)}'.");

            // PropertyDefinition-typed properties are left out of this copy pass because the
            // second pass below attaches them as schema properties.
            var properties = resourceTemplate.GetType().GetProperties().Where(_ => _.PropertyType != typeof(PropertyDefinition));
            // Name, PluralName and CreateList are read by reflection, and a missing property
            // throws. CreateList goes through Convert.ToBoolean, so a null value yields false.
            var res = schema.CreateResourceDefinition(resourceTemplate.GetType().GetProperty("Name").GetValue(resourceTemplate, null).ToString(),
                                                      resourceTemplate.GetType().GetProperty("PluralName").GetValue(resourceTemplate, null).ToString(), 
                                                       Convert.ToBoolean(resourceTemplate.GetType().GetProperty("CreateList").GetValue(resourceTemplate, null)));
            foreach (var prop in properties)
            {
                // These five names are consumed elsewhere or only configure the template. Every
                // other property is copied by name when the resource definition has a writable
                // property of the same name. The value is assigned unchanged, so the two property
                // types must be compatible or SetValue throws.
                if (prop.Name != "Name" && prop.Name != "PluralName" && prop.Name != "CreateList" && prop.Name != "ChildResourcesParentToChildFields" && prop.Name != "ResourceDataSourceQueryOrTable")
                {
                    var resProp = res.GetType().GetProperty(prop.Name); //check target (SirCont object)
                    if (resProp != null
                        && resProp.CanWrite)
                    {
                        resProp.SetValue(res, resourceTemplate.GetType().GetProperty(prop.Name).GetValue(resourceTemplate, null), null); //resource property gefunden, kann gesetzt werden
                    }
                    else
                    {
                        DevInternalLogger.LogInformation($"Property '{prop.Name}' not supported by target object");
                    }
                }
            }
            #region attach all found propertyDefinitions from the resource template (resourceproperties exclusive column based in a datasource table or view)
            var schemaPropertiesToThisResource = resourceTemplate.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(PropertyDefinition));

            if (schemaPropertiesToThisResource != null)
            {
                foreach (var resprop in schemaPropertiesToThisResource)
                {
                    // A property is a relationship when it carries a RelationshipAttribute whose
                    // HasKindRelationship is true. The Name of its PropertyDefinition value is
                    // then the child resource's kind.
                    if (resprop.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                    {
                        string kindName = ((PropertyDefinition)resprop.GetValue(resourceTemplate, null)).Name;
                                        
                        //find zero-TR type
                        var propertyType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                        // The child template is found by instantiating catalog types until one's
                        // Name equals the kind name. Failing that, the first class whose type name
                        // contains the kind name is used, e.g. kind "CLIENT" matches a class
                        // "CLIENTResource".
                        if (propertyType == null) //need to create them at time
                        {
                            //find a childresource-class object based on the current "kindName" ot its declared relationship attribute (e.g. '...XXX[KindName="CLIENT"...]').
                            //-> dive deeper
                            var childTemplateType = _types.FirstOrDefault(candidate => kindName.Equals(Activator.CreateInstance(candidate, false).GetPropValue<string>("Name")))
                                                                  ?? _types.FirstOrDefault(candidate => candidate.Name.Contains(kindName));
                            if (childTemplateType != null)
                            {
                                var childTemplate = Activator.CreateInstance(childTemplateType, false);
                                DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: Dive deeper to build childresource '{childTemplate.GetType().GetProperty("PluralName").GetValue(childTemplate, null)}'.");
                                // The recursion builds the child completely before this resource
                                // continues, so resources are added bottom-up. The child receives
                                // this template's "ParentToChildFields" list, and matching child
                                // columns become zero-or-one child relationships.
                                this.BuildSingleResources(childTemplate, schema, mandant, resourceTemplate.GetPropValue<List<string>>("ParentToChildFields"));
                                DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: building childresource '{childTemplate.GetType().GetProperty("PluralName").GetValue(childTemplate, null)}' finished. Now build master resource '{ resourceTemplate.GetType().GetProperty("PluralName").GetValue(resourceTemplate, null)}' properties.");
                            }
                            else
                            {
                                // A missing child template aborts the build of this resource and
                                // of every resource that recursed into it.
                                throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                            }
                        }

                        var property = (PropertyDefinition)resprop.GetValue(resourceTemplate, null);
                        ////Eine gebildete Resource hinzufügen nach rekursioner Abarbeitung in e.g. >> 'source.Types.Add(res * TECH-ACCOUNT--list *);'
                        propertyType = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        if (propertyType != null) property.Type = propertyType;
                        // Sorting is switched off for template properties, matching the
                        // column-based properties built below.
                        if (property != null) property.CanSort = false;

                        //connect the recursive found zero-TR object to a a property relation property, in this way connecting bottom-up lerned elements
                        res.Properties.Add(property);
                    }
                    else
                    {
                        var property = (PropertyDefinition)resprop.GetValue(resourceTemplate, null);

                        if (property != null) property.CanSort = false;
                        res.Properties.Add(property);
                    }
                }
            }
            #endregion attach all found propertyDefinitions from the resource template

            // Holds either a table reference or a query; it is embedded as a derived table below.
            var datasource = resourceTemplate.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            //defensive 
            if (String.IsNullOrEmpty(datasource))
            {
                DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: The datasource configuration in {resourceTemplate} is empty or undefined!");
                throw new InvalidOperationException("The datasource configuration in " + resourceTemplate + " is empty or undefined!");
            }

            var testResult = new GenericRowSet();

            // fill the properties based on the datasource in the next steps
            var adapter = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                //query adatper looking for db table or view columns
                var query = String.Format("Select Top(0) * from ({0}) as Datasource", datasource.Replace("$[LAST_SYNCHRONIZATION_VERSION]", "0"));
                adapter.Fill(testResult, query);

                for (int i = 0; i < testResult.Columns.Count; i++)
                {
                    var column = testResult.Columns[i];

                    DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: Build up property '{column.Name}' .");
                    var prop = new PropertyDefinition();

                    #region build up property value based on the db(table/view) general schema informations 
                    prop.CanGet = true;
                    // Primary-key and read-only columns cannot be updated. A primary key is also
                    // flagged as the unique key.
                    prop.CanPut = !column.IsPrimaryKey && !column.IsReadOnly;
                    prop.IsReadOnly = column.IsReadOnly;
                    prop.IsUniqueKey = column.IsPrimaryKey;
                    prop.Label = column.Name;
                    prop.Name = column.Name;
                    prop.IsNillable = column.AllowDBNull;

                    if (column.DataType == typeof(short))
                    {
                        //Ok. booleaner datentypen
                        prop.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKHKBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                        prop.TypeName = prop.Type.Name;
                    }
                    else if (column.DataType == typeof(Guid))
                    {
                        // Guid columns are exposed as strings. Their maximum length is set further
                        // down.
                        prop.Type = BasicType.BasicStringType;
                        prop.TypeName = prop.Type.Name;
                    }
                    else if (column.DataType == typeof(byte))
                    {
                        ////Ok. Zu int32 deklarieren,  geht VELTEVIK ansonsten nicht liefern!
                        prop.Type = BasicType.BasicInt32Type;
                        prop.TypeName = prop.Type.Name;
                    }
                    else if (column.DataType == typeof(byte[]))
                    {
                        prop.Type = BasicType.BasicBinaryType;
                        prop.TypeName = prop.Type.Name;
                    }
                    else
                    {
                        DevInternalLogger.LogVerbose(() => $"SolriNix.GenericResourceTrackingFactory: property '{column.Name}' and its type '{column.DataType}'.");

                        // All other CLR column types go through the standard BasicType mapping.
                        prop.Type = BasicType.FromType(column.DataType);
                        prop.TypeName = BasicType.FromType(column.DataType).Name;
                    }

                    prop.CanPost = true;
                    prop.CanFilter = true;
                    prop.CanSort = false; //Order keyword not supported!

                    if (column.DataType == typeof(Guid))
                    {
                        // A Guid's default string form has 36 characters, so that becomes the
                        // maximum length of the string property.
                        prop.MaxLength = System.Guid.NewGuid().ToString().Length;
                    }
                    else
                    {
                        prop.MaxLength = column.MaxLength;
                    }

                    // List.Contains compares names ordinally and case-sensitively, so the
                    // configured field names must match the column names exactly.
                    if (parentToChildFields != null
                        && parentToChildFields.Contains(column.Name))
                    {
                        prop.Relationship = Relationship.ChildWithMultiplicityZeroOrOne;
                    }
                    #endregion build up property value based on the db(table/view) general schema informations 

                    res.Properties.Add(prop);
                    DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: property '{column.Name}' added successfully.");
                }
            }
            catch (Exception e)
            {
                // Any failure in the query or the column mapping surfaces as
                // InvalidOperationException with the original exception as inner exception.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", e);
            }

            // Every failure path throws, so callers only ever see true.
            return true;
        }

        /// <summary>
        /// find the right datasource based on the given resource template name
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            DevInternalLogger.LogVerbose(() => $"GenericResourceTrackingFactory: Get ResourceDataSource '{resourceName}' .");

            // Matches the exact short class name, e.g. "Client" resolves only a class named
            // "ClientResource". This differs from the child lookup, which compares the template's
            // Name property.
            Type type = _types.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));

            if (type == null)
            {
                throw new Exception("Resolving of a class based on the resourcename: '" + resourceName + "' >> class: '" + resourceName + "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            }

            // Requires a public parameterless constructor on the template class.
            var obj = Activator.CreateInstance(type);
            var ChildResourcesParentToChildFields = obj.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
            var ResourceDataSourceQueryOrTable = obj.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            var IsMandantInDependedTAN = obj.GetPropValue<bool>("IsMandantInDependedTAN");

            // The three values read by reflection from the template instance are passed to the
            // data source object as they are.
            return new SimpleResourceDatasource(ResourceDataSourceQueryOrTable, ChildResourcesParentToChildFields, IsMandantInDependedTAN);
        }
        #endregion public methods
    }
}
