using Sagede.Core.Data;
using Sagede.Core.Tools;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Handler;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using Sagede.Shared.SData.Url;
using System;
using System.Net;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO;
using VelbeRo.OL.SData.SageCRMBasisBelegService.ServiceController;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ServiceHandler
{
    /// <summary>
    /// Class derived from SData Service Handler.
    /// <br/><br/>
    /// This class is used to handle all requests related to the following <b>Service</b> element.
    /// </summary>
    /// <remarks>
    /// <b>Service Element Properties</b>
    /// <br/><br/>
    /// <i>Name:</i> VelbeRoSDataService
    /// <br/>
    /// <i>Root:</i> 
    /// <br/>
    /// <i>URI:</i> VelbeRo/SageCRMBasisBelegService/services/
    /// <br/>ServiceType: AsynchAction
    /// </remarks>
    public class VelbeRoSDataServiceHandler : SDataServiceHandler
    {
        
        /// <summary>
        /// This method is used to create a TrackingInfo object instance for the current 
        /// request.  
        /// </summary>
        private TrackingInfo CreateTrackingInfo(int elapsedSeconds)
        {   
            // Tracking values are fixed rather than measured: progress is always 50 and the client
            // is told to poll every 10000 ms.
            return new TrackingInfo
            {
                Phase = "started",
                PhaseDetail = string.Format("'{0}' is in process...", ServiceDefinition.Name),
                Progress = 50,
                ElapsedSeconds = elapsedSeconds,
                RemainingSeconds = 10,
                PollingMillis = 10000
            };
        }

        /// <summary>
        /// This method executes all requests related to the current service that 
        /// are made using an HTTP GET method in an synchronous manner.
        /// </summary>
        /// <returns>The SData service response.</returns>
        protected override SDataResponse Execute()
        {
            SDataResponse result = null;

            try
            {
                // Handle Schema invalidate
                if (StringHelper.AreEqual(ServiceDefinition.Name, "InvalidateSchema"))
                {
                   return Helpers.CreateSchemaInvalidateResponse();
                }

                DataContainer executeResult = null;
                // Service names not listed here leave executeResult null, and a container response
                // is still created from that null.
                switch (ServiceDefinition.Name)
                {   
                    case "CreateBasisBelegService":
                        // The company is taken from the current application server context, so
                        // this path needs an active service context for the request.
                        var createBasisBelegServiceController = new CreateBasisBelegServiceController(Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant, ServiceDefinition, ContractDefinition.ResourceDefinitions);
                        executeResult = createBasisBelegServiceController.Execute(GetRequestAsDataContainer());
                        break;
           
                }
                // These settings are not passed to CreateContainerResponse, so they have no effect
                // on the response built below.
                SerializationSettings settings = new SerializationSettings(ContractDefinition, ServiceDefinition, Request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.SerializeFull, true);
                settings.SetOption(SerializationOptions.DisplayExpanded, true);
                settings.SetOption(SerializationOptions.ResolveReferences, true);
                result = CreateContainerResponse(executeResult, true);
                
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as an SData error response instead of being
                // thrown to the framework.
                DevInternalLogger.LogError(ex.ToString());
                result = SDataResponse.CreateErrorResponse(ex);
            }
            return result;
        }

        /// <summary>
        /// This method executes all requests related to the current service that 
        /// are made using an HTTP POST method in an asynchronous manner.
        /// </summary>
        /// <returns>The SData service response.</returns>
        protected override SDataResponse ExecuteAsync()
        {
            // The asynchronous path runs the same synchronous logic, so a POST gets the final
            // result directly.
            return Execute();
        }

        /// <summary>
        /// This method executes all requests related to the current service that
        /// are made using an HTTP POST method in an asynchronous initialization phase.
        /// </summary>
        /// <returns>The SData service response.</returns>
        protected override SDataResponse ExecuteAsyncInit()
        {
            // The Location header is the exact URI that the client should continue 
            // polling for status updates.  You will most likely construct your status
            // URI with some service scoped identifier, specified in the Location property
            string locationURI = Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.Service) + ServiceDefinition.Path + string.Format("('{0}')", Request.RequestContext.ParsedUri.TrackingID);
            SDataTrackingResponse response = new SDataTrackingResponse(CreateTrackingInfo(0));           
            // 202 Accepted tells the client the execution was accepted and results are obtained by
            // polling the Location URI.
            response.ResponseContext.StatusCode = HttpStatusCode.Accepted;            
            response.ResponseContext.Location = new Uri(locationURI);
            return response;            
        }

        /// <summary>
        /// This method returns a template representation of the message a client should go to create an execution
        /// for the current service.
        /// </summary>
        /// <returns>A response containing a message template.</returns>
        protected override SDataResponse GetTemplate()
        {
            // Define Object
            DataContainer template = new DataContainer();
            ResourceDefinitionCollection resources = ContractDefinition.ResourceDefinitions;
            switch (ServiceDefinition.Name)
            {
                case "CreateBasisBelegService":
                    // The request DTO is built from the contract resources so the template matches
                    // the shape the service expects on execute.
                    CreateBasisBelegServiceRequestDTO createBasisBelegServiceRequestDTO = new CreateBasisBelegServiceRequestDTO(resources);
                    template.CreateFrom(createBasisBelegServiceRequestDTO);
                    break;
                default:
                    // Unknown service names fall back to the base handler's default template.
                    return base.GetTemplate();
            }
           
            SerializationSettings settings = new SerializationSettings(ContractDefinition, ServiceDefinition, Request.RequestContext.ParsedUri);
            settings.SetOption(SerializationOptions.SerializeFull, true);            
            settings.SetOption(SerializationOptions.ResolveReferences, true);

            return new SDataServiceContainerResponse(template, settings);
        }
    }
}
