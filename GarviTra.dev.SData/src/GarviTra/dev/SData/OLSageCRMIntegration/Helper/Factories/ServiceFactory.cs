/*
 * Builds an SData schema by reflection. When constructed, it catalogs every concrete class in the
 * loaded assemblies that implements IServiceMarker or IServiceResourceMarker. StartBuildAll then
 * turns those templates into resource and service definitions on a SchemaDefinition, doing
 * resources first because service DTO properties that reference a resource need that resource's
 * "--list" type to exist already. Each template's plain properties are copied by name onto the
 * created definition, and properties carrying PropertyDefinitionAttribute become
 * PropertyDefinition entries. Resources marked with UserFieldsSourceAttribute instead take their
 * properties from the USER_ columns of a database table, read through the mandant's main device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sagede.Shared.SData.Schema;
using System.Reflection;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data.Databases;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.ExtensionMethods;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Extensions;
using Sagede.OfficeLine.Data.Devices;
using garvitra.dev.SData.OLSageCRMIntegration.Contracts.Interfaces;
using Sagede.Shared.Core;
using garvitra.dev.SData.OLSageCRMIntegration.InternalLogger;

namespace garvitra.dev.SData.OLSageCRMIntegration.Helper.Factories
{
    /// <summary>
    /// Helper class to build direcly
    /// serviceschema with reflection
    /// </summary>
    public class ServiceFactory : SingletonBase<ServiceFactory>
    {

        /// <summary>
        /// Service template catalog. The LINQ query is deferred, so the assembly array is fixed at
        /// construction, but GetLoadableTypes and the filter run again on every enumeration.
        /// </summary>
        private IEnumerable<Type> _types;
        /// <summary>
        /// Resource template catalog, deferred in the same way. Besides StartBuildAll,
        /// BuildSingleResources searches it again when a referenced resource has to be built on
        /// demand.
        /// </summary>
        private IEnumerable<Type> _resourcetypes;

        #region CTor

        /// <summary>
        /// Private, so no other code can construct the factory with new. Both catalogs are assigned
        /// here and must exist before StartBuildAll or BuildSingleResources enumerates them.
        /// </summary>
        private ServiceFactory()
        {
            BuildResourceCatalog();
            BuildServiceCatalog();
        }

        #endregion

        #region Build Resources
        /// <summary>
        /// collect all service templates and save them to catalog
        /// </summary>
        private void BuildServiceCatalog()
        {
            // Only concrete classes assignable to the marker interface qualify, because each one
            // is later created with Activator.CreateInstance, which needs a public parameterless
            // constructor.
            var consttype = typeof(IServiceMarker);
            _types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => GetLoadableTypes(s))
                .Where(p => consttype.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        /// <summary>
        /// collect all service resource templates and save them to catalog
        /// </summary>
        private void BuildResourceCatalog()
        {
            var consttype = typeof(IServiceResourceMarker);
            _resourcetypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => GetLoadableTypes(s))
                .Where(p => consttype.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        /// <summary>
        /// Returns an assembly's types without failing the whole scan when some of them cannot be
        /// loaded.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // ReflectionTypeLoadException.Types holds null in the slots of types that failed
                // to load; dropping those nulls keeps the loadable types usable by the filters
                // above.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// build all resources and services from the catalogs and add them to the schema
        /// </summary>
        public void StartBuildAll(SchemaDefinition schema,Mandant mandant)
        {

            // A resource template counts as already built when schema.Types holds a type named
            // after its Name plus "--list". For example, Name "Order" is checked as "Order--list",
            // so resources that earlier recursion already added are skipped here.
            foreach (var item in _resourcetypes)
            {
                var resourceInstance = Activator.CreateInstance(item);

                // Only templates whose full type name ends in "DTOResource" are built directly.
                // Other resource templates enter the schema only when a built resource references
                // them through a kind relationship.
                if (item.FullName.EndsWith("DTOResource", StringComparison.CurrentCulture))
                {
                    if (schema.Types.FirstOrDefault(t => t.Name == (resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list") == null)
                    {
                        this.BuildSingleResources(resourceInstance, schema,mandant);
                    }
                }

            }

            // add service definitions if not already exits
            foreach (var item in _types)
            {
                // Services are handled after all resources because ResolvePropertyDefinition looks
                // up referenced resource list types and throws when one is missing. A template
                // whose Name already names a service definition in the schema is skipped.
                object serviceInstance = Activator.CreateInstance(item);

                if (schema.ServiceDefinitions.FirstOrDefault(t => t.Name == serviceInstance.GetType().GetProperty("Name").GetValue(serviceInstance, null) as string) == null)
                {
                    this.BuildService(serviceInstance, schema);
                }
            }
        }

        /// <summary>
        /// builds one single service after service object passed
        /// </summary>
        /// <param name="serviceInstance"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public bool BuildService(object serviceInstance, SchemaDefinition schema)
        {
            // Creates a service definition named after the template's Name and fills it from the
            // template. Every path that completes returns true, and failures surface as
            // exceptions.
            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory: build service '{0}'.", serviceInstance.GetType().GetProperty("Name").GetValue(serviceInstance, null)));

            //build up servicedefinition with reflection data
            var properties = serviceInstance.GetType()
                .GetProperties()                    //serviceresourcetemplates
                .Where(p => p.PropertyType != typeof(PropertyDefinition));

            var serviceDefinition = schema.CreateServiceDefinition(serviceInstance.GetType().GetProperty("Name").GetValue(serviceInstance, null).ToString());

            // Properties typed PropertyDefinition were filtered out above. Name was already used
            // for the definition, and the two DTO properties are resolved separately below.
            foreach (var item in properties)
            {
                // Request and response types are found by naming convention: a template class
                // CreateOrderService is paired with classes named CreateOrderServiceRequestDTO and
                // CreateOrderServiceResponseDTO. The attributed properties of those classes become
                // the request and response properties.
                if (item.Name != "Name" && item.Name != "RequestPropertyDefinitions" && item.Name != "ResponsePropertyDefinitions")
                {
                    // try find dest property
                    PropertyInfo setproperty = serviceDefinition.GetType().GetProperty(item.Name);

                    // A template property is copied only onto a writable property of the same name
                    // on the service definition. Names the definition lacks or cannot write are
                    // only logged, not treated as errors.
                    if (setproperty != null && setproperty.CanWrite)
                    {
                        setproperty.SetValue(serviceDefinition, serviceInstance.GetType().GetProperty(item.Name).GetValue(serviceInstance, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation("Property '" + item.Name + "' not supported by target object");
                    }
                }
                else if (item.Name == "RequestPropertyDefinitions")
                {
                    // request type property
                    serviceDefinition.RequestType.Properties = this.ResolvePropertyDefinition(serviceInstance.GetType().Name + "RequestDTO", schema);
                }
                else if (item.Name == "ResponsePropertyDefinitions")
                {
                    // response type property
                    serviceDefinition.ResponseType.Properties = this.ResolvePropertyDefinition(serviceInstance.GetType().Name + "ResponseDTO", schema);
                }
            }

            return true;
        }
        /// <summary>
        /// Collects PropertyDefinition entries from every concrete class whose simple name equals
        /// searchforTypeName in any loaded assembly. If several assemblies hold such a class, the
        /// properties of all of them go into one collection; no match gives an empty collection.
        /// </summary>
        private PropertyDefinitionCollection ResolvePropertyDefinition(string searchforTypeName, SchemaDefinition schema)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => GetLoadableTypes(s))
                .Where(p => p.Name == searchforTypeName && p.IsClass && !p.IsAbstract);

            var properties = new PropertyDefinitionCollection();

            foreach (var item in types)
            {
                object serviceInstance = Activator.CreateInstance(item);

                // A property qualifies if its type is PropertyDefinition or it carries
                // PropertyDefinitionAttribute, inherited ones included, without
                // InternalPropertyAttribute. Qualifying properties without the attribute are later
                // skipped by the continue in the plain branch.
                var objprops = serviceInstance.GetType().GetProperties().Where(prop => prop.PropertyType == typeof(PropertyDefinition) || ((prop.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true).Length > 0) && prop.GetCustomAttributes(typeof(Helper.Attrib.InternalPropertyAttribute), true).Length == 0));

                foreach (var propInfo in objprops)
                {
                    // The kind branch applies only when an attribute declared directly on the
                    // property, not inherited, has HasKindRelationship set. Such a property points
                    // at another resource and takes that resource's list type as its type.
                    if (propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), false).Any(a => (a as Helper.Attrib.PropertyDefinitionAttribute).HasKindRelationship))
                    {
                        var favAttribute = propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true)[0] as Helper.Attrib.PropertyDefinitionAttribute;

                        if (favAttribute != null)
                        {
                            string kindName = favAttribute.ResourceName;

                            PropertyDefinition buildPropertyDefinition = new PropertyDefinition()
                            {
                                Name = propInfo.Name,
                                Label = propInfo.Name
                            };

                            // The referenced resource must already be in the schema. Unlike
                            // BuildSingleResources, this method never builds it on demand, so it
                            // depends on StartBuildAll having built resources first.
                            var temptype = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                            if (temptype == null)
                            {
                                throw new InvalidOperationException("ServiceResourcenvorlagen class nicht gefunden: " + kindName);
                            }

                            if (favAttribute != null)
                            {
                                buildPropertyDefinition.Type = temptype;
                            }

                            if (buildPropertyDefinition.Type != null)
                            {
                                buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                            }

                            // The kind branch copies the capability flags but not IsMandatory or
                            // IsUniqueKey.
                            buildPropertyDefinition.CanSort = favAttribute.CanSort;
                            buildPropertyDefinition.CanFilter = favAttribute.CanFilter;
                            buildPropertyDefinition.CanPut = favAttribute.CanPut;
                            buildPropertyDefinition.CanPost = favAttribute.CanPost;
                            buildPropertyDefinition.CanGet = favAttribute.CanGet;
                            buildPropertyDefinition.CanGroup = favAttribute.CanGroup;
                            buildPropertyDefinition.CanDelete = favAttribute.CanDelete;
                            buildPropertyDefinition.IsCollection = favAttribute.IsCollection;
                            buildPropertyDefinition.IsNillable = favAttribute.IsNillable;
                            buildPropertyDefinition.IsReadOnly = favAttribute.IsReadOnly;

                            // A blank or whitespace attribute Label keeps the property name as
                            // label. A relationship is copied only when HasRelationship is set,
                            // cast to Relationship.
                            if (!string.IsNullOrWhiteSpace(favAttribute.Label))
                            {
                                buildPropertyDefinition.Label = favAttribute.Label;
                            }

                            if (favAttribute.HasRelationship)
                            {
                                buildPropertyDefinition.Relationship = (Relationship)favAttribute.Relationship;
                            }

                            // A Guid property gets the length of a default Guid string, 36
                            // characters, ahead of any MaxLength from the attribute.
                            if (propInfo.PropertyType == typeof(Guid))
                            {
                                buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                            }
                            else if (favAttribute.IsSetMaxLength)
                            {
                                buildPropertyDefinition.MaxLength = favAttribute.MaxLength.Value;
                            }
                            properties.Add(buildPropertyDefinition);

                            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.ResolvePropertyDefinition: property '{0}' added successfully.", buildPropertyDefinition.Name));
                        }
                    }
                    else
                    {
                        // In the plain branch, FirstOrDefault takes the first attribute, inherited
                        // ones included. A property typed PropertyDefinition without the attribute
                        // yields null here and is skipped.
                        var favAttribute = propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true).FirstOrDefault() as Helper.Attrib.PropertyDefinitionAttribute;
                        if (favAttribute == null)
                            continue;

                        PropertyDefinition buildPropertyDefinition = new PropertyDefinition()
                        {
                            Name = propInfo.Name,
                            Label = propInfo.Name
                        };

                        // Guid and Guid? are exposed as strings. Other nullable types map through
                        // their underlying type, so int? becomes the same basic type as int.
                        if (propInfo.PropertyType == typeof(Guid) || propInfo.PropertyType == typeof(Guid?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            buildPropertyDefinition.Type = BasicType.FromType(Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType);
                            buildPropertyDefinition.TypeName = BasicType.FromType(Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType).Name;
                        }

                        if (favAttribute != null)
                        {
                            buildPropertyDefinition.CanSort = favAttribute.CanSort;
                            buildPropertyDefinition.CanFilter = favAttribute.CanFilter;
                            buildPropertyDefinition.CanPut = favAttribute.CanPut;
                            buildPropertyDefinition.CanPost = favAttribute.CanPost;
                            buildPropertyDefinition.CanGet = favAttribute.CanGet;
                            buildPropertyDefinition.CanGroup = favAttribute.CanGroup;
                            buildPropertyDefinition.CanDelete = favAttribute.CanDelete;
                            buildPropertyDefinition.IsCollection = favAttribute.IsCollection;
                            buildPropertyDefinition.IsMandatory = favAttribute.IsMandatory;
                            buildPropertyDefinition.IsUniqueKey = favAttribute.IsUniqueKey;
                            buildPropertyDefinition.IsNillable = favAttribute.IsNillable;
                            buildPropertyDefinition.IsReadOnly = favAttribute.IsReadOnly;

                            if (!string.IsNullOrWhiteSpace(favAttribute.Label))
                            {
                                buildPropertyDefinition.Label = favAttribute.Label;
                            }

                            if (favAttribute.HasRelationship)
                            {
                                buildPropertyDefinition.Relationship = (Relationship)favAttribute.Relationship;
                            }

                            // Only non-nullable Guid gets the 36-character length; a Guid?
                            // property keeps the string type with no MaxLength set here.
                            if (propInfo.PropertyType == typeof(Guid))
                            {
                                buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                            }
                            else if (favAttribute.IsSetMaxLength)
                            {
                                // IsSetMaxLength without a value leaves MaxLength as it was.
                                if (favAttribute.MaxLength.HasValue)
                                {
                                    buildPropertyDefinition.MaxLength = favAttribute.MaxLength.Value;
                                }
                            }
                        }

                        properties.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.ResolvePropertyDefinition: property '{0}' added successfully.", buildPropertyDefinition.Name));
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Creates one resource definition from a template and fills its properties, recursing into
        /// templates of referenced resources the schema still lacks. Every path that completes
        /// returns true.
        /// </summary>
        public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema,Mandant mandant)
        {
            DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.BuildSingleResources: build resource '{0}'.", resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));

            // test ob resource UserFieldsResolver 
            var userFieldsSource = resourceInstance.GetType().GetCustomAttributes(typeof(Helper.Attrib.UserFieldsSourceAttribute), true).FirstOrDefault() as Helper.Attrib.UserFieldsSourceAttribute;

            //build up resource with reflection data
            var properties = resourceInstance.GetType().GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition) && p.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true).Length == 0 && p.GetCustomAttributes(typeof(Helper.Attrib.InternalPropertyAttribute), true).Length == 0);

            //create ResourceDefinition
            var resource = schema.CreateResourceDefinition(
                resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(),
                resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(),
                Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

            #region Properties

            // Plain template properties, those not typed PropertyDefinition and carrying neither
            // attribute, are copied by name onto the resource definition. Name, PluralName and
            // CreateList are skipped because they were already passed to CreateResourceDefinition,
            // CreateList through Convert.ToBoolean.
            foreach (var item in properties)
            {
                if (item.Name != "Name" && item.Name != "PluralName" && item.Name != "CreateList")
                {
                    // try find dest property
                    PropertyInfo setproperty = resource.GetType().GetProperty(item.Name);

                    if (setproperty != null && setproperty.CanWrite)
                    {
                        setproperty.SetValue(resource, resourceInstance.GetType().GetProperty(item.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation($"Property '{item.Name}' not supported by target object");
                    }
                }
            }

            #endregion
            // When the UserFieldsSourceAttribute names a non-blank table, the resource's
            // properties come only from that table's columns, and attributed properties on the
            // template are ignored. Without the attribute, or with a blank table name, the
            // attributed properties are used.
            if (!string.IsNullOrWhiteSpace(userFieldsSource?.SourceTablename))
            {
                this.BuildUserFieldResourceProperties(resourceInstance, resource,mandant);
            }
            else
            {
                // Same selection rule as in ResolvePropertyDefinition: PropertyDefinition-typed or
                // attributed properties, minus those marked internal.
                var resProperties = resourceInstance.GetType().GetProperties().Where(prop => prop.PropertyType == typeof(PropertyDefinition) || ((prop.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true).Length > 0) && prop.GetCustomAttributes(typeof(Helper.Attrib.InternalPropertyAttribute), true).Length == 0));

                //build up resource with reflection data
                foreach (var propInfo in resProperties)
                {
                    // test if it a vk Referenzen
                    if (propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), false).Any(a => (a as Helper.Attrib.PropertyDefinitionAttribute).HasKindRelationship))
                    {
                        // Indexing [0] relies on the Any check above, which found at least one
                        // attribute declared directly on the property.
                        var favAttribute = propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true)[0] as Helper.Attrib.PropertyDefinitionAttribute;

                        string kindName = favAttribute.ResourceName;

                        // A missing "--list" type means the referenced resource is not built yet.
                        // A matching template is then searched for and built recursively before
                        // this property is defined.
                        var temptype = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        // build up referennce resources
                        if (temptype == null)
                        {
                            // find in resource template
                            var resourcetype = this._resourcetypes.FirstOrDefault(res => res.Name.Contains(kindName) && (res.GetProperty("Name")?.GetValue(Activator.CreateInstance(res), null) as string) == kindName)
                                ?? this._resourcetypes.FirstOrDefault(res => res.Name.Contains(kindName));
                            // The search first wants a template class whose name contains kindName
                            // and whose Name property equals it, creating an instance of each
                            // candidate to read Name. Failing that, it takes the first class whose
                            // name merely contains kindName. For kindName "Order", both
                            // OrderDTOResource and OrderLineDTOResource contain it, and the first
                            // pass picks the one whose Name is "Order".
                            if (resourcetype != null)
                            {
                                // build up primary key resource
                                object newresource = Activator.CreateInstance(resourcetype);
                                DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.BuildSingleResources: Dive deeper to build childresource '{0}'.", newresource.GetType().GetProperty("PluralName").GetValue(newresource, null)));
                                // The recursive call adds the child resource, its own references
                                // and any user-field properties it has to the same schema, using
                                // the same mandant.
                                this.BuildSingleResources(newresource, schema,mandant);
                                DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.BuildSingleResources: building childresource '{0}' finished.", newresource.GetType().GetProperty("PluralName").GetValue(newresource, null)) + string.Format(" Now build master resource '{0}' properties.", resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));
                            }
                            // no one exists throw special exception
                            else
                            {
                                // A referenced kind with no template at all stops the whole build
                                // with this exception.
                                throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                            }
                        }

                        // after lookup or add resource build up the type definition for the resource list property
                        favAttribute = propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true)[0] as Helper.Attrib.PropertyDefinitionAttribute;
                        PropertyDefinition buildPropertyDefinition = new PropertyDefinition()
                        {
                            Name = propInfo.Name,
                            Label = propInfo.Name
                        };

                        // The list type is looked up again after the recursive build. If it is
                        // still absent, Type and TypeName stay unset and the property is added
                        // without a type.
                        temptype = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        if (temptype != null)
                        {
                            buildPropertyDefinition.Type = temptype;
                        }

                        if (buildPropertyDefinition.Type != null)
                        {
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }

                        if (favAttribute != null)
                        {
                            buildPropertyDefinition.CanSort = favAttribute.CanSort;
                            buildPropertyDefinition.CanFilter = favAttribute.CanFilter;
                            buildPropertyDefinition.CanPut = favAttribute.CanPut;
                            buildPropertyDefinition.CanPost = favAttribute.CanPost;
                            buildPropertyDefinition.CanGet = favAttribute.CanGet;
                            buildPropertyDefinition.CanGroup = favAttribute.CanGroup;
                            buildPropertyDefinition.CanDelete = favAttribute.CanDelete;
                            buildPropertyDefinition.IsCollection = favAttribute.IsCollection;
                            buildPropertyDefinition.IsNillable = favAttribute.IsNillable;
                            buildPropertyDefinition.IsReadOnly = favAttribute.IsReadOnly;

                            if (!string.IsNullOrWhiteSpace(favAttribute.Label))
                            {
                                buildPropertyDefinition.Label = favAttribute.Label;
                            }

                            if (favAttribute.HasRelationship)
                            {
                                buildPropertyDefinition.Relationship = (Relationship)favAttribute.Relationship;
                            }

                            // As for services, a Guid property gets 36 characters; otherwise
                            // MaxLength comes from the attribute only when IsSetMaxLength is set.
                            if (propInfo.PropertyType == typeof(Guid))
                            {
                                buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                            }
                            else if (favAttribute.IsSetMaxLength)
                            {
                                buildPropertyDefinition.MaxLength = favAttribute.MaxLength.Value;
                            }
                        }

                        resource.Properties.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.BuildSingleResources: property '{0}' added successfully.", buildPropertyDefinition.Name));

                    }
                    else
                    {
                        // Plain branch: a qualifying property typed PropertyDefinition but lacking
                        // the attribute is skipped.
                        var favAttribute = propInfo.GetCustomAttributes(typeof(Helper.Attrib.PropertyDefinitionAttribute), true).FirstOrDefault() as Helper.Attrib.PropertyDefinitionAttribute;
                        if (favAttribute == null)
                            continue;

                        PropertyDefinition buildPropertyDefinition = new PropertyDefinition()
                        {
                            Name = propInfo.Name,
                            Label = propInfo.Name
                        };

                        // The type mapping here goes further than ResolvePropertyDefinition's.
                        // byte and byte? become Int32, byte[] becomes binary, Guid and Guid?
                        // become string, and other nullables use their underlying type.
                        if (propInfo.PropertyType == typeof(Guid) || propInfo.PropertyType == typeof(Guid?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (propInfo.PropertyType == typeof(byte) || propInfo.PropertyType == typeof(byte?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicInt32Type;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if(propInfo.PropertyType == typeof(byte[]))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicBinaryType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            buildPropertyDefinition.Type = BasicType.FromType(Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType);
                            buildPropertyDefinition.TypeName = BasicType.FromType(Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType).Name;
                        }

                        // Unlike the kind branch, plain properties also take IsMandatory and
                        // IsUniqueKey from the attribute.
                        buildPropertyDefinition.CanSort = favAttribute.CanSort;
                        buildPropertyDefinition.CanFilter = favAttribute.CanFilter;
                        buildPropertyDefinition.CanPut = favAttribute.CanPut;
                        buildPropertyDefinition.CanPost = favAttribute.CanPost;
                        buildPropertyDefinition.CanGet = favAttribute.CanGet;
                        buildPropertyDefinition.CanGroup = favAttribute.CanGroup;
                        buildPropertyDefinition.CanDelete = favAttribute.CanDelete;
                        buildPropertyDefinition.IsCollection = favAttribute.IsCollection;
                        buildPropertyDefinition.IsMandatory = favAttribute.IsMandatory;
                        buildPropertyDefinition.IsUniqueKey = favAttribute.IsUniqueKey;
                        buildPropertyDefinition.IsNillable = favAttribute.IsNillable;
                        buildPropertyDefinition.IsReadOnly = favAttribute.IsReadOnly;

                        if (!string.IsNullOrWhiteSpace(favAttribute.Label))
                        {
                            buildPropertyDefinition.Label = favAttribute.Label;
                        }

                        if (favAttribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship)favAttribute.Relationship;
                        }

                        // Only non-nullable Guid receives the 36-character MaxLength. Otherwise
                        // MaxLength comes from the attribute when IsSetMaxLength is set.
                        if (propInfo.PropertyType == typeof(Guid))
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else if (favAttribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = favAttribute.MaxLength.Value;
                        }

                        resource.Properties.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.BuildSingleResources: property '{0}' added successfully.", buildPropertyDefinition.Name));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a property for each unlocked USER_ column of the table named by the template's
        /// UserFieldsSourceAttribute, using two queries through the mandant's main device. Any
        /// failure is rethrown as InvalidOperationException with the original as its inner
        /// exception.
        /// </summary>
        private void BuildUserFieldResourceProperties(object resourceInstance, ResourceDefinition resourcedef,Mandant mandant)
        {

            GenericRowSet tempSet = new GenericRowSet();
            GenericRowSetAdapter tempadapter = new GenericRowSetAdapter(mandant.MainDevice);

            // prüfe ob vornherein prüfen ob im resource vorhanden oder locked
            var favAttribute = resourceInstance.GetType().GetCustomAttributes(typeof(Helper.Attrib.UserFieldsSourceAttribute), true).FirstOrDefault() as Helper.Attrib.UserFieldsSourceAttribute;

            try
            {
                // The first query reads the names of locked user fields from USysClassFields, for
                // the class that ResolveUserfieldClass maps the table to. Only rows whose Locked
                // value is -1 are returned, and those fields are excluded below.
                var lockedCmd = $"Select Field from USysClassFields With(readUncommitted) Where Locked=-1 and Class='{ResolveUserfieldClass(favAttribute.SourceTablename)}'";
                tempadapter.Fill(tempSet, lockedCmd);

                // GetString(0) takes the single Field column of each row, giving a plain list of
                // locked field names.
                var lockeduserfields = tempSet.Rows.Select(row => row.GetString(0)).ToList();

                // A fresh adapter and row set are used so that the column list read next holds
                // only the second query's columns, not the first query's Field column.
                tempadapter = new GenericRowSetAdapter(mandant.MainDevice);

                tempSet = new GenericRowSet();

                // select user_ fields from executed query
                var cmd = $"Select Top(0) * from {favAttribute.SourceTablename} With(readUncommitted)";

                // Top(0) returns no rows, so this query yields only the table's column metadata,
                // which is all the loop needs.
                tempadapter.Fill(tempSet, cmd);

                // A column qualifies when its name starts with "USER_" under the current culture's
                // comparison and matches no locked field exactly. Columns are processed in name
                // order, so properties are appended alphabetically.
                foreach (var column in tempSet.Columns.Where(col => col.Name.StartsWith("USER_", StringComparison.CurrentCulture) && lockeduserfields.All(locked => locked != col.Name)).OrderBy(col => col.Name).ToList())
                {
                    DevInternalLogger.LogVerbose(() => $"SISOLSageCRMBelegServices.ServiceFactory.BuildUserFieldResourceProperties: Build up property '{column.Name}' .");

                    // only add new columns
                    if (!resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        // Only names not already among the resource's properties are added,
                        // compared with case-sensitive Equals. Key columns get IsUniqueKey, and
                        // both key and read-only columns get CanPut false.
                        PropertyDefinition propdef = new PropertyDefinition
                        {
                            CanGet = true,
                            CanPut = !column.IsPrimaryKey && !column.IsReadOnly,
                            IsReadOnly = column.IsReadOnly,
                            IsUniqueKey = column.IsPrimaryKey,
                            Label = column.Name,
                            Name = column.Name,
                            IsNillable = column.AllowDBNull

                        };
                        // Int16 columns go through OlDataTableHelper.CheckColumnForKhkBooleanType,
                        // and the type it returns for this base table and column decides the basic
                        // type.
                        if (column.DataType == typeof(Int16))
                        {
                            propdef.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                            propdef.TypeName = propdef.Type.Name;
                            TypeValueHelper.GetDefaultValue(typeof(bool));
                        }
                        else if (column.DataType == typeof(Guid))
                        {
                            // Guid columns are exposed as strings, as template properties are.
                            propdef.Type = BasicType.BasicStringType;
                            propdef.TypeName = propdef.Type.Name;
                            TypeValueHelper.GetDefaultValue(typeof(string));
                        }
                        else
                        {
                            propdef.Type = BasicType.FromType(column.DataType);
                            propdef.TypeName = BasicType.FromType(column.DataType).Name;
                            TypeValueHelper.GetDefaultValue(column.DataType);
                        }
                        
                        // Every user field can be posted and filtered but not sorted, whatever the
                        // column metadata says.
                        propdef.CanPost = true;
                        propdef.CanFilter = true;
                        propdef.CanSort = false;
                        // Guid columns get 36 characters; all other columns take the MaxLength
                        // reported for the column.
                        propdef.MaxLength = column.DataType == typeof(Guid) ? Guid.NewGuid().ToString().Length : column.MaxLength;

                        resourcedef.Properties.Add(propdef);

                        DevInternalLogger.LogVerbose(() => string.Format("SISOLSageCRMBelegServices.ServiceFactory.BuildUserFieldResourceProperties: property '{0}' added successfully.", column.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                // The caught exception is kept as the inner exception, so the failing query or
                // column conversion stays visible to the caller.
                throw new InvalidOperationException("Error in BuildUserFieldResourceProperties", ex);
            }
        }
        /// <summary>
        /// Maps the four listed table names to the class names used in the USysClassFields query.
        /// Any other table name returns string.Empty.
        /// </summary>
        private static string ResolveUserfieldClass(string tablename)
        {
            string tname = string.Empty;

            switch (tablename)
            {
                case "KHKVKBelege":
                    tname = "VKBeleg";
                    break;
                case "KHKVKBelegePositionen":
                    tname = "VKBelegPosition";
                    break;
                case "KHKEKBelege":
                    tname = "EKBeleg";
                    break;
                case "KHKEKBelegePositionen":
                    tname = "EKBelegPosition";
                    break;
            }

            return tname;
        }
        #endregion




    }
}
