/*
 * Handles SData service calls for this project. Synchronous and asynchronous execution share one
 * path, which answers a schema-invalidation request directly and turns any exception into a logged
 * error response. Asynchronous init instead replies at once with 202 Accepted and a tracking
 * document.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.InternalLogger;
using Sagede.Core.Data;
using Sagede.Core.Tools;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Handler;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using System;
using System.Net;

namespace VelbeRo.OL.SData.SageCRMProjekte.ServiceHandler
{
    public class VelbeRoSDataServiceHandler : SDataServiceHandler
    {
        /// <summary>
        /// Builds a fixed progress snapshot: phase "started", progress 1, ten remaining seconds and
        /// a 10000 ms (10 s) polling interval; only the elapsed seconds vary.
        /// </summary>
        private TrackingInfo CreateTrackingInfo(int elapsedSeconds)
        {
            return new TrackingInfo()
            {
                Phase = "started",
                PhaseDetail = string.Format("'{0}' is in process...", this.ServiceDefinition.Name),
                Progress = 1,
                ElapsedSeconds = elapsedSeconds,
                RemainingSeconds = 10,
                PollingMillis = 10000,
            };
        }

        protected override SDataResponse Execute()
        {
            try
            {
                // The service name is compared case-insensitively, so "invalidateschema" also
                // short-circuits here before any serialization setup.
                if (StringHelper.EqualsIgnCase(this.ServiceDefinition.Name, "InvalidateSchema"))
                {
                    return SDataHelpers.CreateSchemaInvalidateResponse();
                }

                DataContainer dataContainer = null;
                SerializationSettings serializationSettings = null;
                serializationSettings = new SerializationSettings(this.ContractDefinition, this.ServiceDefinition, this.Request.RequestContext.ParsedUri);
                serializationSettings.SetOption(SerializationOptions.UseLabels, true);
                serializationSettings.SetOption(SerializationOptions.UseLightResult, true);
                serializationSettings.SetOption(SerializationOptions.SerializeViewComplete, true);
                return this.CreateContainerResponse(dataContainer, true);
            }
            catch (Exception e)
            {
                // The full exception text is logged before it becomes an SData error response, so
                // no exception leaves Execute.
                DevInternalLogger.LogError(e.ToString());
                return SDataResponse.CreateErrorResponse(e);
            }
        }

        protected override SDataResponse ExecuteAsync()
        {
            // Async execution runs the same synchronous path, so both modes give the same result.
            return Execute();
        }

        protected override SDataResponse ExecuteAsyncInit()
        {
            // The polling URL is the service base folder, then the service path, then the tracking
            // id in quoted parentheses; for example, tracking id abc ends in ('abc').
            var operationLocationUrl = this.Request.RequestContext.ParsedUri.GetUriBySDataUrlType(Sagede.Shared.SData.Url.SDataPartialUrlType.BasisServiceFolder) + ServiceDefinition.Path + string.Format("('{0}')", this.Request.RequestContext.ParsedUri.TrackingID);

            // Elapsed time is 0 because the operation is only being accepted here.
            var result = new SDataTrackingResponse(this.CreateTrackingInfo(0));
            // 202 together with the Location header tells the client to poll that URL rather than
            // wait for a result.
            result.ResponseContext.StatusCode = HttpStatusCode.Accepted;
            result.ResponseContext.Location = new Uri(operationLocationUrl);
            return result;
        }

        protected override SDataResponse GetTemplate()
        {
            return base.GetTemplate();
        }
    }
}
