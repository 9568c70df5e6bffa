/*
 * Serves SData service operation calls for the contract. Execute answers the InvalidateSchema
 * operation with the shared schema-invalidation response and every other operation with a
 * container response. ExecuteAsync reuses Execute, while ExecuteAsyncInit returns 202 Accepted
 * with a tracking body and a Location for the client to poll. GetTemplate returns the base class's
 * template.
 */
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Core.Data;
using Sagede.Core.Tools;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Handler;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using Sagede.Shared.SData.Url;
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.ServiceHandler
{

    public class VelbeRoSDataServiceHandler : SDataServiceHandler
    {
        #region Methoden

        /// <summary>
        /// Erstellt die Status-Informationen für asynchrone Returns.
        /// </summary>
        /// <param name="elapsedSeconds">Zeit der Ausführung in Sekunden.</param>
        private TrackingInfo CreateTrackingInfo(int elapsedSeconds)
        {
            var trackingInfo = new TrackingInfo
            {
                Phase = "started",
                PhaseDetail = string.Format("'{0}' is in process...", ServiceDefinition.Name),
                Progress = 50.0m,
                ElapsedSeconds = elapsedSeconds,
                RemainingSeconds = 10,
                PollingMillis = 10000 // Wartezeit in ms
            };
            return trackingInfo;
        }

        /// <summary>
        /// Erstellt die Response für Aufrufe der Service-Handler-Methoden mit eingebetteten Methodennamen.
        /// </summary>
        protected override SDataResponse Execute()
        {
            // On an exception the error is logged and turned into an error response, which the
            // final return hands back.
            SDataResponse response = null;

            try
            {
                // This check comes before any serializer setup, so the invalidation operation
                // returns without building settings.
                if (ServiceDefinition.Name.AreEqual("InvalidateSchema"))
                {
                    return SDataHelpers.CreateSchemaInvalidateResponse();
                }

                DataContainer dataContainer = null;

                var methodName = ServiceDefinition.Name;

                #region Serialisierer einstellen
                // The settings are built from the contract, the service definition and the parsed
                // URI, with indented JSON and output of empty collections enabled.
                var serializeSetting = new SerializationSettings(ContractDefinition, ServiceDefinition, Request.RequestContext.ParsedUri);
                serializeSetting.SetOption(SerializationOptions.UseLookupPropertyAttributeNameForDictionaryMetaProperties, true);
                serializeSetting.SetOption(SerializationOptions.IndentJson, true);
                serializeSetting.SetOption(SerializationOptions.EmitJsonEmptyCollections, true);
                #endregion

                response = CreateContainerResponse(dataContainer, true);
                return response;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                response = SDataResponse.CreateErrorResponse(exc);
            }
            return response;
        }

        /// <summary>
        /// Erstellt die Response für Aufrufe der Service-Handler-Methoden als sofortige Reaktion, wenn der Wert 'async' im Segment $service gesetzt ist.
        /// </summary>
        protected override SDataResponse ExecuteAsync()
        {
            // The async variant runs the same work synchronously and returns the finished result.
            return Execute();
        }

        /// <summary>
        /// Erstellt die Response für Aufrufe der Service-Handler-Methoden als sofortige Reaktion, wenn der Wert 'init' im Segment $service gesetzt ist.
        /// </summary>
        protected override SDataResponse ExecuteAsyncInit()
        {
            // The Location is the base URI, then the service path, then the tracking ID in quotes
            // and parentheses. With path MyService and tracking ID 42, the URI ends in
            // MyService('42').
            var uri = $"{Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.BaseUri)}{ServiceDefinition.Path}{$"('{Request.RequestContext.ParsedUri.TrackingID}')"}";

            // Elapsed time is 0 because the operation has only been accepted at this point.
            var response = new SDataTrackingResponse(CreateTrackingInfo(0));
            response.ResponseContext.StatusCode = System.Net.HttpStatusCode.Accepted;
            response.ResponseContext.Location = new Uri(uri);
            return response;
        }

        protected override SDataResponse GetTemplate()
        {
            var dataContainer = new DataContainer();
            var rds = ContractDefinition.ResourceDefinitions;
            string methodName = ServiceDefinition.Name;
            
            return base.GetTemplate();
        }
        #endregion Methoden

    }

}
