// Stand-in for the ERP application server's SData layer (Sagede.Shared.SData.*): contract
// providers and endpoints, URL filters, handler dispatch, requests and responses (written as
// JSON or XML), and the JSON reading of posted payloads into data containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Web.Script.Serialization;
using Sagede.Core.Data;
using Sagede.Shared.SData.MetaData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace Sagede.Shared.SData.MetaData
{
    public enum SchemaContentType { Application, Atom, ReadWriteContract, Odata, JsonSchema, Native, SDataSchema }

    public interface ISchemaInfo
    {
        ContractDefinition Schema { get; }
        string Version { get; }
        SchemaContentType ContentType { get; }
    }

    public class SchemaInfo : ISchemaInfo
    {
        public ContractDefinition Schema { get; set; }
        public string Version { get; set; }
        public SchemaContentType ContentType { get; set; }
    }
}

namespace Sagede.Shared.ServiceModel
{
    public class DataMissingPrimaryKeyException : Exception
    {
        public DataMissingPrimaryKeyException(string message) : base(message)
        {
        }
    }
}

namespace Sagede.Shared.SData.Syndication
{
    public static class DataContainerSetPagingExtension
    {
        /// <summary>Sets the paging figures that the feed carries: startIndex, itemsPerPage, totalResults.</summary>
        public static void SetSDataPagingInfo(this DataContainerSet set, int startIndex, int itemsPerPage, long totalResults)
        {
            set.StartIndex = startIndex;
            set.ItemsPerPage = itemsPerPage;
            set.TotalResults = totalResults;
        }
    }
}

namespace Sagede.Shared.SData.Serialization
{
    [Flags]
    public enum SerializationOptions
    {
        None = 0, UseInternalName = 1, InnerContent = 2, EnrichUnmappedMetadataProperties = 4, ConvertForLastChangedByUser = 8,
        PrintType = 16, PrintId = 32, PrintReferenceUrl = 64,
        UseLabels = 128, UseLightResult = 256, SerializeViewComplete = 512, IncludeProperties = 1024, IncludeTypeDefinition = 2048, IncludeLinks = 4096,
        // 003's options
        IncludeSchemaInLinks = 8192, IncludeSDataNamespace = 16384, IncludeXsi10References = 32768, AlternatePrimaryKey = 65536, ElementValueText = 131072,
        AttributeValueSdataUri = 262144, IncludeTotalCount = 524288, IncludeTotalResults = 1048576, UseAutoCompleteUri = 2097152,
        UseLookupPropertyAttributeNameForDictionaryMetaProperties = 4194304, IndentJson = 8388608, EmitJsonEmptyCollections = 16777216,
        // 002's options
        SerializeFull = 33554432, DisplayExpanded = 67108864, ResolveReferences = 134217728
    }

    public class SerializationSettings
    {
        public SerializationSettings(ContractDefinition contract, ResourceDefinition resource, SDataUri uri, SerializationOptions options = SerializationOptions.None)
        {
            Contract = contract;
            Resource = resource;
            Uri = uri;
            Options = options;
        }

        public SerializationSettings(ContractDefinition contract, ServiceDefinition service, SDataUri uri) : this(contract, (ResourceDefinition)null, uri)
        {
        }

        /// <summary>Settings for a resource given as its element definition (002).</summary>
        public SerializationSettings(ContractDefinition contract, ElementDefinition element, SDataUri uri) : this(contract, element as ResourceDefinition, uri)
        {
        }

        public ContractDefinition Contract { get; }
        public ResourceDefinition Resource { get; }
        public SDataUri Uri { get; }
        public SerializationOptions Options { get; private set; }

        public void SetOption(SerializationOptions option, bool on) => Options = on ? Options | option : Options & ~option;
    }

    public interface ISDataSerializer
    {
        object ReadFromStream(Stream stream, SerializationSettings settings);
    }

    /// <summary>Gives the JSON serializer of a single container or of a set.</summary>
    public abstract class SDataSerializerFactory
    {
        private readonly bool _set;

        protected SDataSerializerFactory(bool set) => _set = set;

        public ISDataSerializer GetSerializer(IEnumerable<ContentType> contentTypes) => new JsonContainerSerializer(_set);
    }

