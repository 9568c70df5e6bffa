// Stand-in for the ERP SDK's members that part 004 (projects) calls beyond the other files: the endpoint
// catalog and schema provider interfaces of the contract providers, typed container sets, and the service
// handler with its tracking answer (Sagede.Shared.SData.Handler).
using System;
using System.Linq;
using System.Net;
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Url;

namespace Sagede.Core.Data
{
    /// <summary>A set of records of one container type.</summary>
    public class DataContainerSet<T> : DataContainerSet where T : DataContainer
    {
        public DataContainerSet()
        {
        }

        public DataContainerSet(IDataContainerElement first) : base(first)
        {
        }

        public new T this[int index]
        {
            get => (T)base[index];
            set => base[index] = value;
        }

        /// <summary>Wraps a record in T through T's constructor that takes a container element.</summary>
        internal override DataContainer Wrap(DataContainer record) => record as T ?? (T)Activator.CreateInstance(typeof(T), record);
    }
}

namespace Sagede.Shared.SData
{
    /// <summary>Marks a contract provider as a catalog of endpoints (the host reads them through ISDataContractProvider).</summary>
    public interface ISDataEndpointCatalog
    {
    }

    /// <summary>Marks a contract provider as a schema source (the host reads it through ISDataContractProvider).</summary>
    public interface ISchemaProvider
    {
    }
}

namespace Sagede.Shared.SData.Handler
{
    /// <summary>The state of an asynchronous service run, as the tracking URL answers it.</summary>
    public class TrackingInfo
    {
        public string Phase { get; set; }
        public string PhaseDetail { get; set; }
        public decimal Progress { get; set; }
        public int ElapsedSeconds { get; set; }
        public int RemainingSeconds { get; set; }
        public int PollingMillis { get; set; }
    }

    public class SDataTrackingResponse : SDataResponse
    {
        public SDataTrackingResponse(TrackingInfo trackingInfo) => TrackingInfo = trackingInfo;

        public TrackingInfo TrackingInfo { get; }

        protected override object Body => new System.Collections.Generic.Dictionary<string, object>
        {
            { "phase", TrackingInfo.Phase }, { "phaseDetail", TrackingInfo.PhaseDetail }, { "progress", TrackingInfo.Progress },
            { "elapsedSeconds", TrackingInfo.ElapsedSeconds }, { "remainingSeconds", TrackingInfo.RemainingSeconds }, { "pollingMillis", TrackingInfo.PollingMillis }
        };
    }

    /// <summary>
    /// A handler of a service URL (.../$service/{path}[/$template]): finds the service of the contract by its
    /// path and runs it; $template asks for its template, a trackingID for an asynchronous start.
    /// </summary>
    public abstract class SDataServiceHandler : SDataHandlerBase
    {
        public ServiceDefinition ServiceDefinition { get; private set; }

        protected override SDataResponse HandleExecute()
        {
            var uri = Request.RequestContext.ParsedUri;
            ServiceDefinition = ContractDefinition?.ServiceDefinitions.FindByPath(uri.ServicePath);
            if (ServiceDefinition == null) return SDataErrorResponse.ServiceDefinitionNotFound(uri.ServicePath);
            if (uri.UrlType == SDataUrlType.Template) return GetTemplate();
            return uri.TrackingID != null ? ExecuteAsyncInit() : Execute();
        }

        protected abstract SDataResponse Execute();

        protected virtual SDataResponse ExecuteAsync() => Execute();

        protected virtual SDataResponse ExecuteAsyncInit() => SDataErrorResponse.NoImplementationAssigned(Request.RequestContext.GetDescription("asynchronous"));

        /// <summary>The template of the service request: each property of its request type with its default value.</summary>
        protected virtual SDataResponse GetTemplate()
        {
            var template = new DataContainer();
            foreach (var property in ServiceDefinition.RequestType.Properties) template[property.Name] = property.DefaultValue;
            return CreateContainerResponse(template, true);
        }

        /// <summary>The posted request (JSON) as a container.</summary>
        protected DataContainer GetRequestAsDataContainer() => Request.GetContentAsDataContainer<DataContainer>(new SerializationSettings(ContractDefinition, ServiceDefinition, Request.RequestContext.ParsedUri));

        protected SDataResponse CreateContainerResponse(DataContainer container, bool innerContent)
        {
            return new SDataResourceContainerSetResponse(container, new SerializationSettings(ContractDefinition, null, Request.RequestContext.ParsedUri));
        }
    }
}
