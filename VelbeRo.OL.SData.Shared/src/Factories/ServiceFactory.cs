/*
 * Turns classes in a contract assembly into resource and service definitions on a
 * SchemaDefinition, using reflection and attributes to describe each property. StartBuildAll is
 * the entry point. It first fills per-assembly catalogs of concrete marker-interface classes when
 * they are missing or empty. It then builds every resource class whose full name ends in
 * DTOResource, and after that every service class, skipping names the schema already holds.
 * Resources come first because a service DTO property that points at a resource looks up that
 * resource's list type in the schema and throws if it is absent. A resource takes its properties
 * either from PropertyDefinitionAttribute-marked members, building referenced child resources on
 * demand, or, when it names a user-field source table, from that table's USER_ columns read
 * through the mandant's database device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.Attributes;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using ColumnInfo = Sagede.OfficeLine.Data.Schema.ColumnInfo;

namespace VelbeRo.OL.SData.Shared.Factories
{
    /// <summary>
    /// ServiceFactory pattern
    /// </summary>
    public class ServiceFactory : SingletonBase<ServiceFactory>
    {
        /// <summary>
        /// Service classes per assembly simple name: the concrete classes implementing
        /// IServiceMarker. The stored value is a deferred LINQ query over the assembly's types, so
        /// it is evaluated again each time it is enumerated.
        /// </summary>
        private IDictionary<string, IEnumerable<Type>> _assembliesTypes;
        /// <summary>
        /// Resource classes per assembly simple name: the concrete classes implementing
        /// IServiceResourceMarker, stored as a deferred query like the service catalog.
        /// </summary>
        private IDictionary<string, IEnumerable<Type>> _assembliesResourceTypes;
        /// <summary>
        /// Per assembly simple name, an inner string-to-string map; BuildResourceCatalog replaces
        /// it with a new empty concurrent map every time it runs.
        /// </summary>
        private IDictionary<string, IDictionary<string, string>> _assembliesUserTableTanColumnCatalog;

        #region constructor

        /// <summary>
        /// Creates the three catalogs as concurrent dictionaries keyed by assembly simple name; a
        /// catalog that is already set is left in place.
        /// </summary>
        private ServiceFactory()
        {
            if (_assembliesTypes == null)
            {
                _assembliesTypes = new ConcurrentDictionary<string, IEnumerable<Type>>();
            }

            if (_assembliesResourceTypes == null)
            {
                _assembliesResourceTypes = new ConcurrentDictionary<string, IEnumerable<Type>>();
            }

            if (_assembliesUserTableTanColumnCatalog == null)
            {
                _assembliesUserTableTanColumnCatalog =
                    new ConcurrentDictionary<string, IDictionary<string, string>>();
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Records every concrete class in the assembly that implements IServiceMarker under the
        /// assembly's simple name, overwriting any earlier entry. A null assembly is logged and
        /// rejected with ArgumentNullException before anything is stored.
        /// </summary>
        private void BuildServiceCatalog(Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(string.Format("{0}.BuildServiceCatalog: masterSdataContractAssembly is null.",
                    GetType().Name));
                throw new ArgumentNullException(nameof(masterSdataContractAssembly),
                    @"masterSdataContractAssembly is null.");
            }

            var assemblyName = masterSdataContractAssembly.GetName().Name;

            var serviceMarkerType = typeof (IServiceMarker);
            // Interfaces and abstract classes are excluded because each match is later created
            // with Activator.CreateInstance, which needs a concrete class with a public
            // parameterless constructor. GetTypes throws ReflectionTypeLoadException if some type
            // in the assembly cannot be loaded.
            var serviceClasses = masterSdataContractAssembly.GetTypes().Where(
                p => serviceMarkerType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);

            // The Where is not materialised here; the query runs whenever the stored sequence is
            // enumerated, as in StartBuildAll's Any and ToList calls.
            _assembliesTypes[assemblyName] = serviceClasses;
        }

        /// <summary>
        /// Resource counterpart of BuildServiceCatalog: stores the concrete IServiceResourceMarker
        /// classes under the assembly's simple name, after resetting that assembly's column
        /// catalog.
        /// </summary>
        private void BuildResourceCatalog(Assembly masterSdataContractAssembly)
        {
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(string.Format("{0}.BuildResourceCatalog: masterSdataContractAssembly is null.",
                    GetType().Name));
                throw new ArgumentNullException(nameof(masterSdataContractAssembly),
                    @"masterSdataContractAssembly is null.");
            }

            var assemblyName = masterSdataContractAssembly.GetName().Name;
            // This also creates an empty column catalog for the assembly, replacing any existing
            // entry for the same assembly name.
            _assembliesUserTableTanColumnCatalog[assemblyName] =
                new ConcurrentDictionary<string, string>();

            //Build ResourceMarker classes
            var resourceMarkerType = typeof (IServiceResourceMarker);
            var resourceClasses = masterSdataContractAssembly.GetTypes().Where(
                p => resourceMarkerType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);

            _assembliesResourceTypes[assemblyName] = resourceClasses;
        }

        /// <summary>
        /// Start the build process for services and resources
        /// The ready to use resources and services are provided as <see cref="SchemaDefinition.ServiceDefinitions" /> on the
        /// SchemaDefinition object.
        /// </summary>
        /// <param name="schema">SchemaDefinition</param>
        /// <param name="mandant">Active OL mandant</param>
        /// <param name="masterSdataContractAssembly">The assembly class where your service classes are placed.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant, Assembly masterSdataContractAssembly)
        {
            // A null assembly is rejected here, before the name lookup, so neither catalog builder
            // is reached with null from this method.
            if (masterSdataContractAssembly == null)
            {
                DevInternalLogger.LogError(string.Format("{0}.StartBuildAll: masterSdataContractAssembly is null.",
                    GetType().Name));
                throw new ArgumentNullException(nameof(masterSdataContractAssembly),
                    @"masterSdataContractAssembly is null.");
            }

            // The simple name, without version or culture, is the catalog key, so two loaded
            // assemblies that share a simple name share one catalog entry.
            var assemblyName = masterSdataContractAssembly.GetName().Name;

            //try to find some resources
            if (!_assembliesResourceTypes.ContainsKey(assemblyName) || _assembliesResourceTypes[assemblyName] == null ||
                !_assembliesResourceTypes[assemblyName].Any())
            {
                //try to build catalog data
                BuildResourceCatalog(masterSdataContractAssembly);
            }

            //Build ServiceMarker classes
            if (!_assembliesTypes.ContainsKey(assemblyName) || _assembliesTypes[assemblyName] == null ||
                !_assembliesTypes[assemblyName].Any())
            {
                //try to build catalog data
                BuildServiceCatalog(masterSdataContractAssembly);
            }

            // By this point both catalogs hold an entry for the assembly, because a missing, null
            // or empty entry was rebuilt just above. An assembly with no resource classes
            // therefore has its catalog rebuilt on every call, and this loop then does nothing.
            var resourceClasses = _assembliesResourceTypes[assemblyName].ToList();
            foreach (var resource in resourceClasses)
            {
                // Each resource class is instantiated before the name filter, so every class in
                // the catalog needs a public parameterless constructor, even one that is then
                // skipped.
                object resourceInstance = Activator.CreateInstance(resource);
                // Only classes whose full name ends in DTOResource are built, and the match uses
                // the current culture. A resource is skipped when the schema already has a type
                // named after its Name property plus --list. For example, a resource with Name
                // Order is skipped once Order--list exists. The same check skips a resource that
                // an earlier one already built as a child, provided its list type was registered.
                if (resource.FullName.EndsWith(@"DTOResource", StringComparison.CurrentCulture))
                    if (schema.Types.FirstOrDefault(t => t.Name == (resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null) as string) + "--list") == null)
                    {
                        // Any failure is rethrown as a plain Exception that keeps the original as
                        // InnerException. This stops the whole build, so no services are processed
                        // after a failed resource.
                        try
                        {
                            BuildSingleResources(resourceInstance, schema, mandant, resourceClasses);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("{0}.BuildSingleResource: Building the resources failed.",
                                GetType().Name), ex);
                        }
                    }
            }

            // Services are built only after all resources, because a service DTO property with a
            // kind relationship requires the referenced resource's --list type to exist already.
            var serviceClasses = _assembliesTypes[assemblyName].ToList();
            foreach (var service in serviceClasses)
            {
                object serviceInstance = Activator.CreateInstance(service);

                // A service whose Name matches an existing service definition is skipped, so
                // calling StartBuildAll again for the same schema does not create a second
                // definition for that service.
                if (
                    schema.ServiceDefinitions.FirstOrDefault(
                        t => t.Name == serviceInstance.GetType().GetProperty("Name").GetValue(serviceInstance, null) as string) != null)
                    continue;

                // Service failures are wrapped the same way as resource failures and stop the
                // loop.
                try
                {
                    BuildService(serviceInstance, schema, serviceClasses, masterSdataContractAssembly);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}.BuildService: Building the resources failed.",
                        GetType().Name), ex);
                }
            }
        }

        /// <summary>
        /// Method builds a service instance in a dynamic context.
        /// </summary>
        /// <param name="serviceInstance"></param>
        /// <param name="schema">The schema definition from where your serice is adding to.</param>
        /// <param name="types">All the service classes to seek for the relation object (request/response dto object).</param>
        /// <param name="masterSdataContractAssembly">Your master assembly with all your class models.</param>
        private bool BuildService(object serviceInstance, SchemaDefinition schema, IList<Type> types, Assembly masterSdataContractAssembly)
        {
            DevInternalLogger.LogVerbose(
                () =>
                    string.Format("{0}: build service '{1}'.", GetType().Name,
                        serviceInstance.GetType()
                            .GetProperty("Name")
                            .GetValue(serviceInstance, null)));

            // Properties of type PropertyDefinition are left out; every other public property of
            // the service class is a candidate for copying onto the new definition.
            var serviceProps = ((Type) serviceInstance.GetType()).GetProperties().Where(p => p.PropertyType != typeof (PropertyDefinition)).ToList();

            // The service class must expose a readable Name property with a non-null value, since
            // its ToString result becomes the definition's name.
            var def = schema.CreateServiceDefinition(serviceInstance.GetType().GetProperty("Name").GetValue(serviceInstance, null).ToString());

            foreach (var serviceProp in serviceProps)
            {
                // Name is consumed above, and the two PropertyDefinitions properties are resolved
                // through a DTO lookup instead of being copied. Every other property is copied by
                // matching name onto the definition, when the definition has a writable property
                // of that name.
                if (serviceProp.Name != "Name" && serviceProp.Name != "RequestPropertyDefinitions" &&
                    serviceProp.Name != "ResponsePropertyDefinitions")
                {
                    // PropertyInfo.SetValue throws ArgumentException when the service's value is
                    // not assignable to the definition property's type.
                    var defProp = ((object)def).GetType().GetProperty(serviceProp.Name);
                    if (defProp != null && defProp.CanWrite)
                    {
                        //now set the value there
                        defProp.SetValue(def, serviceInstance.GetType().GetProperty(serviceProp.Name).GetValue(serviceInstance, null));
                    }
                    else
                    {
                        // Properties without a writable counterpart are only logged; they are not
                        // treated as errors.
                        DevInternalLogger.LogInformation(string.Format("{0}: Property '{1}' not supported by target object",
                            GetType().Name, serviceProp.Name));
                    }
                }
                else
                {
                    if (serviceProp.Name == "RequestPropertyDefinitions")
                    {
                        // Request properties come from a class in the contract assembly named
                        // after the service class's type name, not its Name property, plus
                        // RequestDTO. For example, type GetStock looks for GetStockRequestDTO. The
                        // presence of a RequestPropertyDefinitions property on the service
                        // triggers the lookup; its value is not read.
                        def.RequestType.Properties = ResolvePropertyDefinition(serviceInstance.GetType().Name + "RequestDTO", schema, masterSdataContractAssembly);
                    }
                    else if (serviceProp.Name == "ResponsePropertyDefinitions")
                    {
                        // Same lookup for responses, using the type name plus ResponseDTO.
                        def.ResponseType.Properties = ResolvePropertyDefinition(serviceInstance.GetType().Name + "ResponseDTO", schema, masterSdataContractAssembly);
                    }
                }
            }
            
            // Always returns true; errors surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Collects PropertyDefinitions from every concrete class in the assembly whose simple name
        /// equals searchforTypeName, and returns an empty collection when there is none. Unlike
        /// BuildSingleResources, it never builds a missing referenced resource; it throws instead.
        /// </summary>
        private PropertyDefinitionCollection ResolvePropertyDefinition(string searchforTypeName, SchemaDefinition schema, Assembly masterSdataContractAssembly)
        {
            var result = new PropertyDefinitionCollection();

            foreach (var resourcedefType in
                             masterSdataContractAssembly.GetTypes().Where(
                                 p => p.Name == searchforTypeName && p.IsClass && !p.IsAbstract))
            {
                // By C# precedence the filter reads A || (B && C). PropertyDefinition-typed
                // properties always pass, and other properties pass when they carry
                // PropertyDefinitionAttribute and lack InternalPropertyAttribute. Passing
                // properties that have no attribute are dropped later by the null check.
                // Activator.CreateInstance needs a public parameterless constructor on the DTO
                // class.
                foreach (var prop in Activator.CreateInstance(resourcedefType).GetType().GetProperties().Where(prop => prop.PropertyType == typeof (PropertyDefinition) || prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true).Length != 0
                    && prop.GetCustomAttributes(typeof (InternalPropertyAttribute), true).Length == 0))
                {
                    // The kind check reads only directly declared attributes, while the values
                    // below are read with inherited ones included. A property qualifies when any
                    // directly declared PropertyDefinitionAttribute has HasKindRelationship set.
                    if (prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), false).Any(a => ((PropertyDefinitionAttribute) a).HasKindRelationship))
                    {
                            var kindName = ((PropertyDefinitionAttribute) prop.GetCustomAttributes(
                                typeof (PropertyDefinitionAttribute),
                                true)[0]).ResourceName;

                            // The referenced resource must already be in the schema as
                            // ResourceName plus --list. For example, ResourceName Article needs
                            // Article--list; otherwise InvalidOperationException stops the build.
                            var kind = schema.Types.FirstOrDefault(t => t.Name == kindName + @"--list");
                            if (kind == null)
                            {
                                throw new InvalidOperationException("ServiceResourcenvorlagen class nicht gefunden: " + kindName);
                            }

                            var attribute =
                                prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), true)[0] as
                                    PropertyDefinitionAttribute;

                            var buildPropertyDefinition = new PropertyDefinition
                            {
                                Name = prop.Name,
                                Label = prop.Name
                            };

                            // Kind cannot be null at this point because of the throw above, so
                            // Type and TypeName become the list type and its name.
                            kind = schema.Types.FirstOrDefault(t => t.Name == kindName + @"--list");
                            if (kind != null)
                                buildPropertyDefinition.Type = kind;

                            if (buildPropertyDefinition.Type != null)
                                buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;

                            // The capability and shape flags are copied directly from the
                            // attribute.
                            buildPropertyDefinition.CanSort = attribute.CanSort;
                            buildPropertyDefinition.CanFilter = attribute.CanFilter;

                            buildPropertyDefinition.CanPut = attribute.CanPut;
                            buildPropertyDefinition.CanPost = attribute.CanPost;
                            buildPropertyDefinition.CanGet = attribute.CanGet;
                            buildPropertyDefinition.CanGroup = attribute.CanGroup;
                            buildPropertyDefinition.CanDelete = attribute.CanDelete;

                            buildPropertyDefinition.IsCollection = attribute.IsCollection;
                            buildPropertyDefinition.IsNillable = attribute.IsNillable;

                            buildPropertyDefinition.IsReadOnly = attribute.IsReadOnly;

                            // The attribute's label replaces the default label, which is the
                            // property name, only when it contains visible characters.
                            if (!string.IsNullOrWhiteSpace(attribute.Label))
                            {
                                buildPropertyDefinition.Label = attribute.Label;
                            }

                            // Relationship is set only when the attribute flags one, by casting
                            // the attribute's value to Relationship.
                            if (attribute.HasRelationship)
                            {
                                buildPropertyDefinition.Relationship = (Relationship) attribute.Relationship;
                            }

                            // A non-nullable Guid gets MaxLength 36, the length of a Guid's
                            // default string form: 32 hex digits plus four hyphens. Other types
                            // use the attribute's MaxLength only when IsSetMaxLength is true;
                            // otherwise MaxLength keeps its default.
                            if (prop.PropertyType == typeof (Guid))
                            {
                                buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                            }
                            else if (attribute.IsSetMaxLength)
                            {
                                buildPropertyDefinition.MaxLength = attribute.MaxLength;
                            }

                            // The property is added to the collection that this method returns.
                            result.Add(buildPropertyDefinition);
                            DevInternalLogger.LogVerbose(
                                () =>
                                    string.Format("{0}.ResolvePropertyDefinition: property '{1}' added successfully.",
                                        GetType().Name, buildPropertyDefinition.Name));
                    }
                    else
                    {
                        // The attribute can be absent for PropertyDefinition-typed properties that
                        // the filter let through; the continue below skips those.
                        var attribute = prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), true).FirstOrDefault() as
                            PropertyDefinitionAttribute;
                        if (attribute == null)
                            continue;

                        var buildPropertyDefinition = new PropertyDefinition
                        {
                            Name = prop.Name,
                            Label = prop.Name
                        };

                        // Type mapping: Guid and Guid? become strings. Byte, byte? and
                        // HttpStatusCode become Int32, and byte[] becomes binary. Any other type
                        // is mapped by BasicType.FromType on the underlying type of a nullable, so
                        // int? maps as int.
                        if (prop.PropertyType == typeof (Guid) || prop.PropertyType == typeof (Guid?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof (byte) || prop.PropertyType == typeof (byte?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicInt32Type;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof (byte[]))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicBinaryType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof (HttpStatusCode))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicInt32Type;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            // Nullable.GetUnderlyingType returns null for non-nullable types, so
                            // the ?? falls back to the declared type.
                            buildPropertyDefinition.Type = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                            buildPropertyDefinition.TypeName =
                                BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType).Name;
                        }

                        buildPropertyDefinition.CanSort = attribute.CanSort;
                        buildPropertyDefinition.CanFilter = attribute.CanFilter;

                        buildPropertyDefinition.CanPut = attribute.CanPut;
                        buildPropertyDefinition.CanPost = attribute.CanPost;
                        buildPropertyDefinition.CanGet = attribute.CanGet;
                        buildPropertyDefinition.CanGroup = attribute.CanGroup;
                        buildPropertyDefinition.CanDelete = attribute.CanDelete;

                        buildPropertyDefinition.IsCollection = attribute.IsCollection;
                        // Only this plain-property branch sets IsMandatory and IsUniqueKey from
                        // the attribute.
                        buildPropertyDefinition.IsMandatory = attribute.IsMandatory;
                        buildPropertyDefinition.IsUniqueKey = attribute.IsUniqueKey;
                        buildPropertyDefinition.IsNillable = attribute.IsNillable;

                        buildPropertyDefinition.IsReadOnly = attribute.IsReadOnly;

                        if (!string.IsNullOrWhiteSpace(attribute.Label))
                        {
                            buildPropertyDefinition.Label = attribute.Label;
                        }

                        if (attribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship) attribute.Relationship;
                        }

                        // The fixed length of 36 applies only to typeof(Guid). A Guid? property
                        // goes to the IsSetMaxLength check instead.
                        if (prop.PropertyType == typeof (Guid))
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else if (attribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = attribute.MaxLength;
                        }

                        result.Add(buildPropertyDefinition);
                        DevInternalLogger.LogVerbose(
                            () =>
                                string.Format("{0}.ResolvePropertyDefinition: property '{1}' added successfully.",
                                    GetType().Name, buildPropertyDefinition.Name));
                    }
                }
            }

            // Properties appear in the order the reflection filter yields them, concatenated over
            // every matching class.
            return result;
        }

        /// <summary>
        /// Creates one resource definition from a resource instance and fills in its properties. It
        /// recurses when a kind-related property names a resource whose list type is not yet in the
        /// schema. resourceTypes is the pool searched for such child resources. Always returns
        /// true; failures are thrown.
        /// </summary>
        private bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant, IEnumerable<Type> resourceTypes)
        {
            DevInternalLogger.LogVerbose(
                () =>
                    string.Format("{0}.BuildSingleResources: build resource '{1}'.", GetType().Name,
                        resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));

            // UserFieldsSourceAttribute, including an inherited one, decides below whether
            // properties come from attributes or from database columns.
            var userfields =
                (UserFieldsSourceAttribute)
                    ((Type) resourceInstance.GetType()).GetCustomAttributes(
                            typeof (UserFieldsSourceAttribute), true)
                        .FirstOrDefault();

            // Plain properties are those that are not PropertyDefinition-typed and carry neither
            // PropertyDefinitionAttribute nor InternalPropertyAttribute. They hold resource-level
            // settings, which are copied by name onto the definition.
            var resProps =
                ((Type) resourceInstance.GetType()).GetProperties().Where(
                    p =>
                        p.PropertyType != typeof (PropertyDefinition)
                        && p.GetCustomAttributes(typeof (PropertyDefinitionAttribute), true).Length == 0
                        && p.GetCustomAttributes(typeof (InternalPropertyAttribute), true).Length == 0).ToList();

            ResourceDefinition def;
            try
            {
                // Name, PluralName and CreateList must exist on the class. Name and PluralName
                // must be non-null for ToString, and a null CreateList converts to false.
                def = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(),
                    resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(), Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(string.Format("{0}.BuildSingleResources with resource '{1}' failed. {2}",
                    GetType().Name, resourceInstance.GetType()
                        .GetProperty("Name")
                        .GetValue(resourceInstance, null), ex));
                // The failure is logged with the resource name, and the original exception is
                // rethrown unchanged, keeping its stack trace.
                throw;
            }

            foreach (var resProp in resProps)
            {
                // The three constructor arguments are excluded from copying. Every other plain
                // property is written to a writable property of the same name on the definition,
                // or logged as unsupported.
                if (resProp.Name != "Name" && resProp.Name != "PluralName" && resProp.Name != "CreateList")
                {
                    var defProp = ((object)def).GetType().GetProperty(resProp.Name);
                    if (defProp != null && defProp.CanWrite)
                    {
                        //now set the value there
                        defProp.SetValue(def,
                            resourceInstance.GetType()
                                .GetProperty(resProp.Name)
                                .GetValue(resourceInstance, null));
                    }
                    else
                    {
                        DevInternalLogger.LogInformation(string.Format("{0}: Property '{1}' not supported by target object",
                            GetType().Name, resProp.Name));
                    }
                }
                // After the copy, a Label that is null, empty or whitespace is replaced by the
                // Name value. For example, Name Customer with a blank Label ends with Label
                // Customer. This runs after the copy so that the fallback is not overwritten, and
                // it applies only when Label is among the plain properties.
                if (resProp.Name.Equals("Label") && string.IsNullOrWhiteSpace(Convert.ToString(resourceInstance.GetType().GetProperty(resProp.Name).GetValue(resourceInstance, null))))
                {
                    var defProp = ((object)def).GetType().GetProperty("Label");
                    if (defProp != null && defProp.CanWrite)
                    {
                        defProp.SetValue(def, resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null));
                    }
                }
            }

            // Without a source table name, properties come from attributes on the class. With one,
            // they come from the table's user columns, and the attribute path below is not taken.
            if ((userfields == null) || string.IsNullOrWhiteSpace(userfields.SourceTablename))
            {
                // The filter is the same as in ResolvePropertyDefinition: PropertyDefinition-typed
                // properties always pass, and others need PropertyDefinitionAttribute without
                // InternalPropertyAttribute.
                foreach (
                    var prop in
                        ((Type) resourceInstance.GetType()).GetProperties().Where(
                            prop =>
                                prop.PropertyType == typeof (PropertyDefinition) ||
                                prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), true).Length != 0 &&
                                prop.GetCustomAttributes(typeof (InternalPropertyAttribute), true).Length == 0))
                {
                    if (prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), false)
                        .Any(a => ((PropertyDefinitionAttribute) a).HasKindRelationship))
                    {
                        var kindName = 
                            ((PropertyDefinitionAttribute)
                                prop.GetCustomAttributes(
                                    typeof (PropertyDefinitionAttribute),
                                    true)[0]).ResourceName;

                        // If the referenced list type is missing, the child resource is built
                        // first and the lookup is repeated further down.
                        var kind = schema.Types.FirstOrDefault(t => t.Name == kindName + @"--list");
                        if (kind == null)
                        {
                            // The child class is found by removing RequestDTO, ResponseDTO and
                            // then DTO from each candidate's type name and comparing the result
                            // with ResourceName. For example, OrderDTO becomes Order. Replace
                            // removes every occurrence, not only a suffix, and the first match in
                            // resourceTypes order wins.
                            var childresource =
                                resourceTypes.FirstOrDefault(
                                    res =>
                                        res.Name.Replace(@"RequestDTO", "").Replace(@"ResponseDTO", "")
                                            .Replace(@"DTO", "")
                                            .Equals(kindName));
                            if (childresource != null)
                            {
                                // The child is built with the same schema, mandant and type pool.
                                // A child that itself references missing resources recurses
                                // further before this parent continues.
                                object newresourceInstance = Activator.CreateInstance(childresource);

                                DevInternalLogger.LogVerbose(() =>
                                    string.Format(
                                        "{0}.BuildSingleResources: Dive deeper to build childresource '{1}' of parent '{2}'.",
                                        GetType().Name,
                                        newresourceInstance.GetType().GetProperty("PluralName").GetValue(
                                            newresourceInstance, null),
                                        resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null)));

                                BuildSingleResources(newresourceInstance, schema, mandant, resourceTypes);

                                DevInternalLogger.LogVerbose(() =>
                                    string.Format(
                                        "{0}.BuildSingleResources: building childresource '{1}' finished. Now build master resource '{2}' properties.",
                                        GetType().Name,
                                        newresourceInstance.GetType().GetProperty("PluralName").GetValue(
                                            newresourceInstance, null),
                                        resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)));

                            }
                            else
                            {
                                // When no candidate class name matches, the build stops with
                                // InvalidOperationException.
                                throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                            }
                        }

                        var attribute =
                            prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), true)[0] as
                                PropertyDefinitionAttribute;

                        var buildPropertyDefinition = new PropertyDefinition
                        {
                            Name = prop.Name,
                            Label = prop.Name
                        };

                        // The lookup is repeated after a possible recursive build, so a list type
                        // registered by the child is picked up. If it is still missing, Type and
                        // TypeName stay unset and nothing is thrown.
                        kind = schema.Types.FirstOrDefault(t => t.Name == kindName + @"--list");
                        if (kind != null)
                            buildPropertyDefinition.Type = kind;

                        if (buildPropertyDefinition.Type != null)
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;


                        buildPropertyDefinition.CanSort = attribute.CanSort;
                        buildPropertyDefinition.CanFilter = attribute.CanFilter;

                        buildPropertyDefinition.CanPut = attribute.CanPut;
                        buildPropertyDefinition.CanPost = attribute.CanPost;
                        buildPropertyDefinition.CanGet = attribute.CanGet;
                        buildPropertyDefinition.CanGroup = attribute.CanGroup;
                        buildPropertyDefinition.CanDelete = attribute.CanDelete;

                        buildPropertyDefinition.IsCollection = attribute.IsCollection;
                        buildPropertyDefinition.IsNillable = attribute.IsNillable;

                        buildPropertyDefinition.IsReadOnly = attribute.IsReadOnly;

                        if (!string.IsNullOrWhiteSpace(attribute.Label))
                        {
                            buildPropertyDefinition.Label = attribute.Label;
                        }

                        if (attribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship) attribute.Relationship;
                        }

                        // Max length follows the same rule as elsewhere: 36 for a non-nullable
                        // Guid, otherwise the attribute's MaxLength when IsSetMaxLength is true.
                        if (prop.PropertyType == typeof (Guid))
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else if (attribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = attribute.MaxLength;
                        }

                        // The property goes into the resource's own Properties collection, unlike
                        // ResolvePropertyDefinition, which returns a separate collection.
                        def.Properties.Add(buildPropertyDefinition);
                        DevInternalLogger.LogVerbose(
                            () =>
                                string.Format("{0}.BuildSingleResources: property '{1}' added successfully.",
                                    GetType().Name, buildPropertyDefinition.Name));
                    }
                    else
                    {
                        // The non-kind handling matches ResolvePropertyDefinition: type mapping,
                        // flags, label, relationship and max length all follow the same rules, and
                        // properties without the attribute are skipped.
                        var attribute = prop.GetCustomAttributes(typeof (PropertyDefinitionAttribute), true).FirstOrDefault() as
                            PropertyDefinitionAttribute;
                        if (attribute == null)
                            continue;

                        var buildPropertyDefinition = new PropertyDefinition
                        {
                            Name = prop.Name,
                            Label = prop.Name
                        };

                        if (prop.PropertyType == typeof (Guid) || prop.PropertyType == typeof (Guid?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof (byte) || prop.PropertyType == typeof (byte?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicInt32Type;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof (byte[]))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicBinaryType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof (HttpStatusCode))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicInt32Type;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            buildPropertyDefinition.Type = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                            buildPropertyDefinition.TypeName = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType).Name;
                        }

                        buildPropertyDefinition.CanSort = attribute.CanSort;
                        buildPropertyDefinition.CanFilter = attribute.CanFilter;

                        buildPropertyDefinition.CanPut = attribute.CanPut;
                        buildPropertyDefinition.CanPost = attribute.CanPost;
                        buildPropertyDefinition.CanGet = attribute.CanGet;
                        buildPropertyDefinition.CanGroup = attribute.CanGroup;
                        buildPropertyDefinition.CanDelete = attribute.CanDelete;

                        buildPropertyDefinition.IsCollection = attribute.IsCollection;
                        buildPropertyDefinition.IsMandatory = attribute.IsMandatory;
                        buildPropertyDefinition.IsUniqueKey = attribute.IsUniqueKey;
                        buildPropertyDefinition.IsNillable = attribute.IsNillable;

                        buildPropertyDefinition.IsReadOnly = attribute.IsReadOnly;

                        if (!string.IsNullOrWhiteSpace(attribute.Label))
                        {
                            buildPropertyDefinition.Label = attribute.Label;
                        }

                        if (attribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship) attribute.Relationship;
                        }

                        if (prop.PropertyType == typeof (Guid))
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length;
                        }
                        else if (attribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = attribute.MaxLength;
                        }

                        // The property is appended to the resource definition in reflection order.
                        def.Properties.Add(buildPropertyDefinition);
                        DevInternalLogger.LogVerbose(
                            () =>
                                string.Format("{0}.BuildSingleResources: property '{1}' added successfully.",
                                    GetType().Name, buildPropertyDefinition.Name));
                    }
                }
            }
            else
            {
                // Table-backed resources get their properties from the table's user columns; the
                // attribute-described properties above are not added for them.
                BuildUserFieldResourceProperties(resourceInstance, def, mandant);
            }

            return true;
        }

        /// <summary>
        /// Adds one property for each unlocked USER_ column of the table named by the resource's
        /// UserFieldsSourceAttribute. It expects that attribute to be present with a table name, as
        /// BuildSingleResources checks before calling. Any failure, including an unmapped table
        /// name, is rethrown as InvalidOperationException wrapping the original.
        /// </summary>
        private void BuildUserFieldResourceProperties(object resourceInstance, ResourceDefinition resourcedef, Mandant mandant)
        {
            var dataset = new GenericRowSet();

            var adapter = new GenericRowSetAdapter(mandant.MainDevice);
            var userfields =
                (UserFieldsSourceAttribute)
                    ((Type)resourceInstance.GetType()).GetCustomAttributes(
                        typeof(UserFieldsSourceAttribute), true)
                        .FirstOrDefault();
            try
            {
                //Determine locked userfields
                var sql = string.Format(@"Select Field from USysClassFields With(readUncommitted) Where Locked=-1 and Class='{0}'",
                        ResolveUserfieldClass(userfields.SourceTablename));
                // The locked-field query filters on Locked=-1 and on the class name that
                // ResolveUserfieldClass maps from the table name.
                adapter.Fill(dataset, sql);
                // The first column of each row is taken as a locked field name; these columns are
                // left out below.
                var lockeduserfields = dataset.Rows.Select(row => row.GetString(0)).ToList();

                // The second query runs on a new adapter and a new row set.
                adapter = new GenericRowSetAdapter(mandant.MainDevice);
                dataset = new GenericRowSet();

                //Build dynamic service
                sql = string.Format(@"Select Top(0) * from {0} With(readUncommitted)",
                    userfields.SourceTablename);
                // Top(0) returns no rows, so this fill supplies only the table's column metadata
                // (name, type, key, nullability, length), which is used below.
                adapter.Fill(dataset, sql);
            

                //Build representive property set
                List<ColumnInfo> cols = dataset.Columns.Where(col => col.Name.StartsWith(@"USER_", StringComparison.CurrentCulture) && lockeduserfields.All(locked => locked != col.Name)).OrderBy(col => col.Name).ToList();
                // From here on only cols is used. It holds the columns whose names start with
                // USER_ under a case-sensitive current-culture comparison and are not locked,
                // ordered by name. For example, USER_B, USER_A and a locked USER_C yield USER_A
                // then USER_B.
                dataset = null;
                adapter = null;

                // ReSharper disable once ForCanBeConvertedToForeach
                // ReSharper disable once LoopCanBeConvertedToQuery
                for (var index = 0; index < cols.Count; index++)
                {
                    // A column whose name already appears in resourcedef.Properties is skipped, so
                    // the existing property definition is kept and not replaced.
                    ColumnInfo column = cols[index];
                    DevInternalLogger.LogVerbose(
                        () =>
                            string.Format("{0}.BuildUserFieldResourceProperties: Build up property '{1}' .",
                                GetType().Name, column.Name));

                    //Is this property description overridden?
                    if (resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                        continue;

                    // The override source is a PropertyDefinition-typed property on the resource
                    // class with the same name as the column and a directly declared
                    // PropertyDefinitionOverrideDataresourcePartsAttribute. It is null when there
                    // is none, and every value below then takes its column-derived default.
                    var attribute = resourceInstance.GetType().GetProperties().FirstOrDefault(pro => pro.PropertyType == typeof(PropertyDefinition)
                             && pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any()
                             && pro.Name == column.Name);


                    // Defaults before overrides: CanGet is true, and CanPut is true only for a
                    // column that is neither a key nor read-only. IsReadOnly, IsUniqueKey and
                    // IsNillable mirror the column's read-only, primary-key and AllowDBNull flags,
                    // and Label and Name are the column name. For example, a nullable, writable,
                    // non-key USER_Info column yields CanPut true, IsUniqueKey false and
                    // IsNillable true unless overridden.
                    var buildPropertyDefinition = new PropertyDefinition
                    {
                        CanGet = ResolvePropertyOverrideValue<bool>(attribute, true, @"CanGet"),
                        CanPut = ResolvePropertyOverrideValue<bool>(attribute, (!column.IsPrimaryKey && !column.IsReadOnly), @"CanPut"),
                        IsReadOnly = ResolvePropertyOverrideValue<bool>(attribute, column.IsReadOnly, @"IsReadOnly"),
                        IsUniqueKey = ResolvePropertyOverrideValue<bool>(attribute, column.IsPrimaryKey, @"IsUniqueKey"),
                        Label = ResolvePropertyOverrideValue<string>(attribute, column.Name, @"Label"),
                        Name = ResolvePropertyOverrideValue<string>(attribute, column.Name, @"Name"),
                        IsNillable = ResolvePropertyOverrideValue<bool>(attribute, column.AllowDBNull, @"IsNillable")
                    };

                     // Short columns are passed to OlDataTableHelper.CheckColumnForKhkBooleanType
                     // with the mandant, base table and column name. The Type it returns is then
                     // mapped by BasicType.FromType.
                     if (column.DataType == typeof(short))
                    {
                        buildPropertyDefinition.Type = BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant, column.BaseTableName, column.Name, column.DataType));
                        buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                    }
                    else if (column.DataType == typeof(Guid))
                    {
                        // Guid columns are exposed as strings, matching the Guid handling of
                        // attribute-described properties.
                        buildPropertyDefinition.Type = BasicType.BasicStringType;
                        buildPropertyDefinition.TypeName =
                            buildPropertyDefinition.Type.Name;
                    }
                    else
                    {
                        buildPropertyDefinition.Type = BasicType.FromType(column.DataType);
                        buildPropertyDefinition.TypeName =
                            BasicType.FromType(column.DataType)
                                .Name;
                    }

                    // CanPost and CanFilter default to true and CanSort to false; each can be
                    // replaced by a flagged override.
                    buildPropertyDefinition.CanPost = ResolvePropertyOverrideValue<bool>(attribute, true, "CanPost");
                    buildPropertyDefinition.CanFilter = ResolvePropertyOverrideValue<bool>(attribute, true, "CanFilter");
                    buildPropertyDefinition.CanSort = ResolvePropertyOverrideValue<bool>(attribute, false, "CanSort");

                    // MaxLength is 36 for Guid columns and the column's own MaxLength otherwise;
                    // the override attribute is not consulted for it.
                    buildPropertyDefinition.MaxLength = column.DataType == typeof(Guid)
                        ? Guid.NewGuid().ToString().Length : column.MaxLength;

                    // DefaultValue is set only when an override supplies a non-null value. Without
                    // an override, the null default is returned and the property keeps its own
                    // default.
                    var defaultValue = ResolvePropertyOverrideValue<string>(attribute, null, "DefaultValue");
                    if (defaultValue != null)
                        buildPropertyDefinition.DefaultValue = defaultValue;



                    resourcedef.Properties.Add(buildPropertyDefinition);
                    DevInternalLogger.LogVerbose(
                        () =>
                            string.Format("{0}.BuildUserFieldResourceProperties: property '{1}' added successfully.",
                                GetType().Name, column.Name));
                }
            }
            catch (Exception ex)
            {
                // Every failure in this method, whether a database error, an unmapped table or a
                // failed cast in an override lookup, leaves as InvalidOperationException with the
                // cause as InnerException.
                throw new InvalidOperationException(@"Error in BuildUserFieldResourceProperties", ex);
            }
        }

        /// <summary>
        /// Maps the four supported table names to the class name used in the locked-field query;
        /// for example, KHKEKBelegePositionen maps to EKBelegPosition. Any other name, including
        /// null, reaches the default case and throws ArgumentException.
        /// </summary>
        private string ResolveUserfieldClass(string tablename)
        {
            string result;
            switch (tablename)
            {
                case "KHKVKBelege":
                    result = "VKBeleg";
                    break;
                case "KHKVKBelegePositionen":
                    result = "VKBelegPosition";
                    break;
                case "KHKEKBelege":
                    result = "EKBeleg";
                    break;
                case "KHKEKBelegePositionen":
                    result = "EKBelegPosition";
                    break;
                default:
                    throw new ArgumentException(string.Format("{0}.ResolveUserfieldClass: {1} is not defined.", GetType().Name, nameof(tablename)));
            }

            return result;
        }

        /// <summary>
        /// Returns the override attribute's value for propertyName when the given property carries
        /// PropertyDefinitionOverrideDataresourcePartsAttribute and that attribute's
        /// AttributePropertySet marks the name as set. Otherwise it returns originValue cast to T,
        /// so originValue must be a T, or null when T is a reference type.
        /// </summary>
        private T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo,
            object originValue, string propertyName)
        {
            // With no override property, the column-derived default is returned directly; a boxed
            // bool unboxes to bool here.
            if (overrideFlaggedpropertyInfo == null)
            {
                return (T) originValue;
            }

            var prop =
                overrideFlaggedpropertyInfo.GetCustomAttributes(
                    typeof (PropertyDefinitionOverrideDataresourcePartsAttribute),
                    false).FirstOrDefault() as PropertyDefinitionOverrideDataresourcePartsAttribute;

            // Only names flagged in AttributePropertySet are taken from the attribute. An override
            // can therefore change Label, for example, while CanPut keeps its column default.
            if (prop != null && prop.AttributePropertySet[propertyName])
            {
                return prop.GetPropValue<T>(propertyName);
            }

            // This point is reached both when the attribute is absent and when the name is not
            // flagged; both cases fall back to originValue.
            DevInternalLogger.LogVerbose(() =>
                string.Format(
                    "{0}: ResolvePropertyOverrideValue > Override attribute does not exist!",
                    GetType().Name));

            return (T) originValue;


        }

        #endregion
    }
}