    public class ResourceContainerSerializerFactory : SDataSerializerFactory
    {
        public static readonly ResourceContainerSerializerFactory Current = new ResourceContainerSerializerFactory();
        private ResourceContainerSerializerFactory() : base(false) { }
    }

    public class ResourceContainerSetSerializerFactory : SDataSerializerFactory
    {
        public static readonly ResourceContainerSetSerializerFactory Current = new ResourceContainerSetSerializerFactory();
        private ResourceContainerSetSerializerFactory() : base(true) { }
    }

    public class QueryContainerSerializerFactory : SDataSerializerFactory
    {
        public static readonly QueryContainerSerializerFactory Current = new QueryContainerSerializerFactory();
        private QueryContainerSerializerFactory() : base(false) { }
    }

    public class QueryContainerSetSerializerFactory : SDataSerializerFactory
    {
        public static readonly QueryContainerSetSerializerFactory Current = new QueryContainerSetSerializerFactory();
        private QueryContainerSetSerializerFactory() : base(true) { }
    }

    public class ServiceContainerSerializerFactory : SDataSerializerFactory
    {
        public static readonly ServiceContainerSerializerFactory Current = new ServiceContainerSerializerFactory();
        private ServiceContainerSerializerFactory() : base(false) { }
    }

    /// <summary>
    /// JSON in and out: an object is a container (its "$key" the key, an array value a child set),
    /// an array or {"$resources": [...]} a set.
    /// </summary>
    public class JsonContainerSerializer : ISDataSerializer
    {
        private readonly bool _set;

        public JsonContainerSerializer(bool set) => _set = set;

        public object ReadFromStream(Stream stream, SerializationSettings settings)
        {
            var json = new JavaScriptSerializer().DeserializeObject(new StreamReader(stream).ReadToEnd());
            if (json is IDictionary<string, object> map && map.TryGetValue("$resources", out var resources)) json = resources;
            if (!_set) return ToContainer((IDictionary<string, object>)json);
            var set = new DataContainerSet();
            set.AddRange(((IEnumerable)json).Cast<IDictionary<string, object>>().Select(ToContainer));
            return set;
        }

        private static DataContainer ToContainer(IDictionary<string, object> map)
        {
            var container = new DataContainer();
            foreach (var field in map)
            {
                if (field.Key == "$key") container.KeyValue = Convert.ToString(field.Value);
                else if (field.Key.StartsWith("$")) continue;
                else if (field.Value is object[] items)
                {
                    var children = new DataContainerSet();
                    children.AddRange(items.Cast<IDictionary<string, object>>().Select(ToContainer));
                    container.FillChild(field.Key, children);
                }
                else container[field.Key] = field.Value;
            }

            return container;
        }

        public static object ToJson(IDataContainerElement element)
        {
            if (element == null) return null; // a handler that answers no content (003's service and specific handlers)
            if (element is DataContainerSet set)
            {
                var items = set.Select(ToJson).ToList();
                if (set.TotalResults == null) return items;
                return new Dictionary<string, object> { { "$totalResults", set.TotalResults }, { "$startIndex", set.StartIndex }, { "$itemsPerPage", set.ItemsPerPage }, { "$resources", items } };
            }

            var container = (DataContainer)element;
            var map = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(container.KeyValue)) map["$key"] = container.KeyValue;
            foreach (var name in container.FieldNames)
            {
                var value = container[name];
                map[name] = value is DateTime d ? d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)
                    : value is byte[] b ? Convert.ToBase64String(b) : value is Guid g ? g.ToString() : value is DBNull ? null : value;
            }

            foreach (var child in container.Children) map[child.Key] = ToJson(child.Value);
            return map;
        }
    }
}

namespace Sagede.Shared.SData
{
    public class SDataDatasetDescription
    {
        public SDataDatasetDescription(string name) => Name = name;

        public string Name { get; }
    }

    public interface ISDataContractProvider
    {
        string Description { get; }
        string Name { get; }
        string Namespace { get; }
        IEnumerable<SDataDatasetDescription> GetDatasets(string application, IEnumerable<SDataDatasetDescription> availableDatasets);
        IEnumerable<ISDataEndpoint> GetEndpoints(out bool orderbyPriority);
        ISchemaInfo GetSchema(string datasetName);
        bool SchemaIsChanged(string datasetName, string version);
    }

