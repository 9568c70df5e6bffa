// Stand-in for the ERP SDK's SData schema model (Sagede.Shared.SData.Schema): schema, resource,
// property and type definitions as the plug-ins' factories build them, and their conversion to
// XML schema documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Sagede.Shared.SData.Schema
{
    public enum BatchingMode { None, SyncOnly, Async, SyncOrAsync, MultipleAndSingle, Never, Generic }
    /// <summary>Embedded: a list of another resource kind inside a resource (005's factories build these); 004's service DTOs name their child lists ManyToOne and AggregationAssociation.</summary>
    public enum Relationship { Kind, Embedded, Left, Right, Reference, Association, Parent, Child, Complex, MD, ChildToParent, LinkTo, ByReference, ByValue, None, One2OneOrMore, ManyToOne = Embedded, AggregationAssociation = Embedded,
        /// <summary>003 names the child (kind) relationship OneToMany: its factories build a child list only for Kind.</summary>
        OneToMany = Kind,
        /// <summary>002 names its service DTOs' child lists Children (with OneToMany): a child list, so Kind as well.</summary>
        Children = Kind }
    public enum InvocationMode { Sync, Async, SyncOrAsync, Create, PreferSynchronous, Sequential }

    public abstract class ElementDefinition
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Documentation { get; set; }
    }

    /// <summary>A named type of the schema; resources are complex types with a plural name.</summary>
    public class SchemaType : ElementDefinition
    {
        public SchemaType()
        {
        }

        public SchemaType(string name) => Name = name;

        public string PluralName { get; set; }
    }

    public class ComplexType : SchemaType
    {
        public PropertyDefinitionCollection Properties { get; set; } = new PropertyDefinitionCollection();
    }

    /// <summary>The simple types, one instance each, so they compare by reference.</summary>
    public class BasicType : SchemaType
    {
        private static readonly List<BasicType> All = new List<BasicType>();

        public static readonly BasicType BasicStringType = new BasicType("string", typeof(string));
        public static readonly BasicType BasicInt16Type = new BasicType("short", typeof(short));
        public static readonly BasicType BasicInt32Type = new BasicType("int", typeof(int));
        public static readonly BasicType BasicInt64Type = new BasicType("long", typeof(long));
        public static readonly BasicType BasicBooleanType = new BasicType("boolean", typeof(bool));
        public static readonly BasicType BasicDecimalType = new BasicType("decimal", typeof(decimal));
        public static readonly BasicType BasicDoubleType = new BasicType("double", typeof(double));
        public static readonly BasicType BasicDateTimeType = new BasicType("dateTime", typeof(DateTime));
        public static readonly BasicType BasicBinaryType = new BasicType("base64Binary", typeof(byte[]));
        public static readonly BasicType BasicGuidType = new BasicType("guid", typeof(Guid));

        private BasicType(string name, Type systemType) : base(name)
        {
            SystemType = systemType;
            All.Add(this);
        }

        public Type SystemType { get; }

        public static BasicType FromType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(float)) return BasicDoubleType;
            if (type == typeof(byte)) return BasicInt16Type;
            return All.FirstOrDefault(t => t.SystemType == type) ?? throw new NotSupportedException("No SData type for " + type);
        }

        public static BasicType FromString(string name) => All.FirstOrDefault(t => t.Name == name) ?? throw new NotSupportedException("No SData type " + name);
    }

    public class PropertyDefinition : ElementDefinition
    {
        public SchemaType Type { get; set; }
        public string TypeName { get; set; }
        public bool CanGet { get; set; } = true;
        public bool CanPut { get; set; }
        public bool CanPost { get; set; }
        public bool CanDelete { get; set; }
        public bool CanFilter { get; set; }
        public bool CanSort { get; set; }
        public bool CanGroup { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsUniqueKey { get; set; }
        public bool IsNillable { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsCollection { get; set; }
        public int MaxLength { get; set; } = -1;
        public Relationship? Relationship { get; set; }
        public string DefaultValue { get; set; }
    }

    public class PropertyDefinitionCollection : List<PropertyDefinition>
    {
        /// <summary>The property of that name, or null.</summary>
        public PropertyDefinition this[string name] => this.FirstOrDefault(p => p.Name == name);
    }

    public class ResourceDefinition : SchemaType
    {
        public bool CreateList { get; set; }
        public PropertyDefinitionCollection Properties { get; } = new PropertyDefinitionCollection();
        public bool CanDelete { get; set; }
        public bool CanGet { get; set; }
        public bool CanPost { get; set; }
        public bool CanPut { get; set; }
        public bool CanSearch { get; set; }
        public bool CanPageIndex { get; set; }
        public bool CanPageNext { get; set; }
        public bool CanPagePrevious { get; set; }
        public BatchingMode BatchingMode { get; set; }
        public bool HasTemplate { get; set; }
        public bool HasUuid { get; set; }
        public bool IsSyncSource { get; set; }
        public bool IsSyncTarget { get; set; }
        public bool SupportsETag { get; set; }
        public int SyncConflictPriority { get; set; }
        public string Path { get; set; }
    }

    public class ResourceDefinitionCollection : List<ResourceDefinition>
    {
        /// <summary>The resource of that plural name (ignoring case), or null.</summary>
        public ResourceDefinition TryGetByPluralName(string pluralName) => this.FirstOrDefault(r => string.Equals(r.PluralName, pluralName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The resource of that name (ignoring case); false without one.</summary>
        public bool TryGetByName(string name, out ResourceDefinition resource) => (resource = this.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))) != null;
    }

    public class ServiceDefinition : ElementDefinition
    {
        public string Path { get; set; }
        public BatchingMode BatchingMode { get; set; }
        public bool HasTemplate { get; set; }
        public InvocationMode InvocationMode { get; set; }
        public ComplexType RequestType { get; } = new ComplexType();
        public ComplexType ResponseType { get; } = new ComplexType();
    }

    public class ServiceDefinitionCollection : List<ServiceDefinition>
    {
        /// <summary>The service of a URL's path; a schema's path may name the $service folder in front ("$service/X").</summary>
        public ServiceDefinition FindByPath(string path) => this.FirstOrDefault(s => string.Equals(s.Path ?? s.Name, path, StringComparison.OrdinalIgnoreCase)
            || string.Equals(s.Path, "$service/" + path, StringComparison.OrdinalIgnoreCase));
    }

    public class SchemaDefinition
    {
        public string Name { get; set; }
        public string TargetNamespace { get; set; }
        public List<SchemaType> Types { get; } = new List<SchemaType>();
        public ResourceDefinitionCollection ResourceDefinitions { get; } = new ResourceDefinitionCollection();
        public ServiceDefinitionCollection ServiceDefinitions { get; } = new ServiceDefinitionCollection();

        /// <summary>Adds a resource with its complex type "Name--type" and, with createList, its list type "Name--list".</summary>
        public ResourceDefinition CreateResourceDefinition(string name, string pluralName, bool createList)
        {
            var resource = new ResourceDefinition { Name = name, PluralName = pluralName, CreateList = createList };
            ResourceDefinitions.RemoveAll(r => r.Name == name);
            ResourceDefinitions.Add(resource);
            Types.Add(new SchemaType(name + "--type"));
            if (createList) Types.Add(new SchemaType(name + "--list"));
            return resource;
        }

        public ServiceDefinition CreateServiceDefinition(string name)
        {
            var service = new ServiceDefinition { Name = name };
            ServiceDefinitions.Add(service);
            return service;
        }
    }

    public class ContractDefinition
    {
        public ContractDefinition(string name) => Name = name;

        public string Name { get; }
        public string Version { get; set; }
        public List<SchemaDefinition> Schemas { get; } = new List<SchemaDefinition>();

        public ResourceDefinitionCollection ResourceDefinitions
        {
            get { var all = new ResourceDefinitionCollection(); all.AddRange(Schemas.SelectMany(s => s.ResourceDefinitions)); return all; }
        }

        public ServiceDefinitionCollection ServiceDefinitions
        {
            get { var all = new ServiceDefinitionCollection(); all.AddRange(Schemas.SelectMany(s => s.ServiceDefinitions)); return all; }
        }

        public void AddSchema(SchemaDefinition schema) => Schemas.Add(schema);
    }

    public class XmlSchemaList : List<XmlSchema>
    {
    }

    /// <summary>Writes schema definitions as XML schemas: per resource an element, its complex type and its list type.</summary>
    public static class SchemaConverter
    {
        private const string Sme = "urn:sdata:sme";

        public static XmlSchemaList ToXmlSchemaList(IEnumerable<SchemaDefinition> schemas)
        {
            var list = new XmlSchemaList();
            var doc = new XmlDocument();
            foreach (var definition in schemas)
            {
                var schema = new XmlSchema { TargetNamespace = definition.TargetNamespace, ElementFormDefault = XmlSchemaForm.Qualified };
                schema.Namespaces.Add("xs", XmlSchema.Namespace);
                schema.Namespaces.Add("sme", Sme);
                schema.Namespaces.Add("tns", definition.TargetNamespace);
                foreach (var resource in definition.ResourceDefinitions)
                {
                    var element = new XmlSchemaElement { Name = resource.Name, SchemaTypeName = new XmlQualifiedName(resource.Name + "--type", definition.TargetNamespace) };
                    element.UnhandledAttributes = Attributes(doc, ("role", "resourceKind"), ("pluralName", resource.PluralName), ("label", resource.Label),
                        ("canGet", resource.CanGet), ("canPost", resource.CanPost), ("canPut", resource.CanPut), ("canDelete", resource.CanDelete),
                        ("canSearch", resource.CanSearch), ("canPageIndex", resource.CanPageIndex), ("hasTemplate", resource.HasTemplate));
                    schema.Items.Add(element);
                    var sequence = new XmlSchemaSequence();
                    foreach (var property in resource.Properties)
                    {
                        var basic = property.Type as BasicType;
                        var item = new XmlSchemaElement
                        {
                            Name = property.Name,
                            MinOccurs = 0,
                            IsNillable = property.IsNillable,
                            SchemaTypeName = basic != null ? new XmlQualifiedName(basic.Name, XmlSchema.Namespace) : new XmlQualifiedName(property.Type?.Name ?? "string", definition.TargetNamespace),
                            UnhandledAttributes = Attributes(doc, ("label", property.Label), ("isUniqueKey", property.IsUniqueKey), ("isReadOnly", property.IsReadOnly),
                                ("canFilter", property.CanFilter), ("canSort", property.CanSort), ("maxLength", property.MaxLength >= 0 ? (object)property.MaxLength : null),
                                ("relationship", property.Relationship))
                        };
                        sequence.Items.Add(item);
                    }

                    schema.Items.Add(new XmlSchemaComplexType { Name = resource.Name + "--type", Particle = sequence });
                    if (resource.CreateList)
                    {
                        var listSequence = new XmlSchemaSequence();
                        listSequence.Items.Add(new XmlSchemaElement { Name = resource.Name, MinOccurs = 0, MaxOccursString = "unbounded", SchemaTypeName = element.SchemaTypeName });
                        schema.Items.Add(new XmlSchemaComplexType { Name = resource.Name + "--list", Particle = listSequence });
                    }
                }

                // Services (003): an element per service operation and the complex types of its request and response.
                foreach (var service in definition.ServiceDefinitions)
                {
                    var element = new XmlSchemaElement { Name = service.Name, SchemaTypeName = new XmlQualifiedName(service.Name + "--request", definition.TargetNamespace) };
                    element.UnhandledAttributes = Attributes(doc, ("role", "serviceOperation"), ("path", service.Path), ("invocationMode", service.InvocationMode),
                        ("batchingMode", service.BatchingMode), ("hasTemplate", service.HasTemplate));
                    schema.Items.Add(element);
                    foreach (var (suffix, type) in new[] { ("--request", service.RequestType), ("--response", service.ResponseType) })
                    {
                        var sequence = new XmlSchemaSequence();
                        foreach (var property in type.Properties ?? new PropertyDefinitionCollection())
                        {
                            sequence.Items.Add(new XmlSchemaElement { Name = property.Name, MinOccurs = 0, SchemaTypeName = new XmlQualifiedName((property.Type as BasicType)?.Name ?? property.Type?.Name ?? "string", property.Type is BasicType ? XmlSchema.Namespace : definition.TargetNamespace) });
                        }

                        schema.Items.Add(new XmlSchemaComplexType { Name = service.Name + suffix, Particle = sequence });
                    }
                }

                list.Add(schema);
            }

            return list;
        }

        private static XmlAttribute[] Attributes(XmlDocument doc, params (string Name, object Value)[] values)
        {
            return values.Where(v => v.Value != null).Select(v =>
            {
                var attribute = doc.CreateAttribute("sme", v.Name, Sme);
                attribute.Value = v.Value is bool b ? (b ? "true" : "false") : v.Value.ToString();
                return attribute;
            }).ToArray();
        }
    }

    public class XmlSchemaWriter
    {
        private readonly XmlSchema _schema;

        public XmlSchemaWriter(XmlSchema schema) => _schema = schema;

        public void WriteTo(TextWriter writer) => _schema.Write(writer);
    }
}
