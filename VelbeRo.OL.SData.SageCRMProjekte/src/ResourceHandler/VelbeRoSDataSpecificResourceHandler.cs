/*
 * Handles SData read requests for project-specific resources. Each of the four read overrides
 * resolves the contract's resource definitions from the contract and dataset in the parsed URI,
 * derives a kind name, and returns a container-set response. GetList and both property reads
 * serialize with properties, type definitions and links switched on. Any exception in a read is
 * logged and returned as an SData error response rather than rethrown. Update, Create, Delete and
 * GetTemplate pass straight through to the base handler.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceHandler
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData;
    using Sagede.Shared.SData.Schema;
    using Sagede.Shared.SData.Serialization;
    using VelbeRo.OL.SData.Shared.InternalLogger;
    using Sagede.ApplicationServer.OfficeLine;
    using Sagede.Core.Data;

    /// <summary>
    /// Handler for project-specific resources; each read method resolves the kind name and
    /// serialization settings, then returns a response built from a container set.
    /// </summary>
    public class VelbeRoSDataSpecificResourceHandler : SDataResourceHandler
    {
        /// <summary>
        /// Reads a single item; unlike the other three reads, it hands the response to the base
        /// class's CreateContainerSetResponse rather than constructing the response type directly.
        /// </summary>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;


                // The schema lookup uses both the contract and the dataset segments of the request
                // URI, so the same handler serves whichever contract and dataset the URI names.
                ResourceDefinitionCollection resourceDefinitions = Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).
                    ResourceDefinitions;
                // If the plural collection name is unknown, the as-cast gives null and reading
                // Name throws, so the request ends in the catch block below.
                var kindName = (resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection) as ElementDefinition).Name;
                // dcs stays null here, so the response is built from a null container set;
                // kindName and resourceDefinitions are computed but not used further.
                DataContainerSet dcs = null;

               
                // Serialization
                SerializationSettings settings = new SerializationSettings(
                    ContractDefinition,
                    ResourceKindDefinition,
                    request.RequestContext.ParsedUri);

                settings.SetOption(SerializationOptions.IncludeProperties, true);
                settings.SetOption(SerializationOptions.IncludeTypeDefinition, true);
                settings.SetOption(SerializationOptions.IncludeLinks, true);

                // The serialization settings built above are not passed on; this call relies on
                // its own defaults with the flag set to true.
                return CreateContainerSetResponse(dcs, ResourceKindDefinition, true);
            }
            catch (Exception ex)
            {
                // ToString logs the exception type, message and stack trace together, so the log
                // holds more detail than the error response.
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Reads a collection; it differs from GetItem only in wrapping the container set in an
        /// SDataResourceContainerSetResponse built with the settings created here.
        /// </summary>
        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;


                ResourceDefinitionCollection resourceDefinitions = Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).
                    ResourceDefinitions;
                var kindName = (resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection) as ElementDefinition).Name;
                // As in GetItem, no container set is filled, so the response wraps null.
                DataContainerSet dcs = null;

                // Serialization
                SerializationSettings settings = new SerializationSettings(
                    ContractDefinition,
                    ResourceKindDefinition,
                    request.RequestContext.ParsedUri);

                // Each option is set to true explicitly, so the payload carries the properties,
                // the type definition and the links regardless of the defaults in
                // SerializationSettings.
                settings.SetOption(SerializationOptions.IncludeProperties, true);
                settings.SetOption(SerializationOptions.IncludeTypeDefinition, true);
                settings.SetOption(SerializationOptions.IncludeLinks, true);

                return
                    new SDataResourceContainerSetResponse(dcs, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Serves a property of a resource; the framework passes the property's resource definition
        /// in, so the URI's collection name is not consulted for the kind.
        /// </summary>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            try
            {
                // The same ServiceContext.Current access appears in every read method, so each
                // request needs a current service context before any schema work runs.
                var mandant = ServiceContext.Current.Mandant;


                ResourceDefinitionCollection resourceDefinitions = Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).
                    ResourceDefinitions;
                // For property requests the kind comes from the passed resource definition instead
                // of the URI collection name.
                var kindName = resourceDefinition.Name;
                DataContainerSet dcs = null;

              
                // Serialization
                SerializationSettings settings = new SerializationSettings(
                    ContractDefinition,
                    ResourceKindDefinition,
                    request.RequestContext.ParsedUri);

                settings.SetOption(SerializationOptions.IncludeProperties, true);
                settings.SetOption(SerializationOptions.IncludeTypeDefinition, true);
                settings.SetOption(SerializationOptions.IncludeLinks, true);

                return
                    new SDataResourceContainerSetResponse(dcs, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Mirrors GetPropertyItem step for step; a change to one should usually be copied to the
        /// other.
        /// </summary>
        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            try
            {
                // A null resourceDefinition is not checked here; reading its Name would throw, and
                // the catch block would return that exception as an error response.
                var mandant = ServiceContext.Current.Mandant;


                ResourceDefinitionCollection resourceDefinitions = Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).
                    ResourceDefinitions;
                // Same as GetPropertyItem: the kind name is taken from the passed definition, and
                // the container set stays null.
                var kindName = resourceDefinition.Name;
                DataContainerSet dcs = null;


                
                // Serialization
                SerializationSettings settings = new SerializationSettings(
                    ContractDefinition,
                    ResourceKindDefinition,
                    request.RequestContext.ParsedUri);

                settings.SetOption(SerializationOptions.IncludeProperties, true);
                settings.SetOption(SerializationOptions.IncludeTypeDefinition, true);
                settings.SetOption(SerializationOptions.IncludeLinks, true);

                return
                    new SDataResourceContainerSetResponse(dcs, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Writes are not specialised: Update, Create and Delete defer entirely to
        /// SDataResourceHandler, so whatever the base class does for them applies unchanged.
        /// </summary>
        protected override SDataResponse Update(SDataRequest request)
        {
            return base.Update(request);
        }

        protected override SDataResponse Create(SDataRequest request)
        {
            return base.Create(request);
        }

        protected override SDataResponse Delete(SDataRequest request)
        {
            return base.Delete(request);
        }

        /// <summary>
        /// Template requests likewise get the base handler's behaviour, with no logging or error
        /// conversion added here.
        /// </summary>
        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            return base.GetTemplate(request);
        }

      
    }
}
