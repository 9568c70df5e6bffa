/*
 * Turns resource classes found by reflection in a contract assembly into resource definitions on
 * an SData schema, with most property definitions derived from the columns a database query
 * returns. StartBuildAll caches, per assembly name, the concrete classes implementing
 * IGenericResourceMarker and passes each to BuildSingleResources. That method copies a class's
 * plain properties onto a new resource definition and adds its declared PropertyDefinition
 * properties, building referenced resources first by recursion. It then adds one property per
 * result column. ResourceDataSource and IsUserTableColumnTanDependent later read the two
 * per-assembly dictionaries, so they only find an assembly after StartBuildAll has run for it.
 */
using VelbeRo.OL.SData.Shared.Attributes;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using Sagede.Shared.SData.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

namespace VelbeRo.OL.SData.Shared.Factories
{
    /// <summary>
    /// Its only constructor is private, so code outside the class cannot create an instance with
    /// new.
    /// </summary>
    public class GenericResourceFactory : SingletonBase<GenericResourceFactory>
    {
       
        /// <summary>
        /// Maps an assembly's simple name to the resource classes found in it. The stored value is
        /// the unevaluated LINQ query from BuildResourceCatalog, so each enumeration calls GetTypes
        /// and filters again.
        /// </summary>
        private IDictionary<String, IEnumerable<Type>> _assembliesTypes;        
        
        // Dictionary< {master assembly name}, Key: {Resourcename}, Value {PropertyName} >
        private IDictionary<String, IDictionary<string,string>> _assembliesUserTableTanColumnCatalog;

        

        #region Ctors

        /// <summary>
        /// Creates both catalogs as ConcurrentDictionary instances. They start empty and are filled
        /// per assembly by BuildResourceCatalog and BuildSingleResources.
        /// </summary>
        private GenericResourceFactory()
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

        #region Pseudo-Factory functionality

        /// <summary>
        /// Registers one assembly: it resets that assembly's user-table column catalog to an empty
        /// dictionary, then stores the query selecting its concrete classes that implement
        /// IGenericResourceMarker. A null assembly is logged and rejected before either dictionary
        /// is touched.
        /// </summary>
        private void BuildResourceCatalog(Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(String.Format("{0}.BuildResourceCatalog: masterSdataContractAssembly is null.", this.GetType().Name));
                throw new ArgumentNullException("masterSdataContractAssembly", "masterSdataContractAssembly is null.");
            }

            // GetName().Name is the simple name without version or culture, so two versions of the
            // same assembly share one entry in both dictionaries.
            var masterAssemblyName = masterSdataContractAssembly.GetName().Name;

            // Create a usertable tan dependent property dictionary entry for the current master business assembly.
            _assembliesUserTableTanColumnCatalog[masterAssemblyName] = new ConcurrentDictionary<string, string>();

            // Interfaces and abstract classes are filtered out because every selected type is
            // later instantiated with Activator.CreateInstance, which needs a concrete class with
            // a public parameterless constructor.
            var iApplicableResProxyTypes = typeof(IGenericResourceMarker);
            var resourceTypes = from p in masterSdataContractAssembly.GetTypes()
                       where iApplicableResProxyTypes.IsAssignableFrom(p)
                       && p.IsClass && !p.IsAbstract
                       select p;

            _assembliesTypes[masterAssemblyName] = resourceTypes;
        }


