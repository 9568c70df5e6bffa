/*
 * Answers SData read requests for a set of service sample resources by returning a single data
 * container that describes a request or response shape. GetItem and GetList both map the requested
 * resource collection to its resource kind name through the contract's definitions, then ask
 * GetSampleObject for a matching container. A null result is turned into an exception, and any
 * exception is logged and returned as an error response. GetItem builds its response through a
 * base class helper, while GetList serializes with properties, type definition and links included.
 * Property reads, templates and writes pass to the base handler unchanged.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.ResourceHandler
{
    using System;

    using SData.Shared;

    using Sagede.ApplicationServer.OfficeLine;
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData;
    using Sagede.Shared.SData.Schema;
    using Sagede.Shared.SData.Serialization;
    using VelbeRo.OL.SData.Shared.InternalLogger;

    public class VelbeRoSDataServiceResourceHandler : SDataResourceHandler
    {

        protected override SDataResponse GetItem(SDataRequest request)
        {

            try
            {
                var mandant = ServiceContext.Current.Mandant;

                // The contract and dataset from the parsed URI select the resource definitions,
                // and the URI's resource collection is then looked up by its plural name to get
                // the kind name.
                ResourceDefinitionCollection resourceDefinitions = Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).
                    ResourceDefinitions;
                // A lookup result that is not an ElementDefinition becomes null through the 'as'
                // cast; reading Name then throws, and the catch returns that as an error response.
                var kindName = (resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection) as ElementDefinition).Name;
                DataContainerSet dcs = new DataContainerSet();

                DataContainer dc = null;

                // The names are checked in four if/else pairs; since kindName can equal only one
                // name, a later pair never overwrites an earlier pair's result.
                if (kindName == "CreateBasisBelegServiceRequestSample")
                    dc = GetSampleObject("CreateBasisBelegServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateBasisBelegServiceResponseSample")
                    dc = GetSampleObject("CreateBasisBelegServiceResponseSample", resourceDefinitions);

                if (kindName == "CreateArbeitspaketSchrittServiceRequestSample")
                    dc = GetSampleObject("CreateArbeitspaketSchrittServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateArbeitspaketSchrittServiceResponseSample")
                    dc = GetSampleObject("CreateArbeitspaketSchrittServiceResponseSample", resourceDefinitions);

                if (kindName == "CreateArbeitsschrittServiceRequestSample")
                    dc = GetSampleObject("CreateArbeitsschrittServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateArbeitsschrittServiceResponseSample")
                    dc = GetSampleObject("CreateArbeitsschrittServiceResponseSample", resourceDefinitions);

                if (kindName == "CreateZeiterfassungItemServiceRequestSample")
                    dc = GetSampleObject("CreateZeiterfassungItemServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateZeiterfassungItemServiceResponseSample")
                    dc = GetSampleObject("CreateZeiterfassungItemServiceResponseSample", resourceDefinitions);

                // GetSampleObject knows only the CreateBasisBeleg samples; for the other six kinds
                // it returns null, and this check turns the request into an error response.
                if (dc == null)
                    throw new ArgumentNullException("dc", "Service Resource implementation is missing!");

                // The set always holds exactly one container.
                dcs.Add(dc);
                // Unlike GetList, the serialization options are left to the base helper
                // CreateContainerSetResponse, which receives the handler's own
                // ResourceKindDefinition.
                return CreateContainerSetResponse(dcs, ResourceKindDefinition, true);
            }
            catch (Exception ex)
            {
                // Every failure is logged with its full text and stack trace, then returned as an
                // SData error response instead of propagating to the caller.
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }

        }

        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;

                ResourceDefinitionCollection resourceDefinitions = Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).
                    ResourceDefinitions;
                // Same lookup as in GetItem, and the selection below repeats GetItem's mapping
                // name for name.
                var kindName = (resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection) as ElementDefinition).Name;
                DataContainerSet dcs = new DataContainerSet();

                DataContainer dc = null;

                if (kindName == "CreateBasisBelegServiceRequestSample")
                    dc = GetSampleObject("CreateBasisBelegServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateBasisBelegServiceResponseSample")
                    dc = GetSampleObject("CreateBasisBelegServiceResponseSample", resourceDefinitions);

                if (kindName == "CreateArbeitspaketSchrittServiceRequestSample")
                    dc = GetSampleObject("CreateArbeitspaketSchrittServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateArbeitspaketSchrittServiceResponseSample")
                    dc = GetSampleObject("CreateArbeitspaketSchrittServiceResponseSample", resourceDefinitions);

                if (kindName == "CreateArbeitsschrittServiceRequestSample")
                    dc = GetSampleObject("CreateArbeitsschrittServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateArbeitsschrittServiceResponseSample")
                    dc = GetSampleObject("CreateArbeitsschrittServiceResponseSample", resourceDefinitions);

                if (kindName == "CreateZeiterfassungItemServiceRequestSample")
                    dc = GetSampleObject("CreateZeiterfassungItemServiceRequestSample", resourceDefinitions);
                else if (kindName == "CreateZeiterfassungItemServiceResponseSample")
                    dc = GetSampleObject("CreateZeiterfassungItemServiceResponseSample", resourceDefinitions);

                // As in GetItem, a kind without a sample container ends in this exception and so
                // in an error response.
                if (dc == null)
                    throw new ArgumentNullException("dc", "Service Resource implementation is missing!");

                dcs.Add(dc);


                // Serialization
                SerializationSettings settings = new SerializationSettings(
                    ContractDefinition,
                    ResourceKindDefinition,
                    request.RequestContext.ParsedUri);

                // With these three options the single sample is returned with its property values,
                // its type definition and its links.
                settings.SetOption(SerializationOptions.IncludeProperties, true);
                settings.SetOption(SerializationOptions.IncludeTypeDefinition, true);
                settings.SetOption(SerializationOptions.IncludeLinks, true);

                return new SDataResourceContainerSetResponse(dcs, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            // This and the remaining overrides delegate straight to SDataResourceHandler, so
            // property reads, templates, create, update and delete behave as in the base handler.
            return base.GetPropertyItem(request, resourceDefinition);
        }

        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            return base.GetPropertyList(request, resourceDefinition);
        }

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

        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            return base.GetTemplate(request);
        }

        /// <summary>
        /// Receives the resource kind name and the contract's resource definitions; it returns null
        /// for a kind without a DTO, which the callers treat as a missing implementation.
        /// </summary>
        private DataContainer GetSampleObject(string className, ResourceDefinitionCollection resourceDefinitions)
        {
            // The switch compares exact names; the response DTO is built without arguments, while
            // the request DTO receives the resource definitions.
            switch (className)
            {
                case "CreateBasisBelegServiceResponseSample":
                    return new DefinitionsServiceDTO.CreateBasisBelegServiceResponseDTO();

                case "CreateBasisBelegServiceRequestSample":
                    return new DefinitionsServiceDTO.CreateBasisBelegServiceRequestDTO(resourceDefinitions);
            }

            return null;
        }
    }
}
