/*
 * Builds a schema definition by reflection from two kinds of marked classes. Concrete classes
 * implementing IServiceResourceMarker become resource definitions, and concrete classes
 * implementing IServiceMarker become service definitions. The private constructor catalogs both
 * kinds once. StartBuildAll then instantiates them, resources before services, and skips any
 * already in the schema. Each class's PropertyDefinitionAttribute-marked properties become
 * PropertyDefinition entries. A child-relationship property first builds its child resource
 * recursively, so its "--list" schema type exists. A resource whose UserFieldsSourceAttribute
 * names a table instead takes its properties from that table's unlocked USER_ columns, which
 * per-property override attributes can adjust.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories
{
    /// <summary>
    /// Servicefabrik
    /// </summary>
	public class ServiceFactory : SingletonBase<ServiceFactory>
	{
        /// <summary>
        /// Concrete, non-abstract classes implementing IServiceMarker. The SelectMany/Where chain
        /// is deferred, so every enumeration of this field runs GetTypes again over the assemblies.
        /// </summary>
        private IEnumerable<Type> _types;
        /// <summary>
        /// Concrete, non-abstract classes implementing IServiceResourceMarker. It is enumerated
        /// both by StartBuildAll and by BuildSingleResources, where child resource classes are
        /// looked up by name.
        /// </summary>
        private IEnumerable<Type> _resourcetypes;

        /// <summary>
        /// The constructor is private, so the instance comes through SingletonBase. Both catalogs
        /// are set up here, so every public method can rely on them being non-null.
        /// </summary>
        private ServiceFactory()
        {
            BuildResourceCatalog();
            BuildServiceCatalog();
        }

        private void BuildServiceCatalog()
        {
            var typeofServiceMarker = typeof(IServiceMarker);
            _types = FactoryAssemblies.Loaded()
                              .SelectMany(s => s.GetTypes())
                              .Where(p => typeofServiceMarker.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }

        private void BuildResourceCatalog()
        {
            var typeofServiceMarker = typeof(IServiceResourceMarker);
            _resourcetypes = FactoryAssemblies.Loaded()
                                      .SelectMany(s => s.GetTypes())
                                      .Where(p => typeofServiceMarker.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);

        }

        /// <summary>
        /// Startet den Aufbau des Schema
        /// </summary>
        /// <param name="schema">Das Schema-Objekt</param>
        /// <param name="mandant">Der Mandant</param>
        public void StartBuildAll(SchemaDefinition schema, Mandant mandant)
		{
		    // Resources are built before services. ResolvePropertyDefinition only looks up
		    // "--list" types for child properties and throws when one is missing, so services need
		    // those types to exist already.
		    foreach (var resource in _resourcetypes)
		    {
		        // Activator.CreateInstance(Type) needs a public parameterless constructor; a
		        // resource class without one makes this throw.
		        var r = Activator.CreateInstance(resource);

		        // Only classes whose full name ends with "DTOResource" are built from here; other
		        // resource classes get built only when a parent's child property pulls them in
		        // through BuildSingleResources. A resource is skipped when the schema already has
		        // a type named after its Name property plus "--list". For example, Name "Order" is
		        // skipped if "Order--list" exists, which is the case after it was built as another
		        // resource's child.
		        if (resource.FullName.EndsWith("DTOResource", StringComparison.CurrentCulture)
                    && schema.Types.FirstOrDefault(t => t.Name == r.GetType().GetProperty("Name").GetValue(r, null) as string + "--list") == null)
		        {
                    BuildSingleResources(r, schema, mandant);
		        }
		    }

            // Services are matched on their Name property against existing ServiceDefinitions, so
            // calling StartBuildAll again on the same schema adds no duplicates.
            foreach (var service in _types)
            {
                var s = Activator.CreateInstance(service);
                if (schema.ServiceDefinitions.FirstOrDefault(t => t.Name == s.GetType().GetProperty("Name").GetValue(s, null) as string) == null) // existiert noch nicht
                {
                    BuildService(s, schema);
                }
                
            }
		}
 
        /// <summary>
        /// Nimmt einen Service aus der Komponente und
        /// baut den zugehörigen Service im Schema-Objekt auf
        /// </summary>
        /// <param name="service">Der Service</param>
        /// <param name="schema">Schema-Objekt</param>
        public bool BuildService(object service, SchemaDefinition schema)
		{
            // The service object must expose a public Name property. GetProperty returns null for
            // a missing one, and reading it then throws, here and in the CreateServiceDefinition
            // call below.
            DevInternalLogger.LogVerbose(()=>
                                         $"ServiceFactory: build service '{service.GetType().GetProperty("Name").GetValue(service, null)}'.");

		    // Properties of type PropertyDefinition are left out here. All other public properties
		    // are handled by the loop below, either copied by name or treated as one of the three
		    // special names.
		    IEnumerable<PropertyInfo> serviceprops = service.GetType()
                                .GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition));

            // The definition is created in the schema first, and the loop below then fills it in.
            // Its name is the ToString of the service's Name value.
            ServiceDefinition serviceDef = schema.CreateServiceDefinition(service.GetType().GetProperty("Name").GetValue(service, null).ToString());

		    foreach (PropertyInfo prop in serviceprops)
		    {
		        // Name is already used by CreateServiceDefinition. The two *PropertyDefinitions
		        // properties are never read for their values; their presence alone makes the loop
		        // resolve the matching DTO class below.
		        if (prop.Name != "Name"
                    && prop.Name != "RequestPropertyDefinitions" 
                    && prop.Name != "ResponsePropertyDefinitions")
		        {
                    // Versuch jedes Property des Controller dem Serverice-Schema hinzuzufügen.
                    PropertyInfo servicepropDef = serviceDef.GetType().GetProperty(prop.Name);

                    // A property is copied only when ServiceDefinition has a writable property of
                    // the same name. If the value's type does not fit, SetValue throws an
                    // ArgumentException.
                    if (servicepropDef != null && servicepropDef.CanWrite)
		            {
                        servicepropDef.SetValue(serviceDef, service.GetType().GetProperty(prop.Name).GetValue(service, null), null);
		            }
		            else
		            {
                        DevInternalLogger.LogInformation("SerciceFactory: Property '" + prop.Name + "' not supported by target object");
		            }
		        }
		        else if (prop.Name == "RequestPropertyDefinitions")
		        {
		            // The DTO is found by the service's class name, not its Name property. For
		            // example, a class OrderService resolves properties from a class named
		            // OrderServiceRequestDTO, and the response side uses OrderServiceResponseDTO.
		            serviceDef.RequestType.Properties = ResolvePropertyDefinition(service.GetType().Name + "RequestDTO", schema);
		        }
		        else if (prop.Name == "ResponsePropertyDefinitions")
                {
                    serviceDef.ResponseType.Properties = ResolvePropertyDefinition(service.GetType().Name + "ResponseDTO", schema);
		        }

		    }
            return true;
        }

        /// <summary>
        /// Resolves the property definitions and creates the full PropertyDefinitionCollection
        /// </summary>
        /// <param name="searchforTypeName">Typename</param>
        /// <param name="schema">Schema-Objekt</param>
        /// <returns>Fertige PropertyDefinitionCollection</returns>
        private PropertyDefinitionCollection ResolvePropertyDefinition(string searchforTypeName, SchemaDefinition schema)
        {
            // Starts empty. If no class has the searched name, the caller receives an empty
            // collection rather than null.
            var propDefs = new PropertyDefinitionCollection();

            // Unlike the catalogs, this scans every assembly in the current AppDomain and matches
            // on the simple type name. When several classes share that name, all of their
            // properties go into the same collection.
            IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies()
                                .SelectMany(s => s.GetTypes())
                                .Where(p =>
                                       p.Name == searchforTypeName && p.IsClass && !p.IsAbstract);

            foreach (Type type in types)
            {
                // A property counts when it is of type PropertyDefinition, or when it has
                // PropertyDefinitionAttribute and no InternalPropertyAttribute. A matched property
                // without a PropertyDefinitionAttribute is skipped where it would be a plain property.
                foreach (PropertyInfo prop in Activator.CreateInstance(type).GetType()
                                        .GetProperties().Where(prop => prop.PropertyType == typeof(PropertyDefinition) 
                                                                       || (prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true).Length != 0
                                                                           && prop.GetCustomAttributes(typeof(InternalPropertyAttribute), true).Length == 0)))
                {
                    // A property whose PropertyDefinitionAttribute has HasKindRelationship points
                    // at a child resource. It becomes a property typed with that resource's
                    // "--list" schema type rather than a basic type.
                    if(prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), false).Any(a => ((PropertyDefinitionAttribute)a).HasKindRelationship))
                    {
                        // Child
                        string kindName = ((PropertyDefinitionAttribute)prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true)[0]).ResourceName;
                        SchemaType schematype =
                            schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        // This method never builds the missing child, unlike BuildSingleResources.
                        // The child's list type must already be in the schema, which
                        // StartBuildAll's resource-first order provides for DTOResource classes.
                        if (schematype == null)
                        {
                            throw new InvalidOperationException("ServiceResourcenvorlagen class nicht gefunden: " + kindName);
                        }
                        var definitionattribute =
                            (PropertyDefinitionAttribute)(prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true)[0]);

                        var buildPropertyDefinition = new PropertyDefinition { Name = prop.Name, Label = prop.Name };

                        schematype = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                        if (schematype != null)
                        {
                            buildPropertyDefinition.Type = schematype;
                        }


                        // TypeName follows the list type, for example "Address--list" for a child
                        // resource named "Address".
                        if (buildPropertyDefinition.Type != null)
                        {
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }

                        // The child branch copies the capability flags, IsNillable and IsReadOnly.
                        // It does not copy IsMandatory or IsUniqueKey, which only the
                        // plain-property branch sets.
                        buildPropertyDefinition.CanSort = definitionattribute.CanSort;
                        buildPropertyDefinition.CanFilter = definitionattribute.CanFilter;
                        buildPropertyDefinition.CanPut = definitionattribute.CanPut;
                        buildPropertyDefinition.CanPost = definitionattribute.CanPost;
                        buildPropertyDefinition.CanGet = definitionattribute.CanGet;
                        buildPropertyDefinition.CanGroup = definitionattribute.CanGroup;
                        buildPropertyDefinition.CanDelete = definitionattribute.CanDelete;
                        buildPropertyDefinition.IsCollection = definitionattribute.IsCollection;

                        buildPropertyDefinition.IsNillable = definitionattribute.IsNillable;
                        buildPropertyDefinition.IsReadOnly = definitionattribute.IsReadOnly;

                        // The Label starts as the property name and is replaced only by a
                        // non-blank attribute Label.
                        if (!string.IsNullOrWhiteSpace(definitionattribute.Label))
                        {
                            buildPropertyDefinition.Label = definitionattribute.Label;
                        }

                        if (definitionattribute.HasRelationship)
                        {
                            // The attribute's Relationship value is cast straight to the schema's
                            // Relationship type, so both must use matching underlying values.
                            buildPropertyDefinition.Relationship = (Relationship) definitionattribute.Relationship;
                        }

                        // A Guid in its default string form has 36 characters (32 hex digits plus
                        // 4 hyphens), so Guid properties get MaxLength 36. A Guid? property does
                        // not match this test and takes MaxLength only from the attribute.
                        if (prop.PropertyType == typeof(Guid)) // Guid
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length; // HACK
                        }
                        else if (definitionattribute.IsSetMaxLength)
                        {
                            // MaxLength.Value is read only after IsSetMaxLength has been checked.
                            buildPropertyDefinition.MaxLength = definitionattribute.MaxLength.Value;

                        }

                        propDefs.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(()=>
                                                     $"ServiceFactory.ResolvePropertyDefinition: property '{buildPropertyDefinition.Name}' added successfully.");

                    }
                    else
                    {
                        var definitionattribute =
                            (PropertyDefinitionAttribute)prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true).FirstOrDefault();
                        if (definitionattribute == null)
                            continue;

                        var buildPropertyDefinition = new PropertyDefinition { Name = prop.Name, Label = prop.Name };

                        if (prop.PropertyType == typeof(Guid) || prop.PropertyType == typeof(Guid?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType; // ACHTUNG: SchemaType von Guid wird nicht vom Repliken-Service unterstützt.
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            // Nullable types are unwrapped first, so int? and int both map to the
                            // same BasicType, and TypeName is that BasicType's Name. Unlike
                            // BuildSingleResources, byte and byte[] get no special mapping here.
                            buildPropertyDefinition.Type = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ??
                                                                 prop.PropertyType);
                            buildPropertyDefinition.TypeName = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ??
                                                                 prop.PropertyType).Name;                            
                        }

                        buildPropertyDefinition.CanSort = definitionattribute.CanSort;
                        buildPropertyDefinition.CanFilter = definitionattribute.CanFilter;
                        buildPropertyDefinition.CanPut = definitionattribute.CanPut;
                        buildPropertyDefinition.CanPost = definitionattribute.CanPost;
                        buildPropertyDefinition.CanGet = definitionattribute.CanGet;
                        buildPropertyDefinition.CanGroup = definitionattribute.CanGroup;
                        buildPropertyDefinition.CanDelete = definitionattribute.CanDelete;
                        buildPropertyDefinition.IsCollection = definitionattribute.IsCollection;
                        buildPropertyDefinition.IsMandatory = definitionattribute.IsMandatory;
                        buildPropertyDefinition.IsUniqueKey = definitionattribute.IsUniqueKey;
                        buildPropertyDefinition.IsNillable = definitionattribute.IsNillable;
                        buildPropertyDefinition.IsReadOnly = definitionattribute.IsReadOnly;

                        if (!string.IsNullOrWhiteSpace(definitionattribute.Label))
                        {
                            buildPropertyDefinition.Label = definitionattribute.Label;
                        }

                        if (definitionattribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship) definitionattribute.Relationship;
                        }

                        if (prop.PropertyType == typeof(Guid)) // Guid
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length; // HACK
                        }
                        else if (definitionattribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = definitionattribute.MaxLength.Value;

                        }

                        propDefs.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(()=>
                                                     $"ServiceFactory.ResolvePropertyDefinition: property '{buildPropertyDefinition.Name}' added successfully.");
                    }

                }
            }
            // Properties are added in the order GetProperties returns them, type by type.
            return propDefs;
        }

        /// <summary>
        /// Nimmt eine Resource aus der Komponente und
        /// baut die zugehörige Resource im Schema-Objekt auf
        /// </summary>
        /// <param name="schema">Schema-Definition</param>
        /// <param name="resourceInstance">Das Resource-Objekt</param>
        /// <param name="mandant">Der Mandant</param>
        public bool BuildSingleResources(object resourceInstance, SchemaDefinition schema, Mandant mandant)
        {
            // A resource object must expose public Name, PluralName and CreateList properties. All
            // three are read by reflection without null checks.
            DevInternalLogger.LogVerbose(()=>
                                         $"ServiceFactory.BuildSingleResources: build resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}'.");

            // The attribute is read once. Its SourceTablename decides whether the properties come
            // from attributes (blank name) or from the database table's user columns (non-blank
            // name).
            var userFieldsSourcesAttribute = (UserFieldsSourceAttribute)resourceInstance.GetType()
                                                          .GetCustomAttributes(typeof(UserFieldsSourceAttribute), true)
                                                          .FirstOrDefault();

            // Plain settings are properties that are neither PropertyDefinition-typed nor marked
            // with PropertyDefinitionAttribute or InternalPropertyAttribute. They are copied by
            // name onto the ResourceDefinition.
            IEnumerable<PropertyInfo> resourceprops = resourceInstance.GetType()
                                .GetProperties().Where(p => p.PropertyType != typeof(PropertyDefinition) 
                                                            && p.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true).Length == 0
                                                            && p.GetCustomAttributes(typeof(InternalPropertyAttribute), true).Length == 0);

            // Convert.ToBoolean on a null CreateList value yields false, so a null value creates
            // the resource without a list.
            ResourceDefinition resourceDef = schema.CreateResourceDefinition(resourceInstance.GetType().GetProperty("Name").GetValue(resourceInstance, null).ToString(),
                resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null).ToString(), 
                Convert.ToBoolean(resourceInstance.GetType().GetProperty("CreateList").GetValue(resourceInstance, null)));

            foreach (PropertyInfo prop in resourceprops)
            {
                // These three properties were already passed to CreateResourceDefinition, so they
                // are not copied again.
                if (prop.Name != "Name" && prop.Name != "PluralName" && prop.Name != "CreateList")
                {
                    // Versuch jedes Property des Controller dem Serverice-Schema hinzuzufügen.
                    PropertyInfo resourcepropDef = resourceDef.GetType().GetProperty(prop.Name);

                    if (resourcepropDef != null && resourcepropDef.CanWrite)
                    {
                        resourcepropDef.SetValue(resourceDef, resourceInstance.GetType().GetProperty(prop.Name).GetValue(resourceInstance, null), null);
                    }
                    else
                    {
                        DevInternalLogger.LogInformation("ServiceFactory: Property '" + prop.Name + "' not supported by target object");
                    }
                }


            }

            // The attribute-based property build runs only for resources without a user-field
            // source table. The plain settings above are copied in both cases.
            if (string.IsNullOrWhiteSpace(userFieldsSourcesAttribute?.SourceTablename))
            {
                // ************ got Ressource-Defnition Properties attribute ob PropDefs and Overrides
                IEnumerable<PropertyInfo> resourcepropertyinfos = resourceInstance.GetType()
                                        .GetProperties().Where(prop => prop.PropertyType == typeof(PropertyDefinition)
                                                                        || (prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true).Length != 0 
                                                                            && prop.GetCustomAttributes(typeof(InternalPropertyAttribute), true).Length == 0));
                foreach (var prop in resourcepropertyinfos)
                {
                    if (prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), false).Any(a => ((PropertyDefinitionAttribute)a).HasKindRelationship))
                    {
                        // Child gefunden

                        //********** create the subresource definition
                        string kindName = ((PropertyDefinitionAttribute)prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true)[0]).ResourceName;
                        // A missing "--list" type means the child resource has not been built yet
                        // in this schema.
                        SchemaType schematype = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");

                        if (schematype==null)
                        {
                            // Noch nicht existent, wird angelegt. 
                            Type childtype = _resourcetypes.Where(res => res.Name.Contains(kindName))
                                                           .OrderBy(res => kindName.Equals(res.GetProperty("Name")?.GetValue(Activator.CreateInstance(res), null) as string) ? 0 : 1)
                                                           .FirstOrDefault();

                            if (childtype != null)
                            {
                                object newresource = Activator.CreateInstance(childtype);
                                DevInternalLogger.LogVerbose(()=>
                                                             $"ServiceFactory.BuildSingleResources: Dive deeper to build childresource '{newresource.GetType().GetProperty("PluralName").GetValue(newresource, null)}'.");

                                // The recursion builds the child completely, including its own
                                // children, before the parent's properties continue. That way the
                                // child's list type can be looked up right after.
                                BuildSingleResources(newresource, schema, mandant);

                                DevInternalLogger.LogVerbose(()=>
                                                                 $"ServiceFactory.BuildSingleResources: building childresource '{newresource.GetType().GetProperty("PluralName").GetValue(newresource, null)}' finished. " + 
                                                                 $"Now build master resource '{resourceInstance.GetType().GetProperty("PluralName").GetValue(resourceInstance, null)}' properties.");

                            }
                            else
                            {
                                // No resource class name contains kindName, so the child cannot be
                                // built and the whole build stops.
                                throw new InvalidOperationException("Resourcenvorlagen class nicht gefunden: " + kindName);
                            }
                        }



                        //************ collection child Property to the Parent-Ressource-Properties
                        var definitionattribute =
                            (PropertyDefinitionAttribute)(prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true)[0]);

                        var buildPropertyDefinition = new PropertyDefinition { Name = prop.Name, Label = prop.Name };

                        // Suffix: "--list"
                        schematype = schema.Types.FirstOrDefault(t => t.Name == kindName + "--list");
                        // If the child build produced no "--list" type, Type and TypeName stay
                        // unset and the property is still added.
                        if (schematype != null)
                        {
                            buildPropertyDefinition.Type = schematype;
                        }


                        if (buildPropertyDefinition.Type != null)
                        {
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }

                        // As in ResolvePropertyDefinition's child branch, IsMandatory and
                        // IsUniqueKey are not copied for child properties.
                        buildPropertyDefinition.CanSort = definitionattribute.CanSort;
                        buildPropertyDefinition.CanFilter = definitionattribute.CanFilter;
                        buildPropertyDefinition.CanPut = definitionattribute.CanPut;
                        buildPropertyDefinition.CanPost = definitionattribute.CanPost;
                        buildPropertyDefinition.CanGet = definitionattribute.CanGet;
                        buildPropertyDefinition.CanGroup = definitionattribute.CanGroup;
                        buildPropertyDefinition.CanDelete = definitionattribute.CanDelete;
                        buildPropertyDefinition.IsCollection = definitionattribute.IsCollection;

                        buildPropertyDefinition.IsNillable = definitionattribute.IsNillable;
                        buildPropertyDefinition.IsReadOnly = definitionattribute.IsReadOnly;

                        if (!string.IsNullOrWhiteSpace(definitionattribute.Label))
                        {
                            buildPropertyDefinition.Label = definitionattribute.Label;
                        }

                        if (definitionattribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship) definitionattribute.Relationship;
                        }

                        // Guid gives MaxLength 36, its default string length; Guid? falls through
                        // to the attribute's MaxLength.
                        if (prop.PropertyType == typeof(Guid)) // Guid
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length; // HACK
                        }
                        else if (definitionattribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = definitionattribute.MaxLength.Value;

                        }

                        resourceDef.Properties.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(()=>
                                                     $"ServiceFactory.BuildSingleResources: property '{buildPropertyDefinition.Name}' added successfully.");

                    }
                    else
                    {
                        //************* Property
                        var definitionattribute =
                            (PropertyDefinitionAttribute)prop.GetCustomAttributes(typeof(PropertyDefinitionAttribute), true).FirstOrDefault();
                        // A property that is PropertyDefinition-typed but carries no
                        // PropertyDefinitionAttribute has no settings to copy and is skipped.
                        if (definitionattribute == null)
                            continue;


                        var buildPropertyDefinition = new PropertyDefinition { Name = prop.Name, Label = prop.Name };

                        // The type mapping runs in this order. Guid and Guid? become string, byte
                        // and byte? become Int32, byte[] becomes binary, and any other type maps
                        // through BasicType.FromType after unwrapping Nullable. For example, a
                        // decimal? property maps like decimal.
                        if (prop.PropertyType == typeof(Guid) || prop.PropertyType == typeof(Guid?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType; // ACHTUNG: SchemaType von Guid wird nicht vom Repliken-Service unterstützt.
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof(byte) || prop.PropertyType == typeof(byte?))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicInt32Type;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (prop.PropertyType == typeof(byte[]))
                        {
                            buildPropertyDefinition.Type = BasicType.BasicBinaryType;
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            buildPropertyDefinition.Type = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ??
                                                                 prop.PropertyType);
                            buildPropertyDefinition.TypeName = BasicType.FromType(Nullable.GetUnderlyingType(prop.PropertyType) ??
                                                                 prop.PropertyType).Name;
                        }

                        buildPropertyDefinition.CanSort = definitionattribute.CanSort;
                        buildPropertyDefinition.CanFilter = definitionattribute.CanFilter;
                        buildPropertyDefinition.CanPut = definitionattribute.CanPut;
                        buildPropertyDefinition.CanPost = definitionattribute.CanPost;
                        buildPropertyDefinition.CanGet = definitionattribute.CanGet;
                        buildPropertyDefinition.CanGroup = definitionattribute.CanGroup;
                        buildPropertyDefinition.CanDelete = definitionattribute.CanDelete;
                        buildPropertyDefinition.IsCollection = definitionattribute.IsCollection;
                        buildPropertyDefinition.IsMandatory = definitionattribute.IsMandatory;
                        buildPropertyDefinition.IsUniqueKey = definitionattribute.IsUniqueKey;
                        buildPropertyDefinition.IsNillable = definitionattribute.IsNillable;
                        buildPropertyDefinition.IsReadOnly = definitionattribute.IsReadOnly;

                        // A blank or whitespace attribute Label keeps the property name as the
                        // label.
                        if (!string.IsNullOrWhiteSpace(definitionattribute.Label))
                        {
                            buildPropertyDefinition.Label = definitionattribute.Label;
                        }

                        if (definitionattribute.HasRelationship)
                        {
                            buildPropertyDefinition.Relationship = (Relationship) definitionattribute.Relationship;
                        }

                        if (prop.PropertyType == typeof(Guid)) // Guid
                        {
                            buildPropertyDefinition.MaxLength = Guid.NewGuid().ToString().Length; // HACK
                        }
                        else if (definitionattribute.IsSetMaxLength)
                        {
                            buildPropertyDefinition.MaxLength = definitionattribute.MaxLength.Value;

                        }

                        // Plain properties are appended to the resource in GetProperties order,
                        // mixed with any child properties added above.
                        resourceDef.Properties.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(()=>
                                                     $"ServiceFactory.BuildSingleResources: property '{buildPropertyDefinition.Name}' added successfully.");
                    }

                }
            }

            // *************** Have source tablename force build

            if (!string.IsNullOrWhiteSpace(userFieldsSourcesAttribute?.SourceTablename))
            {
                // The user-field columns are added after the plain settings, and only for
                // resources whose attribute names a source table.
                BuildUserFieldResourceProperties(resourceInstance, resourceDef, mandant);

            }
            // Every path that does not throw returns true, so callers cannot tell from the result
            // whether properties were added.
            return true;
        }

        /// <summary>
        /// Ueserfield table
        /// </summary>
        /// <param name="resourceInstance">Das Resource-Objekt</param>
        /// <param name="resourcedef">Die Resource-Definition</param>
        /// <param name="mandant">Der Mandant</param>
        private void BuildUserFieldResourceProperties(object resourceInstance, ResourceDefinition resourcedef, Mandant mandant)
        {
            // Two queries run against mandant.MainDevice: first the locked field names for the
            // table's class, then the table's column metadata.
            var rowSet = new GenericRowSet();
            var adapter = new GenericRowSetAdapter(mandant.MainDevice);

            var userFieldsSourcesAttribute = (UserFieldsSourceAttribute) resourceInstance.GetType()
                                                          .GetCustomAttributes(typeof (UserFieldsSourceAttribute),
                                                                               true)
                                                          .FirstOrDefault();
            try
            {
                // ResolveUserfieldClass throws for a table outside its four known names. The catch
                // below wraps that into an InvalidOperationException.
                string lockedFieldsQuery =
                    $"Select Field from USysClassFields With(readUncommitted) Where Locked=-1 and Class='{ResolveUserfieldClass(userFieldsSourcesAttribute.SourceTablename)}'";
                adapter.Fill(rowSet, lockedFieldsQuery);

                // Only the first column of each row is read; it holds the field name used to
                // exclude columns below.
                List<string> lockeduserfields = rowSet.Rows.Select(row => row.GetString(0)).ToList();

                // A new adapter and row set are used for the second query, so the Columns read
                // below come only from the user table query.
                adapter = new GenericRowSetAdapter(mandant.MainDevice);
                rowSet = new GenericRowSet();

                // Top(0) returns no rows, only the column schema, which is all that is needed to
                // list the user fields.
                string userColumnsQuery =
                    $"Select Top(0) * from {userFieldsSourcesAttribute.SourceTablename} With(readUncommitted)";
                adapter.Fill(rowSet, userColumnsQuery);
                // Only columns whose name starts with "USER_" and that are not in the locked list
                // are used, sorted by name. For example, columns USER_B, USER_A and USER_C with
                // USER_C locked give USER_A, then USER_B.
                var userfields = rowSet.Columns.Where(col => col.Name.StartsWith("USER_", StringComparison.CurrentCulture) 
                                                             && lockeduserfields.All(locked => locked != col.Name)).OrderBy(col => col.Name).ToList();
                for (int i = 0; i < userfields.Count; i++)
                {
                    ColumnInfo column = userfields[i];

                    DevInternalLogger.LogVerbose(()=>
                                                 $"ServiceFactory.BuildUserFieldResourceProperties: Build up property '{column.Name}' .");

                    // A column is skipped when the resource already has a property of exactly that
                    // name. The Equals comparison is case-sensitive.
                    if (!resourcedef.Properties.Any(prop => prop.Name.Equals(column.Name)))
                    {
                        // Not already exist

                        var overrideFlaggedPropertyInfo = resourceInstance.GetType().GetProperties()
                                                .FirstOrDefault(pro => pro.PropertyType == typeof(PropertyDefinition) 
                                                                       && pro.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).Any()
                                                                       && pro.Name == column.Name);

                        // The defaults come from the column: CanGet is true, and CanPut is true
                        // only for a column that is neither primary key nor read-only. IsUniqueKey
                        // follows the primary key flag, and IsNillable follows AllowDBNull. Each
                        // can be replaced individually by the override attribute.
                        var buildPropertyDefinition = new PropertyDefinition 
                        {
                            CanGet = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, true, "CanGet"),
                            CanPut = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, !column.IsPrimaryKey && !column.IsReadOnly, "CanPut"),
                            IsReadOnly = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, column.IsReadOnly, "IsReadOnly"),
                            IsUniqueKey = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, column.IsPrimaryKey, "IsUniqueKey"),
                            Label = ResolvePropertyOverrideValue<string>(overrideFlaggedPropertyInfo, column.Name, "Label"),
                            Name = ResolvePropertyOverrideValue<string>(overrideFlaggedPropertyInfo, column.Name, "Name"),
                            IsNillable = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, column.AllowDBNull, "IsNillable")
                        };


                        // For short columns the BasicType is built from whatever type
                        // OlDataTableHelper.CheckColumnForKhkBooleanType returns for the base
                        // table and column name.
                        if (column.DataType == typeof(short)) // Nullable boolean field handling // ACHTUNG: Hack, da Boole Datentype in CRM nicht vorhanden
                        {
                            buildPropertyDefinition.Type =
                                BasicType.FromType(OlDataTableHelper.CheckColumnForKhkBooleanType(mandant,
                                                                                                  column.BaseTableName,
                                                                                                  column.Name,
                                                                                                  column.DataType));
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else if (column.DataType == typeof(Guid)) // Guid
                        {
                            buildPropertyDefinition.Type = BasicType.BasicStringType; // ACHTUNG: SchemaType von Guid wird nicht vom Repliken-Service unterstützt.
                            buildPropertyDefinition.TypeName = buildPropertyDefinition.Type.Name;
                        }
                        else
                        {
                            buildPropertyDefinition.Type = BasicType.FromType(column.DataType);
                            buildPropertyDefinition.TypeName = BasicType.FromType(column.DataType).Name;

                        }
                        // CanPost and CanFilter default to true and CanSort to false, unless the
                        // override sets them.
                        buildPropertyDefinition.CanPost = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, true, "CanPost");
                        buildPropertyDefinition.CanFilter = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, true, "CanFilter");
                        buildPropertyDefinition.CanSort = ResolvePropertyOverrideValue<bool>(overrideFlaggedPropertyInfo, false, "CanSort");
                        // MaxLength cannot be overridden. Guid columns get 36, and all other
                        // columns take the length reported by the column metadata.
                        buildPropertyDefinition.MaxLength = column.DataType == typeof (Guid)
                                                                      ? Guid.NewGuid().ToString().Length
                                                                      : column.MaxLength;
                        // DefaultValue defaults to null and is assigned only when an override
                        // supplies a non-null string, so otherwise the definition keeps its own
                        // default.
                        var retVal = ResolvePropertyOverrideValue<string>(overrideFlaggedPropertyInfo, null, "DefaultValue");
                        if (retVal != null) buildPropertyDefinition.DefaultValue = retVal;

                        resourcedef.Properties.Add(buildPropertyDefinition);

                        DevInternalLogger.LogVerbose(()=>
                                                     $"ServiceFactory.BuildUserFieldResourceProperties: property '{column.Name}' added successfully.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a failed query or an unknown table name, is rethrown as
                // an InvalidOperationException with the original as inner exception.
                throw new InvalidOperationException("Error in BuildUserFieldResourceProperties", e);
            }
        }

        /// <summary>
        /// Maps the four supported source tables to their class names in USysClassFields, for
        /// example "KHKVKBelege" to "VKBeleg". Any other table throws an ArgumentException.
        /// </summary>
        private string ResolveUserfieldClass(string tablename)
        {
            string retVal = string.Empty;

            switch (tablename)
            {
                case "KHKVKBelege":
                    retVal = "VKBeleg";
                    break;
                case "KHKVKBelegePositionen":
                    retVal = "VKBelegPosition";
                    break;
                case "KHKEKBelege":
                    retVal = "EKBeleg";
                    break;
                case "KHKEKBelegePositionen":
                    retVal = "EKBelegPosition";
                    break;
                default:
                    throw new ArgumentException($"{nameof(ServiceFactory)}.{nameof(ResolveUserfieldClass)}: {nameof(tablename)} is not defined.");
            }
            return retVal;
        }

        /// <summary>
        /// Resolves the Property OverrideValue
        /// </summary>
        /// <typeparam name="T">Property TypeName</typeparam>
        /// <param name="overrideFlaggedpropertyInfo">Given flagged PropertyInfo</param>
        /// <param name="originValue">Origin given type value</param>
        /// <param name="propertyName">Property to resolve</param>
        /// <returns>Override value or origin value</returns>
        private T ResolvePropertyOverrideValue<T>(PropertyInfo overrideFlaggedpropertyInfo, object originValue, string propertyName)
        {
            // Without an override property the origin value is returned cast to T. For T of bool
            // it must therefore be a boxed bool, while for string a null origin simply yields
            // null.
            if(overrideFlaggedpropertyInfo == null) return (T)originValue;

            var attribute =
                        (PropertyDefinitionOverrideDataresourcePartsAttribute)overrideFlaggedpropertyInfo.GetCustomAttributes(typeof(PropertyDefinitionOverrideDataresourcePartsAttribute), false).FirstOrDefault();

            // A value is overridden only when the attribute's AttributePropertySet marks that
            // property name as set. For example, an attribute that sets only Label still leaves
            // CanGet at its default of true.
            if (attribute != null && attribute.AttributePropertySet[propertyName])
            {
                return attribute.GetPropValue<T>(propertyName);
            }

            DevInternalLogger.LogVerbose(() => $"{nameof(ServiceFactory)}: {nameof(ResolvePropertyOverrideValue)} > Override attribute does not exist!");
            return (T)originValue;
        }

    }
}