        /// <summary>
        /// Builds every resource of the given assembly into the schema, registering the assembly
        /// first when needed. A class is skipped when the schema already has a type named by its
        /// Name plus '--list'. The recursion in BuildSingleResources checks the same name before
        /// building a child, so both paths rely on it to avoid building a resource twice. An
        /// exception from a build is wrapped and rethrown, which stops the loop, so classes after
        /// the failing one are not built.
        /// </summary>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant, Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(String.Format("{0}.StartBuildAll: masterSdataContractAssembly is null.", this.GetType().Name));
                throw new ArgumentNullException("masterSdataContractAssembly", "masterSdataContractAssembly is null.");
            }

            var masterAssemblyName = masterSdataContractAssembly.GetName().Name;

            // The type list is built once per master assembly name; if the stored list is present
            // but empty, BuildResourceCatalog runs again and replaces the existing entries.
            if (!_assembliesTypes.ContainsKey(masterAssemblyName) || _assembliesTypes[masterAssemblyName] == null || !_assembliesTypes[masterAssemblyName].Any())
            {             
                BuildResourceCatalog(masterSdataContractAssembly);
            }
            

            // ToList materialises the stored query once, so the loop and every recursive call work
            // on the same list of types.
            var types = _assembliesTypes[masterAssemblyName].ToList();

            foreach (var resourcetype in types)
            {
                // Each class needs a public parameterless constructor and public Name, PluralName
                // and CreateList properties, because these are read by name via reflection. The
                // Name read below runs outside the try block, so a failure there is not wrapped.
                var resourceInstance = Activator.CreateInstance(resourcetype);
                // list-resource wird tiefer unten erstellt
                if (schema.Types.FirstOrDefault(t => t.Name == ((resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list")) != null)
                {
                    continue;
                }
                try
                {
                   // Top-level resources get null for parentToChildFields, so none of their
                   // columns is marked as a parent relationship.
                   BuildSingleResources(resourceInstance, schema, mandant, null, types, masterAssemblyName);
                }
                catch (Exception e)
                {
                    throw new Exception(String.Format("{0}: Building the resources failed.", this.GetType().Name), e);
                }
                
            }
        }


        /// <summary>
        /// Creates the ResourceDefinition from the popertyValue and
        /// adds it subsequently to the SchemaDefinition resourceList of the Schema.
        /// </summary>
        /// 
        /// <param name="resourceInstance">Object - Instance of the resource.</param>
        /// <param name="schema">The schema to which contract the resource definition will be attached. </param>
        /// <param name="mandant">The active mandant of the current data definition instance building. </param>
        /// <param name="parentToChildFields">
        /// These fields will receive a non persistent child relationship. 
        /// This parameter in the current context has a recursiv character.
        /// The value contains only values if the current ressource definition 'resourceInstance' belongs to a child ressource. 
        /// The value content corresponds to the parent of the parent ressource class. 
        /// </param>
        /// <param name="types">The current stored types or classes of the ressources.</param>
        /// 
        /// <returns><c>True</c> when the build-up has been successful, other wise <c>False</c></returns>
        private bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields, IList<Type> types, String masterAssemblyName)
        {
            // Builds one resource definition in three passes. Plain properties are copied onto the
            // definition, and PropertyDefinition-typed properties are added. The remaining
            // datasource columns then become generated properties. The method only ever returns
            // true; every failure ends in an exception.
            DevInternalLogger.LogVerbose(() => String.Format("{0}: build resource '{1}'.", this.GetType().Name, resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));            

            // Get all properties except the property of the custom attribute type "PropertyDefinition"
            var fltResourceproperties = from pro in resourceInstance.GetType().GetProperties()
                                        where pro.PropertyType != typeof(PropertyDefinition)
                                        select pro;

            // Name, PluralName, CreateList and the datasource settings also pass this filter; the
            // loop below skips them by name.
            var reader_reso_props = (fltResourceproperties).ToArray();
            // CreateList goes through Convert.ToBoolean, so a null value yields false.
            var resourcedef = schema.CreateResourceDefinition((resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null)).ToString(),         
                (resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)).ToString(),
                Convert.ToBoolean((resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null))));

            #region Mapping of Resource Properties

            foreach (var propertyItem in reader_reso_props)
            {

                // Ausschluss der direkt zu vergleichenden Eigenschaften
                if (propertyItem.Name != "Name" && propertyItem.Name != "PluralName" && propertyItem.Name != "CreateList" && propertyItem.Name != "ChildResourcesParentToChildFields" && propertyItem.Name != "ResourceDataSourceQueryOrTable" && propertyItem.Name != "IsMandantInDependentTan")  
                {
                    // Only a writable property of the same name on the definition receives the
                    // value. Anything else is logged at information level and left out, so an
                    // unmatched property name on a resource class does not throw.
                    var resourceProp = resourcedef.GetType().GetProperty(propertyItem.Name);
                    if (resourceProp != null && resourceProp.CanWrite)
                    {
                        // Kopiere den Property wert von der ResourceInstanz auf die ResourceDefinition
                        resourceProp.SetValue(resourcedef, resourceInstance.GetType().GetProperty(propertyItem.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation(String.Format("{0}:Property '{1}' not supported by target object", this.GetType().Name, propertyItem.Name));
                    }
                }

                /* 
                 * Propertyspecific alignment
                 */
                if (propertyItem.Name.Equals("Label"))
                {
                    // Label is not excluded above, so it is first copied and then, when empty or
                    // whitespace, overwritten with the resource's Name. For example, Name
                    // 'Article' with Label '' ends up with Label 'Article'.
                    if (string.IsNullOrWhiteSpace(Convert.ToString(resourceInstance.GetType().GetProperty(propertyItem.Name).GetValue(resourceInstance, null))))
                    {
                        var resourceProp = resourcedef.GetType().GetProperty("Label");
                        if (resourceProp != null && resourceProp.CanWrite)
                        {
                            resourceProp.SetValue(resourcedef, resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null), null);
                        }
                    }
                }
            }

            #endregion Mapping of Resource Properties

            #region Mapping of Property Definition

            // Get all custom attribute type "PropertyDefinition" properties
            var fltResPropDefProperties = from pro in resourceInstance.GetType().GetProperties()
                                          where pro.PropertyType == typeof(PropertyDefinition) 
                                          select pro;
            foreach (var propertyItem in fltResPropDefProperties)
            {
                // A property counts as a relationship only if it carries a RelationshipAttribute
                // whose HasKindRelationship is true. A RelationshipAttribute with that flag false
                // falls through to the computed-column check.
                if (propertyItem.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a=>((RelationshipAttribute)a).HasKindRelationship))
                {
                    #region Mapping of Property Definition with kind Relationship

                    // Grab the proxy referenced schema type object name.
                    var schemTypeName = ((PropertyDefinition)propertyItem.GetValue(resourceInstance, null)).Name;

                    // Get mapped resource object type with its subproperties.
                    var resourceSchemaType = schema.Types.FirstOrDefault(t => t.Name == schemTypeName + "--list");

                    if (resourceSchemaType == null)
                    {
                        // The referenced class is found by the rule '{Name}Resource'. For example,
                        // a reference named 'Customer' needs a class 'CustomerResource' among the
                        // cached types; otherwise an InvalidOperationException ends the build.
                        Type foundType = types.FirstOrDefault(res => res.Name.Equals(String.Format("{0}Resource",schemTypeName)));
                        if (foundType != null)
                        {
                            // Create new instance
                            var newresourceInstance = Activator.CreateInstance(foundType);
                            // The child is built with the current resource's ParentToChildFields
                            // list, so the child's columns whose names appear there are marked
                            // with Relationship.Parent.
                            DevInternalLogger.LogVerbose(() => string.Format("{0}: Dive deeper to build childresource '{1}'.", this.GetType().Name, newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance, null)));                           
                            // Recursiver Aufruf
                            BuildSingleResources(newresourceInstance, schema, mandant, resourceInstance.GetPropValue<List<string>>("ParentToChildFields"), types, masterAssemblyName);

                            DevInternalLogger.LogVerbose(() => string.Format("{0}: building childresource '{1}' finished. Now build master resource '{2}' properties.", this.GetType().Name, newresourceInstance.GetType().GetProperty("PluralName").GetValue(newresourceInstance,null), resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance,null)));
                       
                        }
                        else
                        {
                            // no Schema
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + schemTypeName);
                        }

                    }

                    // The lookup below is repeated because the recursive call may have just added
                    // the list type. If it is still missing, the property keeps the Type the
                    // resource class gave it.
                    var targetProp = (PropertyDefinition)propertyItem.GetValue(resourceInstance, null);
                    // Grab referenced data resource
                    resourceSchemaType = schema.Types.FirstOrDefault(t => t.Name == schemTypeName + "--list");

                    if (resourceSchemaType != null)
                    {
                        targetProp.Type = resourceSchemaType;
                    }

                    if (targetProp != null)
                    {
                        // setting of the property configuration                        
                        targetProp.CanSort = false;
                        // Relationship properties are never sortable, and an empty Label falls
                        // back to the property definition's own Name.
                        if (string.IsNullOrWhiteSpace(targetProp.Label))
                            targetProp.Label = targetProp.Name;                       
                        
                    }
                    resourcedef.Properties.Add(targetProp);

                    #endregion Mapping of Property Definition with kind Relationship
                }
                else if (propertyItem.GetCustomAttributes(typeof(QueryComputedColumnAttribute), false).Any())
                {

                    #region Mapping of Property Definition with kind QueryComputerColumn
                   
                    // Computed-column properties are added as declared, except that CanSort is
                    // forced to false. They are only checked when the property is not a
                    // relationship.
                    var targetQueryPropDef = (PropertyDefinition)propertyItem.GetValue(resourceInstance, null);
                    if (targetQueryPropDef != null)
                        targetQueryPropDef.CanSort = false;

                    resourcedef.Properties.Add(targetQueryPropDef);

                    #endregion Mapping of Property Definition with kind QueryComputerColumn
                }

                // This check is separate from the two branches above, so a relationship or
                // computed property can also be recorded. The catalog keeps one property name per
                // resource name, and the first flagged property seen wins. For example, flagged
                // 'Tan1' then 'Tan2' on resource 'Article' keeps 'Article' -> 'Tan1'; 'Tan2' is
                // only logged.
                if (propertyItem.GetCustomAttributes(typeof(UserTableTanColumnAttribute), false).Any())
                {
                    if (!_assembliesUserTableTanColumnCatalog[masterAssemblyName].ContainsKey(((ElementDefinition)resourcedef).Name))
                    {
                        _assembliesUserTableTanColumnCatalog[masterAssemblyName].Add(((ElementDefinition)resourcedef).Name, propertyItem.Name);
                    }
                    else
                    {
                        DevInternalLogger.LogVerbose(() => String.Format("{0}: The usertable resource '{1}' is already registered and contains '{2}'. Adding new value '{3}' was not possible.",this.GetType().Name, ((ElementDefinition)resourcedef).Name, _assembliesUserTableTanColumnCatalog[masterAssemblyName][((ElementDefinition)resourcedef).Name], propertyItem.Name));
                    }
                }

            }

            #endregion Mapping of Property Definition

            #region buildup Resource Datasource to Base Resource mapping
            // ResourceDataSourceQueryOrTable is required; a null or empty value throws before any
            // database access.
            var datasource = resourceInstance.GetPropValue<String>("ResourceDataSourceQueryOrTable");

            if (String.IsNullOrEmpty(datasource))
            {
                DevInternalLogger.LogVerbose(() => String.Format("{0}: The datasource configuration in {1} is empty or undefined!", this.GetType().Name, resourceInstance));
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
            }

            //Erstellung von PropertyDefinitions anhand der Datasource
            GenericRowSet dataset = new GenericRowSet();
            GenericRowSetAdapter adapter = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // Top(0) returns no rows, only the column schema of the wrapped query. For
                // example, 'SELECT Id, Name FROM Items' becomes 'Select Top(0) * from (SELECT Id,
                // Name FROM Items) as Datasource' and yields two columns. The datasource text is
                // inserted as it stands, so it must be usable as a derived table.
                string querystatement = String.Format("Select Top(0) * from ({0}) as Datasource", datasource);
                adapter.Fill(dataset, querystatement);

                //Build up PropertyDefinitions based on Schemainfos for Datasource
                for (int i = 0; i < dataset.Columns.Count; i++)
                {
                    var column = dataset.Columns[i];
                    DevInternalLogger.LogVerbose(() => String.Format("{0}: Build up property '{1}' .", this.GetType().Name, column.Name));                    
                    // A column is skipped when a property of the same name, such as a relationship
                    // or computed property added above, already exists, so declared definitions
                    // take precedence over generated ones.
                    if (!(resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name))))
                    {
                        //Beziehe manuelle überschriebene Werte in den Attribute-Flags ein
                        var flaggedOverrideProperty = resourceInstance.GetType().GetProperties().FirstOrDefault(pro => pro.PropertyType == typeof(PropertyDefinition) && 
                                                                                                        pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() && 
                                                                                                        pro.Name == column.Name);
                        // Each setting starts from the column metadata. It is replaced only when a
                        // PropertyDefinition-typed property with the column's name carries
                        // PropertyDefinitionOverrideDataresourcePartsAttribute and that attribute
                        // sets it. For a primary key column that is not read-only, CanPut defaults
                        // to false and IsUniqueKey to true.
                        var property = new PropertyDefinition
                        {
                            CanGet = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, true, "CanGet"),
                            CanPut = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, !column.IsPrimaryKey && !column.IsReadOnly, "CanPut"),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, column.IsReadOnly, "IsReadOnly"),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, column.IsPrimaryKey, "IsUniqueKey"),                            
                            Label = ResolvePropertyOverrideValue<string>(flaggedOverrideProperty, column.Name, "Label"),
                            Name = ResolvePropertyOverrideValue<string>(flaggedOverrideProperty, column.Name, "Name"),
                            IsNillable = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, column.AllowDBNull, "IsNillable")

                        };



                        //Type
                        if(column.DataType == typeof(Int16))
                        {
                          // Int16 columns are passed with the mandant, base table and column name
                          // to OlDataTableHelper.CheckColumnForKhkBooleanType. The type it
                          // returns, not Int16 itself, is mapped through BasicType.FromType.
                          property.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant,column.BaseTableName, column.Name, column.DataType));
                          property.TypeName = property.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            // Guid columns are exposed as strings. MaxLength further down is set
                            // to the length of a formatted Guid, which is 36 characters in the
                            // default format.
                            property.Type = BasicType.BasicStringType;
                            property.TypeName = property.Type.Name;
                        }
                        else if (column.DataType == typeof(byte))
                        {
                            
                            // Byte columns are widened to the Int32 basic type, and byte arrays
                            // below map to the binary type.
                            property.Type = BasicType.BasicInt32Type;
                            property.TypeName = property.Type.Name;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            property.Type = BasicType.BasicBinaryType;
                            property.TypeName = property.Type.Name;

                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => String.Format("{0}: property '{1}' and its type '{2}'.", this.GetType().Name,column.Name, column.DataType));
                            // VectorList, hat den DataType "System.Object"
                            property.Type = BasicType.FromType(column.DataType);
                            property.TypeName = BasicType.FromType(column.DataType).Name;
                        }

                        // CanPost and CanFilter default to true and CanSort to false. Like the
                        // settings above, the override attribute can replace them.
                        property.CanPost = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, true, "CanPost");
                        property.CanFilter = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, true, "CanFilter");
                        property.CanSort = ResolvePropertyOverrideValue<bool>(flaggedOverrideProperty, false, "CanSort");

                        if (column.DataType == typeof(Guid))
                        {
                            property.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else
                        {
                            // Non-Guid columns take the MaxLength reported by the column metadata.
                            property.MaxLength = column.MaxLength;
                        }

                        //Set Child mapping field
                        if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
                        {
                            // A column is marked as a parent link only when its name appears in
                            // the list passed down by the parent resource. List.Contains compares
                            // strings case-sensitively.
                            property.Relationship = Relationship.Parent;
                        }

                        // DefaultValue has no metadata default, so it is set only when the
                        // override attribute supplies a non-null string. Otherwise the
                        // definition's own default is left untouched.
                        var propDefDefaultValue = ResolvePropertyOverrideValue<String>(flaggedOverrideProperty, null, "DefaultValue");
                        if (propDefDefaultValue != null)
                        {
                            property.DefaultValue = propDefDefaultValue;
                        }

                        resourcedef.Properties.Add(property);
                        DevInternalLogger.LogVerbose(()=> String.Format("{0}: property '{1}' added successfully.", this.GetType().Name, column.Name));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while querying or mapping columns, including during override
                // resolution, is rethrown as InvalidOperationException with the original as inner
                // exception. Properties added before the failure remain on the definition.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", e);
            }
            #endregion buildup Resource Datasource to Base Resource mapping
            return true;
        }


        

        #endregion

        #region Datasource

        /// <summary>
        /// Looks up the cached resource classes of the named assembly. The dictionary indexer
        /// throws KeyNotFoundException when StartBuildAll has not registered that assembly.
        /// </summary>
        public SimpleResourceDatasource ResourceDataSource(string resourceName, String baseContractAssemblyName)
        {             
            return ResourceDataSource(resourceName, _assembliesTypes[baseContractAssemblyName]);
        }

        private SimpleResourceDatasource ResourceDataSource(String resourceName, IEnumerable<Type> resourceUnderlyingTypes)
        {
            DevInternalLogger.LogVerbose(() => String.Format("{0}: Get ResourceDataSource '{1}' .", this.GetType().Name, resourceName));            
            // The class is found by the same '{resourceName}Resource' rule used for child
            // resources during the build. The match on Type.Name is case-sensitive and ignores the
            // namespace.
            var resource = resourceUnderlyingTypes.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));
            if (resource == null)
                throw new Exception("Resolving of a class based on the resourcename: '" + resourceName + "' >> class: '" + resourceName + "Resource' as its name failed. Declared resourcename has to be included in the class name!");

            // A fresh instance is created on each call, so the three settings come from the
            // class's constructor and getters, not from the schema built earlier.
            var resourceInstance = Activator.CreateInstance(resource);

            // Child-Resources führen eine R/O Verknüpfung durch
            var childResources = resourceInstance.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
            var dataSourceQuery = resourceInstance.GetPropValue<String>("ResourceDataSourceQueryOrTable");

            // Resolve third flag from Resource Factory Property to appropriate Datasource
            var isMandantInDependentTan = resourceInstance.GetPropValue<bool>("IsMandantInDependentTan");
                       
            return new SimpleResourceDatasource(dataSourceQuery, childResources, isMandantInDependentTan);
        }

        #endregion Datasource



        #region Helper

        /// <summary>
        /// Returns the override attribute's value for one setting, or originValue when there is no
        /// flagged property, the attribute is absent, or AttributePropertySet does not mark that
        /// setting. For example, a primary key column with origin CanPut false gets the attribute's
        /// CanPut only when AttributePropertySet['CanPut'] is true. originValue is cast directly to
        /// T, so a null origin works only for reference types, as with DefaultValue.
        /// </summary>
        private static T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            if (overrideFlaggedpropertyInfo == null) return (T)originValue;
            
            var flaggedObj = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

            if (flaggedObj != null && flaggedObj.AttributePropertySet[propertyName])
            {
                // The value is read from the attribute's property named like the setting, so the
                // attribute must expose a property for each name passed in.
                return flaggedObj.GetPropValue<T>(propertyName);
            }

            DevInternalLogger.LogVerbose(() => String.Format("{0}: ResolvePropertyOverrideValue > Override attribute does not exist!", nameof(GenericResourceFactory)));
            return (T)originValue;            
           
        }

        /// <summary>
        /// Gibt bool so wieder ob die übergebene <param name="columnName"/> (z.B. 'RealField') einem Benutzertabellen Feld (eines der 30/32 Buchstaben Felder) entspricht.
        /// </summary>
        /// <param name="resourceName">Der Name der Ressource</param>
        /// <param name="columnName">Der Name der Spalte der Ressource</param>
        /// <returns><c>True</c> wenn es für den passenden Kontext, Ressource UND Property ein entsprechend "Flagged" Eigenschaft gibt (UseTableTanColumnAttribute)</returns>
        public bool IsUserTableColumnTanDependent(string resourceName, string columnName, String baseContractAssemblyName)
        {
            // Forwards to the internal check. It reads only the catalog filled while building, so
            // every column yields false until StartBuildAll has run for that assembly.
            return IsUserTableColumnTanDependentIntern(resourceName, columnName, baseContractAssemblyName);
        }

        private bool IsUserTableColumnTanDependentIntern(string resourceName, string columnName, String assemblyName)
        {
            // An unknown assembly is logged as an error and answered with false rather than an
            // exception.
            if (!_assembliesUserTableTanColumnCatalog.ContainsKey(assemblyName))
            {
                DevInternalLogger.LogError(String.Format("{0}: the {1} doesn't contain a key called '{2}' ", this.GetType().Name, nameof(_assembliesUserTableTanColumnCatalog), assemblyName));
                return false;
            }


            // Resources without a flagged property have no entry and yield false. For example,
            // with 'Article' -> 'Tan1' stored, ('Article','Tan1') is true, while
            // ('Article','tan1') and ('Order','Tan1') are false.
            if (!_assembliesUserTableTanColumnCatalog[assemblyName].ContainsKey(resourceName))
                return false;

            // The stored value is a single property name, so the column name must equal it exactly.
            return _assembliesUserTableTanColumnCatalog[assemblyName][resourceName].Equals(columnName);
        }
        #endregion Helper
    }
}
