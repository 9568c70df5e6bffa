/*
 * Handles service calls for this module. Execute dispatches on the service name: for
 * CreateBasisBelegService it runs CreateBasisBelegServiceController and wraps the returned
 * DataContainer in a container response, and for InvalidateSchema it returns a schema-invalidation
 * notice. Asynchronous calls first receive an Accepted tracking response that points at a tracking
 * URL. The asynchronous execution itself runs Execute synchronously. GetTemplate returns a
 * serialized request DTO for CreateBasisBelegService and defers to the base handler for every
 * other service.
 */
using Sagede.Shared.SData;
using Sagede.Shared.SData.Handler;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using Sagede.Shared.SData.Url;
using Sagede.Shared.SData.Xml.Serialization;
using System;
using System.Net;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService
{
    public class VelbeRoSDataServiceHandler : SDataServiceHandler
    {

        /// <summary>
        /// Reports fixed tracking values: phase 'started', progress 50, zero elapsed and ten
        /// remaining seconds, and a 10000 ms polling interval.
        /// </summary>
        private TrackingInfo CreateTrackingInfo(int elapsedSeconds)
        {
            return new TrackingInfo()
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
            Sagede.Core.Data.DataContainer response = null;
            SDataResponse sDataResponse = null;
            try
            {
                // InvalidateSchema is answered directly, without building a controller or a data
                // container.
                if (Sagede.Core.Tools.StringHelper.AreEqual(ServiceDefinition.Name, "InvalidateSchema"))
                {
                    sDataResponse = Helper.SDataHelpers.CreateSchemaInvalidateResponse();
                }
                else // Handle Execution 
                {
                    // For any service name other than CreateBasisBelegService, response stays
                    // null, and that null is still passed on to CreateContainerResponse below.
                    response = null;
                    string name = ServiceDefinition.Name;
                    if (name == "CreateBasisBelegService")
                    {
                        // A controller is created for each call from the current Mandant of the
                        // service context, the service definition and the contract's resource
                        // definitions. It turns the request container into the response container.
                        VelbeRo.OL.SData.SageCRMBasisBelegService.ServiceController.CreateBasisBelegServiceController createBasisBelegServiceController = new VelbeRo.OL.SData.SageCRMBasisBelegService.ServiceController.CreateBasisBelegServiceController(Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant, ServiceDefinition, ContractDefinition.ResourceDefinitions);
                        response = createBasisBelegServiceController.Execute(base.GetRequestAsDataContainer());
                    }
                    var serializationSettings = new SerializationSettings(ContractDefinition, ServiceDefinition, Request.RequestContext.ParsedUri);
                    serializationSettings.SetOption(SerializationOptions.SerializeAnnotations, true);
                    serializationSettings.SetOption(SerializationOptions.SerializeMessages, true);
                    serializationSettings.SetOption(SerializationOptions.ApplyContractXmlNamespace, true);
                    sDataResponse = CreateContainerResponse(response, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged in full and converted into an error response, so it does
                // not propagate to the framework.
                DevInternalLogger.LogError(ex.ToString());
                sDataResponse = SDataResponse.CreateErrorResponse(ex);
            }
            return sDataResponse;
        }
        protected override SDataResponse ExecuteAsync()
        {
            // No separate background work is started; the async path runs the same synchronous
            // Execute.
            return Execute();
        }

        protected override SDataResponse ExecuteAsyncInit()
        {

            // The tracking location joins the application URL, the service Path and the tracking
            // id in key form. For example, with Path '$service/SageCRMCreateBasisBelegService' and
            // tracking id abc, the URL ends in "$service/SageCRMCreateBasisBelegService('abc')".
            var url = Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.Application) + ServiceDefinition.Path + string.Format("('{0}')", Request.RequestContext.ParsedUri.TrackingID);
            SDataTrackingResponse trackingResponse = new SDataTrackingResponse(CreateTrackingInfo(0));
            // Status 202 together with the Location tells the client that the call was accepted
            // and where to poll for its progress.
            trackingResponse.ResponseContext.StatusCode = HttpStatusCode.Accepted;
            trackingResponse.ResponseContext.Location = new Uri(url); ;

            return trackingResponse;
        }

        protected override SDataResponse GetTemplate()
        {
            Sagede.Core.Data.DataContainer response = null;
            Sagede.Core.Data.DataContainer dataContainer = new Sagede.Core.Data.DataContainer();
            Sagede.Shared.SData.Schema.ResourceDefinitionCollection resourceDefinitions = ContractDefinition.ResourceDefinitions;
            string name = ServiceDefinition.Name;
            if (name == "CreateBasisBelegService")
            {
                // The request DTO is built from the contract's resource definitions and copied
                // into a plain DataContainer, which is what the container response serializes.
                response = new VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO.CreateBasisBelegServiceRequestDTO(resourceDefinitions);
                dataContainer.CreateFrom(response);
            }
            else
            {
                return base.GetTemplate();
            }
            // Only the contract XML namespace and annotations are enabled here; unlike Execute,
            // serialization of messages is not switched on.
            SerializationSettings serializationSettings = new SerializationSettings(base.ContractDefinition, this.ServiceDefinition, base.Request.RequestContext.ParsedUri);
            serializationSettings.SetOption(SerializationOptions.ApplyContractXmlNamespace, true);
            serializationSettings.SetOption(SerializationOptions.SerializeAnnotations, true);
            return new SDataServiceContainerResponse(dataContainer, serializationSettings);
        }
    }
}
