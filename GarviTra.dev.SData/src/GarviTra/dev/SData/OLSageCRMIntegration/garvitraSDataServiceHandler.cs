/*
 * Answers SData service calls for the integration: a call to the service named "InvalidateSchema"
 * gets a schema-invalidation response, and any other service gets a container response. Any
 * exception in that path is logged and returned as an SData error response. Async runs reuse the
 * same synchronous logic. Starting an async run returns 202 Accepted with a tracking location
 * built from the request URI.
 */
using System;
using System.Net;
using Sagede.Core.Data;
using Sagede.Core.Tools;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Handler;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using Sagede.Shared.SData.Url;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;

namespace garvitra.dev.SData.OLSageCRMIntegration
{
    public class garvitraSDataServiceHandler : SDataServiceHandler
    {
        /// <summary>
        /// Builds a fixed progress snapshot; only the detail text varies, naming the current
        /// service.
        /// </summary>
        TrackingInfo CreateTrackingInfo(int elapsedSeconds)
        {
            return new TrackingInfo
            {
                Phase = "started",
                PhaseDetail = string.Format("'{0}' is in process...", ServiceDefinition.Name),
                Progress = 50,
                ElapsedSeconds = 0,
                RemainingSeconds = 10,
                PollingMillis = 10000
            };
        }

        protected override SDataResponse Execute()
        {
            try
            {
                if (StringHelper.AreEqual(ServiceDefinition.Name, "InvalidateSchema"))
                {
                    return SDataHelpers.CreateSchemaInvalidateResponse();
                }

                var serviceResult = default(DataContainer);

                var serializationSettings = new SerializationSettings(ContractDefinition, ServiceDefinition, Request.RequestContext.ParsedUri);
                serializationSettings.SetOption(SerializationOptions.ExcludedProperties, true);
                serializationSettings.SetOption(SerializationOptions.FlatDataContainer, true);
                serializationSettings.SetOption(SerializationOptions.PreferXmlAttributes, true);
                return CreateContainerResponse(serviceResult, true);
            }
            catch (Exception ex)
            {
                // ToString keeps the exception type, message and stack trace in the log, and the
                // caller still gets an error response rather than an unhandled exception.
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// The async run does the same work as a direct call to Execute.
        /// </summary>
        protected override SDataResponse ExecuteAsync()
        {
            return this.Execute();
        }

        protected override SDataResponse ExecuteAsyncInit()
        {
            string trackingRootUrl = Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.Tracking).ToString() + this.ServiceDefinition.Path;
            string locationUri = trackingRootUrl + string.Format("('{0}')", (object)Request.RequestContext.ParsedUri.TrackingID);
            var response = new SDataTrackingResponse(CreateTrackingInfo(0));
            // Accepted with a Location header points the client at the tracking URI instead of
            // returning the result now.
            response.ResponseContext.StatusCode = HttpStatusCode.Accepted;
            response.ResponseContext.Location = new Uri(locationUri);
            return response;
        }

        protected override SDataResponse GetTemplate()
        {
            return base.GetTemplate();
        }
    }
}