    public static class SDataConfigurationContext
    {
        /// <summary>Error responses carry the exception's type and inner messages.</summary>
        public static bool FaultDetails { get; set; }
    }

    /// <summary>Decides which request URLs an endpoint serves.</summary>
    public abstract class SDataFilter
    {
        public static readonly SDataFilter AllEntitiesFilter = new UriFilter(u => u.UrlType == SDataUrlType.Dataset);
        public static readonly SDataFilter SchemaFilter = new UriFilter(u => u.UrlType == SDataUrlType.ContractSchema);
        public static readonly SDataFilter ResourceFilter = new UriFilter(u => u.ResourceCollection.Length > 0 && u.UrlType != SDataUrlType.ContractSchema && u.ResourceCollection != "$service");
        public static readonly SDataFilter ServiceFilter = new UriFilter(u => u.ResourceCollection == "$service");

        public int Priority { get; private set; }

        public abstract bool IsMatch(SDataUri uri);

        public SDataFilter SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }

        private class UriFilter : SDataFilter
        {
            private readonly Func<SDataUri, bool> _match;

            public UriFilter(Func<SDataUri, bool> match) => _match = match;

            public override bool IsMatch(SDataUri uri) => _match(uri);
        }
    }

    public class SDataUriTypeFilter : SDataFilter
    {
        private readonly SDataUrlType _type;

        public SDataUriTypeFilter(SDataUrlType type) => _type = type;

        public override bool IsMatch(SDataUri uri) => uri.Is(_type);
    }

    public class SDataOrAggregatingFilter : SDataFilter
    {
        private readonly SDataFilter[] _filters;

        public SDataOrAggregatingFilter(params SDataFilter[] filters) => _filters = filters;

        public override bool IsMatch(SDataUri uri) => _filters.Any(f => f.IsMatch(uri));
    }

    public interface ISDataHandlerFactory
    {
        SDataHandlerBase CreateHandler();
    }

    public class SDataHandlerFactoryGeneric<THandler> : ISDataHandlerFactory where THandler : SDataHandlerBase, new()
    {
        public SDataHandlerBase CreateHandler() => new THandler();
    }

    public interface ISDataEndpoint
    {
        SDataFilter Filter { get; }
        ISDataHandlerFactory HandlerFactory { get; }
    }

    public class SDataEndpoint : ISDataEndpoint
    {
        public SDataEndpoint(SDataFilter filter, ISDataHandlerFactory handlerFactory)
        {
            Filter = filter;
            HandlerFactory = handlerFactory;
        }

        public SDataFilter Filter { get; }
        public ISDataHandlerFactory HandlerFactory { get; }
    }

    /// <summary>The contracts whose schemas the host has built, by contract name.</summary>
    public class SDataSchemaCatalog
    {
        private readonly Dictionary<string, ContractDefinition> _contracts = new Dictionary<string, ContractDefinition>(StringComparer.OrdinalIgnoreCase);

        public void Add(ContractDefinition contract) => _contracts[contract.Name] = contract;

        public ContractDefinition GetContractDefinition(string contract, string dataset) => _contracts.TryGetValue(contract, out var definition) ? definition : null;
    }

    public class SDataScope
    {
        public SDataSchemaCatalog Schema { get; } = new SDataSchemaCatalog();
    }

    public class SDataRequestContext
    {
        public SDataUri ParsedUri { get; set; }
        public HttpMethod HttpMethod { get; set; }
        public string ContentType { get; set; }

        public string GetDescription() => HttpMethod.ToString().ToUpperInvariant() + " " + ParsedUri;

        public string GetDescription(string detail) => GetDescription() + " (" + detail + ")";
    }

    public class SDataRequest
    {
        public SDataRequest(SDataUri uri, HttpMethod method, string contentType, Stream content)
        {
            RequestContext = new WebRequestContext { ParsedUri = uri, HttpMethod = method, ContentType = contentType ?? "application/json" };
            ContentStream = content ?? new MemoryStream();
        }

        public SDataRequestContext RequestContext { get; }
        public Stream ContentStream { get; }

        public T GetContentAsDataContainer<T>(SerializationSettings settings) where T : DataContainer
        {
            return (T)new JsonContainerSerializer(false).ReadFromStream(ContentStream, settings);
        }
    }

    public class SDataResponseContext
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "application/json";
        public string SchemaVersion { get; set; }
        public string Notification { get; set; }
        public Uri Location { get; set; }
    }

    public class SDataDiagnosis
    {
        public string Severity { get; set; } = "error";
        public string Message { get; set; }
    }

    public class SDataDiagnoses
    {
        public List<SDataDiagnosis> Items { get; } = new List<SDataDiagnosis>();
    }

    public class SDataErrorDescription
    {
        public HttpStatusCode HttpStatus { get; set; }
        public string Message { get; set; }
    }

    public class SDataResponse
    {
        private Action<TextWriter> _writer;

        public SDataResponseContext ResponseContext { get; } = new SDataResponseContext();
        public SDataDiagnoses Diagnoses { get; } = new SDataDiagnoses();

        /// <summary>The body as JSON (or what a writer action writes), null without one.</summary>
        protected virtual object Body => Diagnoses.Items.Count == 0 ? null : new Dictionary<string, object> { { "$diagnoses", Diagnoses.Items.Select(d => new Dictionary<string, object> { { "severity", d.Severity }, { "message", d.Message } }).ToList() } };

        public static SDataEmptyResponse CreateEmptyResponse(HttpStatusCode status = HttpStatusCode.OK) => new SDataEmptyResponse(status);

        public static SDataResponse CreateWriterActionResponse(Action<TextWriter> writer) => new SDataResponse { _writer = writer };

        public static SDataResponse CreateErrorResponse(Exception exception) => new SDataErrorResponse(exception);

        public static SDataResponse CreateErrorResponse(SDataErrorDescription error)
        {
            var response = new SDataResponse().SetHttpStatus(error.HttpStatus);
            response.Diagnoses.Items.Add(new SDataDiagnosis { Message = error.Message });
            return response;
        }

        public SDataResponse SetHttpStatus(HttpStatusCode status)
        {
            ResponseContext.StatusCode = status;
            return this;
        }

        public SDataResponse SetLocation(Uri location)
        {
            ResponseContext.Location = location;
            return this;
        }

        /// <summary>Writes the response as the host sends it: status line, headers, blank line, body.</summary>
        public void WriteTo(TextWriter writer)
        {
            writer.WriteLine("HTTP {0} {1}", (int)ResponseContext.StatusCode, ResponseContext.StatusCode);
            if (ResponseContext.Location != null) writer.WriteLine("Location: " + ResponseContext.Location);
            if (ResponseContext.SchemaVersion != null) writer.WriteLine("SchemaVersion: " + ResponseContext.SchemaVersion);
            if (ResponseContext.Notification != null) writer.WriteLine("Notification: " + ResponseContext.Notification);
            writer.WriteLine();
            if (_writer != null) _writer(writer);
            else if (Body != null) writer.Write(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(Body));
            writer.WriteLine();
        }
    }

    public class SDataEmptyResponse : SDataResponse
    {
        public SDataEmptyResponse(HttpStatusCode status = HttpStatusCode.OK) => ResponseContext.StatusCode = status;
    }

    public class SDataErrorResponse : SDataResponse
    {
        /// <summary>A refused request (bad argument or format) is a 400, anything else a 500.</summary>
        public SDataErrorResponse(Exception exception)
        {
            ResponseContext.StatusCode = exception is ArgumentException || exception is FormatException || exception is NotImplementedException || exception is MissingFieldException
                ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError;
            var message = exception?.Message ?? "Unknown error";
            for (var inner = exception?.InnerException; SDataConfigurationContext.FaultDetails && inner != null; inner = inner.InnerException) message += " -> " + inner.Message;
            Diagnoses.Items.Add(new SDataDiagnosis { Message = message });
        }

        private static SDataResponse Error(HttpStatusCode status, string message) => CreateErrorResponse(new SDataErrorDescription { HttpStatus = status, Message = message });

        public static SDataResponse NoResultFound() => Error(HttpStatusCode.NotFound, "No result found.");
        public static SDataResponse HttpMethodNotAllowed() => Error(HttpStatusCode.MethodNotAllowed, "HTTP method not allowed.");
        public static SDataResponse NoImplementationAssigned(string request) => Error(HttpStatusCode.NotImplemented, "No implementation for " + request);
        public static SDataResponse QueryDefinitionNotFound(string path) => Error(HttpStatusCode.NotFound, "Query not found: " + path);
        public static SDataResponse ServiceDefinitionNotFound(string path) => Error(HttpStatusCode.NotFound, "Service not found: " + path);
    }

    public class SDataResourceContainerSetResponse : SDataResponse
    {
        public SDataResourceContainerSetResponse(IDataContainerElement content, SerializationSettings settings)
        {
            Content = content;
            Settings = settings;
        }

        public IDataContainerElement Content { get; }
        public SerializationSettings Settings { get; }
        protected override object Body => JsonContainerSerializer.ToJson(Content);
    }

    /// <summary>A handler of one request: the host creates it for the matching endpoint and executes it.</summary>
    public abstract class SDataHandlerBase
    {
        public SDataRequest Request { get; private set; }
        public SDataScope Scope { get; private set; }
        public ContractDefinition ContractDefinition { get; private set; }

        public SDataResponse Execute(SDataRequest request, SDataScope scope)
        {
            Request = request;
            Scope = scope;
            ContractDefinition = scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset);
            return HandleExecute();
        }

        protected abstract SDataResponse HandleExecute();
    }

    /// <summary>Dispatches a resource request by method and URL type to the handler's operations.</summary>
    public abstract class SDataResourceHandler : SDataHandlerBase
    {
        protected ResourceDefinition ResourceKindDefinition => ContractDefinition?.ResourceDefinitions.TryGetByPluralName(Request.RequestContext.ParsedUri.ResourceCollection);

        protected override SDataResponse HandleExecute()
        {
            var uri = Request.RequestContext.ParsedUri;
            switch (Request.RequestContext.HttpMethod)
            {
                case HttpMethod.Post: return Create(Request);
                case HttpMethod.Put: return Update(Request);
                case HttpMethod.Delete: return Delete(Request);
            }

            switch (uri.UrlType)
            {
                case SDataUrlType.Template: return GetTemplate(Request);
                case SDataUrlType.Resource: return GetItem(Request);
                case SDataUrlType.Property:
                    var segment = uri.PropertySegments.Last();
                    var resource = ContractDefinition.ResourceDefinitions.TryGetByPluralName(segment.Text);
                    return segment.HasParameter ? GetPropertyItem(Request, resource) : GetPropertyList(Request, resource);
                default: return GetList(Request);
            }
        }

        private SDataResponse NotSupported() => SDataErrorResponse.NoImplementationAssigned(Request.RequestContext.GetDescription());

        protected virtual SDataResponse GetItem(SDataRequest request) => NotSupported();
        protected virtual SDataResponse GetList(SDataRequest request) => NotSupported();
        protected virtual SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition) => NotSupported();
        protected virtual SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition) => NotSupported();
        protected virtual SDataResponse GetTemplate(SDataRequest request) => NotSupported();
        protected virtual SDataResponse Create(SDataRequest request) => NotSupported();
        protected virtual SDataResponse Update(SDataRequest request) => NotSupported();
        protected virtual SDataResponse Delete(SDataRequest request) => NotSupported();

        protected SDataResponse CreateContainerSetResponse(DataContainerSet set, ResourceDefinition resource, bool innerContent)
        {
            return new SDataResourceContainerSetResponse(set, new SerializationSettings(ContractDefinition, resource, Request.RequestContext.ParsedUri));
        }

        protected SDataResponse CreateContainerSetResponse(DataContainerSet set, bool innerContent) => CreateContainerSetResponse(set, ResourceKindDefinition, innerContent);

        protected SDataResponse CreateContainerResponse(DataContainer container, bool innerContent)
        {
            return new SDataResourceContainerSetResponse(container, new SerializationSettings(ContractDefinition, ResourceKindDefinition, Request.RequestContext.ParsedUri));
        }
    }

    /// <summary>The host's own answer to a dataset URL: the resource kinds of the contract.</summary>
    public class SDataIntermediateResourceHandler : SDataHandlerBase
    {
        protected override SDataResponse HandleExecute()
        {
            var set = new DataContainerSet();
            foreach (var resource in ContractDefinition.ResourceDefinitions)
            {
                var container = new DataContainer();
                container["name"] = resource.PluralName;
                container["label"] = resource.Label;
                set.Add(container);
            }

            return new SDataResourceContainerSetResponse(set, null);
        }
    }
}
