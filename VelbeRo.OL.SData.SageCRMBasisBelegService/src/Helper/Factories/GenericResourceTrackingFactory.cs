using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Attributes;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Extensions;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Resources;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.Tools.Localization;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Factories
{
    /// <summary>
    /// Builds a catalog of all kind's of resources in this assembly.
    /// The Generic Resources need to implement the marker interface <see cref="IGenericResourceTrackingMarker"/>. 
    /// </summary>
    public class GenericResourceTrackingFactory : SingletonBase<GenericResourceTrackingFactory>
    {
        private IEnumerable<Type> _types;

        private GenericResourceTrackingFactory()
        {
            BuildResourceCatalog();
        }

        private void BuildResourceCatalog()
        {
            var currentType = typeof(IGenericResourceTrackingMarker);
            // The query is deferred: the assemblies are scanned each time _types is enumerated, so
            // types from assemblies loaded after construction are picked up too. GetTypes throws
            // if any loaded assembly cannot be fully loaded.
            _types = AppDomain.CurrentDomain
                    .GetAssemblies()
                    .SelectMany(s => s.GetTypes())
                    .Where(p => currentType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
            }

        /// <summary>
        /// Starts building a SData resource based on the entries in the resource's catalog. 
        /// </summary>
        /// <param name="schema">Schema as received in the required 'GenerateSchemaDefinition' value</param>
        /// <param name="mandant">Truest mandant object</param>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
        {
            foreach (var type in _types)
            {
                // Each resource type needs a public parameterless constructor.
                var resourceInstance = Activator.CreateInstance(type);
                    
                //In case the developer is koocking around with kindrelationship he vould have created the complex obj before in the enumeration!
                var complextypealreadyinocollection = schema.Types.FirstOrDefault(t => t.Name == (resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list");
                // The same "--list" check as in BuildSingleResources: a resource already built as
                // a child of an earlier type is skipped here, so the order of _types decides which
                // call builds it.
                if (complextypealreadyinocollection == null)
                {
                    try
                    {
                        BuildSingleResources(resourceInstance, schema, mandant, null);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Building the resources failed.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Build the attributes and the properties of the passed resource based on its belonging datasource telling 
        /// where to find which properties for the entity as SQL query. If a developer declared a 'KindRelationship'
        /// to be included into the entity, then we first call the collection of that relationship and add
        /// the build properties to the definition of the current entity. 
        /// </summary>
        /// <param name="resourceInstance">Specifiy resource to be build up</param>
        /// <param name="schema">Actual definition containing all entity definitions</param>
        /// <param name="mandant">Trustee</param>
        /// <param name="parentToChildFields">Fields/captions which are considered in this child in the parent resource</param>
        /// <returns></returns>
        public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, List<string> parentToChildFields)
        {
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: build resource '{ resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null) }'.");

            //get all simple attribute declarations
            var attributeInformationList = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType
                != typeof(PropertyDefinition));

            //build up the resource based on the Resource Class in the belonging Jscript file
            var resourcedef = schema.CreateResourceDefinition(
                resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(),
                resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(),
                Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null))
            );

            //add all "normal" attributes to the definition
            foreach (var attributeInformations in attributeInformationList)
            {
                // These members configure the build itself and have no counterpart in the resource
                // definition, so they are not copied.
                if (attributeInformations.Name != "Name" &&
                    attributeInformations.Name != "PluralName" &&
                    attributeInformations.Name != "CreateList" &&
                    attributeInformations.Name != "ChildResourcesParentToChildFields" &&
                    attributeInformations.Name != "ResourceDataSourceQueryOrTable" &&
                    attributeInformations.Name != "IsMandantInDependedTan")
                {
                    var pinforesource = resourcedef.GetType().GetProperty(attributeInformations.Name);
                    // Members the definition lacks or cannot write are only logged, so a
                    // misspelled setting is silently ignored apart from the log entry.
                    if (pinforesource != null && pinforesource.CanWrite)
                    {
                        pinforesource.SetValue(resourcedef, resourceInstance.GetType().GetProperty(attributeInformations.Name).GetValue(resourceInstance, null));
                    }
                    else
                    {
                        DevInternalLogger.LogInformation($"Property '{attributeInformations.Name}' not supported by target object");
                    }
                }
            }

            //now search all children and add them entity to the "main" dataenitity
            //iterate over all properties which are of the child entity object type PropertyDefinition
            foreach (var propInfo in resourceInstance.GetType().GetProperties().Where(pro => pro.PropertyType
                == typeof(PropertyDefinition)))
            {
                //check whether the developer has defined the PropertyDefinition as relationship in this attribut
                if (propInfo.GetCustomAttributes(typeof(RelationshipAttribute), false).Any(a => ((RelationshipAttribute)a).HasKindRelationship))
                {
                    var kindName = ((PropertyDefinition)propInfo.GetValue(resourceInstance, null)).Name;

                    // A type named "<kind>--list" is taken as proof that the child was already
                    // built, either by an earlier top-level pass or by another parent, so each
                    // child resource is built only once per schema.
                    var complextypealreadyinocollection = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    if (complextypealreadyinocollection == null)
	                {
                        //Class name of resource in namespace has to be like the resourceclass passed as entity name including a "Resource" in the name...
                        var typeinfoforinstancecreation = _types.FirstOrDefault(res => res.Name.Equals(kindName + "Resource"))
                            ?? _types.FirstOrDefault(res => res.Name.Contains(kindName));

                        if (typeinfoforinstancecreation != null)
                        {
                            var res = Activator.CreateInstance(typeinfoforinstancecreation);

                            //wir brauchen Namen PluralName Name for Dive
                            var newResourcePluralname = resourceInstance.GetType().GetProperty("PluralName").GetValue(res, null).ToString();

                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Dive deeper to build childresource '{newResourcePluralname}'.");

                            //check for the current object whether we have to work with fixparts in the child resource (when ongoing interna Link mechansism is needed)
                            var fixparts = resourceInstance
                                .GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields")
                                .FirstOrDefault(kvp => kvp.Key == newResourcePluralname);
                            // A missing key gives a default KeyValuePair with a null Key, which
                            // here means the child receives no parent-link fields.
                            var fixpartsineffect = fixparts.Key == null ? null : fixparts.Value;

                            // The recursion builds the child first so that its "--list" type
                            // exists in schema.Types before the parent property is bound to it
                            // below.
                            BuildSingleResources(res, schema, mandant, fixpartsineffect);

                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: building childresource '{
                                newResourcePluralname}' finished. Now build master resource '{resourcedef.Name}' properties.");
                        }
                        else
                        {
                            //we ware unable to found an underlying name in available resources which will build up the child resource...
                            //don't try to start generic build up:  throw an exception!
                            throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                        }
                    }


                    var realproperty = (PropertyDefinition)propInfo.GetValue(resourceInstance, null);

                    // Looked up again because the child may have been built just now; if no list
                    // type exists, the property keeps whatever Type it declared.
                    complextypealreadyinocollection = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                    if (complextypealreadyinocollection != null)
                    {
                        realproperty.Type = complextypealreadyinocollection;
                    }

                    // A null property value is still added to Properties; only the type fields are
                    // skipped.
                    if (realproperty != null)
                    {
                        realproperty.CanSort = false;
                        realproperty.TypeName = realproperty.Type.Name;
                    }

                    resourcedef.Properties.Add(realproperty);
                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{realproperty?.Name}' added successfully.");

                }
                else //for simple attributes...
                {
                    var realproperty = (PropertyDefinition)propInfo.GetValue(resourceInstance, null);
                    if (realproperty != null)
                    {
                        realproperty.CanSort = false;
                        realproperty.TypeName = realproperty.Type.Name;
                    }
                    resourcedef.Properties.Add(realproperty);
                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{realproperty?.Name}' added successfully.");
                }
            }

            //dynamische Erstellung der resource def basiert auf Datasource:
            var sqlquotstring = resourceInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");

            // Every resource needs a query or table, because the fields are derived from its
            // columns.
            if (string.IsNullOrEmpty(sqlquotstring))
            {
                DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: The datasource configuration in {resourceInstance} is empty or undefined!");
                throw new InvalidOperationException("The datasource configuration in " + resourceInstance + " is empty or undefined!");
            }


            var tmGenericRowSet = new GenericRowSet();
            var tmGenericRowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // Top(0) returns only the column metadata and no rows, so the schema is read
                // without loading data. The sync placeholder is replaced with 0 so the query can
                // be parsed; any other unreplaced placeholder would make Fill fail.
                var sqlTableQuery = string.Format("Select Top(0) * from ({0}) as Datasource", sqlquotstring.Replace("$[LAST_SYNCHRONIZATION_VERSION]", "0"));

                tmGenericRowSetAdapter.Fill(tmGenericRowSet, sqlTableQuery);

                for (int i = 0; i < tmGenericRowSet.Columns.Count; i++)
                {
                    ColumnInfo column = tmGenericRowSet.Columns[i];

                    DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Build up property '{column.Name}' .");

                    // Columns whose name matches an explicitly declared property are skipped, so
                    // declared PropertyDefinitions take precedence over derived ones. The
                    // comparison is case-sensitive.
                    if (!resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        // An override applies only when the declared property carries the override
                        // attribute and its member name equals the column name exactly.
                        var overrideFlaggedpropertyInfo = resourceInstance.GetType().GetProperties().FirstOrDefault(pro => pro.PropertyType   == typeof(PropertyDefinition)
                            && (pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any() && pro.Name == column.Name));

                        var column2 = new PropertyDefinition
                        {
                            CanGet = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, nameof(column2.CanGet)),
                            CanPut = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, !column.IsPrimaryKey && !column.IsReadOnly, nameof(column2.CanPut)),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.IsReadOnly, nameof(column2.IsReadOnly)),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.IsPrimaryKey, nameof(column2.IsUniqueKey)),
                            Label = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, nameof(column2.Label)),
                            Name = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, column.Name, nameof(column2.Name)),
                            IsNillable = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, column.AllowDBNull, nameof(column2.IsNillable))
                        };
                        if (column.DataType == typeof(short))
                        {
                            // short columns may hold boolean flags in Office Line tables, so the
                            // helper resolves the real type from the base table and column before
                            // mapping it.
                            column2.Type = Sagede.Shared.SData.Schema.BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                            column2.TypeName = column2.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            // Guids are published as strings; MaxLength below is set to the length
                            // of a formatted Guid (36).
                            column2.Type = Sagede.Shared.SData.Schema.BasicType.BasicStringType;
                            column2.TypeName = column2.Type.Name;
                        }
                        else if (column.DataType == typeof(byte))
                        {
                            //not supported by sagecrm data! crashes with 
                            //A potentially dangerous Request.Form value was detected from the client (ctl00$body$PropertyGrid1$changes = "…szDisplayProperty":"{\"IMAGE_SOURCE_PATH\":\"_imag…").
                            column2.Type = Sagede.Shared.SData.Schema.BasicType.BasicInt32Type;
                            column2.TypeName = column2.Type.Name;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            column2.Type = Sagede.Shared.SData.Schema.BasicType.BasicBinaryType;
                            column2.TypeName = column2.Type.Name;
                        }
                        else
                        {
                            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{column.Name}' and its type '{column.DataType}'.");

                            column2.Type = Sagede.Shared.SData.Schema.BasicType.FromType(column.DataType);
                            column2.TypeName = Sagede.Shared.SData.Schema.BasicType.FromType(column.DataType).Name;
                        }

                        column2.CanPost = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, nameof(column2.CanPost));
                        column2.CanFilter = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, true, nameof(column2.CanFilter));
                        column2.CanSort = ResolvePropertyOverrideValue<bool>(overrideFlaggedpropertyInfo, false, nameof(column2.CanSort));
                        // For non-Guid columns, the column's own MaxLength is used unchanged.
                        column2.MaxLength = column.DataType == typeof(Guid) ? Guid.NewGuid().ToString().Length : column.MaxLength;

                        //check if we are in a parent to child datasource definition and handle the mapping relations...then be sure that the child will consider the changes as a reference of its containing; this will allow
                        //us to asociate the value in case of an insert/update...
                        if (parentToChildFields != null && parentToChildFields.Contains(column.Name))
                        {
                            column2.Relationship = Sagede.Shared.SData.Schema.Relationship.Reference;
                        }

                        //Setting an optional default value (looks like the SageX3 connector can only accept data where all values on every child are filled with values):
                        string alt = ResolvePropertyOverrideValue<string>(overrideFlaggedpropertyInfo, null, nameof(column2.DefaultValue));
                        if (alt != null)
                        {
                            column2.DefaultValue = alt;
                        }
                        resourcedef.Properties.Add(column2);
                        DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: property '{column.Name}' added successfully.");

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the columns, including the mandant's connection,
                // surfaces here wrapped with the inner exception.
                throw new InvalidOperationException("Error in build up the propertydefinitions based on the datasource", ex);
            }
            return true;
        }

        /// <summary>
        /// Searches the desired resource class in the resource assembly definition and generates an instance to get the appropriate resource datasource
        /// method within the resource class.
        /// </summary>
        /// <param name="resourceName">Name of the resource as its type is named in the class definition</param>
        /// <returns>Datasource containing definition how to enhance the entity to retrieve additional data if needed</returns>
        public SimpleResourceDatasource ResourceDataSource(string resourceName)
        {
            DevInternalLogger.LogVerbose(() => $"{nameof(GenericResourceTrackingFactory)}: Get ResourceDataSource '{ resourceName }' .");
            // Unlike the child lookup, this requires the exact name "<resourceName>Resource".
            var res = _types.FirstOrDefault(t => t.Name.Equals(resourceName + "Resource"));

            if (res == null)
            {
                //resolving the desired kind didnt work
                throw new System.Exception($"Resolving of a class based on the resourcename: '{resourceName}' >> class: ' {resourceName}" + "Resource' as its name failed. Declared resourcename has to be included in the class name!");
            }
            
            var resInstance = Activator.CreateInstance(res);
            var childResProps = resInstance.GetPropValue<Dictionary<string, ParentToChildFields>>("ChildResourcesParentToChildFields");
            var datasourceQuery = resInstance.GetPropValue<string>("ResourceDataSourceQueryOrTable");
            var isMandantDependedTan =  resInstance.GetPropValue<bool>("IsMandantInDependedTan");

            return new SimpleResourceDatasource(datasourceQuery, childResProps, isMandantDependedTan);
        }

        /// <summary>
        /// Evaluates the custom property attribute to retrieve the custom priority value if not null. Applies means: True, if the attribute 
        /// where name is marked with true in the 'AttributePropertySet' in other cases false e.g. inherited attribute values of the PropertyDefinition object which gets 
        /// evaluated from the datasources columns automatically.
        /// </summary>
        /// <typeparam name="T">Datatype of the property to be returned (retrieves default of this type if value is non null an containing a value)</typeparam>
        /// <param name="overrideFlaggedpropertyInfo">Custom attribute declaration</param>
        /// <param name="originValue">Value to be returned if the property does not contain a custom attribute whith case sensitive identical name</param>
        /// <param name="propertyName">Name of the desired property where we need to evaluate if it is marked as overwritten/custom'ed in the attribute object</param>
        /// <returns>Past value or value from the property object</returns>
        private static T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            // Without an override attribute, the value derived from the column is used.
            if (overrideFlaggedpropertyInfo == null)
            {
                return (T)originValue;

            }

            // overrideFlaggedpropertyInfo is only non-null when the attribute is present, so attri
            // is set here.
            var attri = (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

            // The indexer lookup requires propertyName to be present in AttributePropertySet; only
            // entries flagged true replace the derived value.
            if (attri.AttributePropertySet[propertyName])
            {
                return attri.GetPropValue<T>(propertyName);
            }

            return (T)originValue;
        }
    }
}
