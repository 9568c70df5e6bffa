/*
 * Answers SData schema requests for the contract held by the base handler. HandleExecute accepts
 * only GET requests on a contract-schema URL, checks any requested schema version against
 * ContractDefinition.Version, and then dispatches on the schema type. Contract schemas are written
 * out directly, either the main schema with its import locations moved below "$schema/" or the
 * imported sub-schema whose namespace matches the requested path. Resource kind, service and named
 * query schemas get a 302 redirect to an anchor in the contract's schema or query document. Each
 * request handler logs an exception and turns it into an error response instead of letting it
 * escape.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Schema;
using VelbeRo.OL.SData.Shared.InternalLogger;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace VelbeRo.OL.SData.Shared.SchemaHandler
{
    /// <summary>
    /// Uses Request and ContractDefinition from SDataHandlerBase. HandleExecute is the entry point,
    /// and the other Handle methods are reached from it, either directly or through
    /// HandleContractSchema.
    /// </summary>
    public class VelbeRoSchemaHandler : SDataHandlerBase
    {
        private SDataResponse HandleContractSchema()
        {
            try
            {
                // The first schema in the converted list is the main contract schema;
                // HandleSubSchema searches the rest.
                var list = SchemaConverter.ToXmlSchemaList(ContractDefinition.Schemas);
                var subSchemaPath = Request.RequestContext.ParsedUri.SchemaQueryInfo.SubSchemaPath;
                SDataResponse result;
                // With no sub-schema path the main schema is written. Otherwise the path selects
                // one imported schema.
                if (string.IsNullOrEmpty(subSchemaPath))
                {
                    result = HandleMainSchema(list[0], ContractDefinition.Version);
                }
                else
                {
                    result = HandleSubSchema(list, subSchemaPath, ContractDefinition.Version);
                }

                // HandleSubSchema returns null when no import or schema matches the path, and that
                // becomes a no-result error here.
                if (result == null)
                {
                    return SDataErrorResponse.NoResultFound();
                }

                // Set on any non-null result. This includes error responses that the helpers
                // return from their catch blocks.
                result.ResponseContext.ContentType = "application/xml";
                result.ResponseContext.SchemaVersion = ContractDefinition.Version;
                return result;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        protected override SDataResponse HandleExecute()
        {
            try
            {
                // Only GET is served. A URL that is not a contract-schema URL gets an empty 405
                // response instead of an SData error.
                if (Request.RequestContext.HttpMethod != HttpMethod.Get)
                {
                    return SDataErrorResponse.HttpMethodNotAllowed();
                }

                if (Request.RequestContext.ParsedUri.UrlType != SDataUrlType.ContractSchema)
                {
                    return new SDataEmptyResponse(HttpStatusCode.MethodNotAllowed);
                }

                // The version check runs only when the request names a version; without one, the
                // current contract version is served.
                if (!string.IsNullOrWhiteSpace(Request.RequestContext.ParsedUri.SchemaQueryInfo?.Version))
                {
                    var requestSchemaVersionSplitted = Request.RequestContext.ParsedUri.SchemaQueryInfo.Version.Split('.');
                    var schemaVersionSplitted = ContractDefinition.Version.Split('.');

                    // Compare schema version, but make it flexible
                    if (requestSchemaVersionSplitted.Length >= 3 && requestSchemaVersionSplitted.Length <= 4)
                    {
                        var foundDifferenceInSchemaVersion = requestSchemaVersionSplitted.Where((t, i) => t != schemaVersionSplitted[i]).Any();

                        if (foundDifferenceInSchemaVersion)
                        {
                            var errorResponse = SDataResponse.CreateErrorResponse(new SDataErrorDescription
                            {
                                HttpStatus = HttpStatusCode.NotFound,
                                Message = "The requested schema version is not available."
                            });
                            errorResponse.ResponseContext.SchemaVersion = ContractDefinition.Version;
                            return errorResponse;
                        }
                    }
                    // compare 100 %
                    else if (Request.RequestContext.ParsedUri.SchemaQueryInfo.Version != ContractDefinition.Version)
                    {
                        var errorResponse = SDataResponse.CreateErrorResponse(new SDataErrorDescription
                        {
                            HttpStatus = HttpStatusCode.NotFound,
                            Message = "The requested schema version is not available."
                        });
                        errorResponse.ResponseContext.SchemaVersion = ContractDefinition.Version;
                        return errorResponse;
                    }
                }

                // None is handled like Contract, so a schema request without a type returns the
                // contract schema.
                switch (Request.RequestContext.ParsedUri.SchemaQueryInfo.SchemaType)
                {
                    case SDataQuerySchemaType.None:
                    case SDataQuerySchemaType.Contract:
                        return HandleContractSchema();

                    case SDataQuerySchemaType.ResourceKind:
                        return HandleResourceKindSchema();

                    case SDataQuerySchemaType.Service:
                        return HandleServiceSchema();

                    case SDataQuerySchemaType.NamedQuery:
                        return HandleQuerySchema();


                    default:
                        return SDataErrorResponse.NoImplementationAssigned(Request.RequestContext.GetDescription());
                }
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        private static SDataResponse HandleMainSchema(XmlSchema mainSchema, string version)
        {
            try
            {
                // encode urls
                foreach (var include in mainSchema.Includes)
                {
                    // Only imports that have a location are rewritten. For example, "common.xsd"
                    // becomes "$schema/common.xsd". A location that already starts with "$schema",
                    // in any case, is left alone so it is not prefixed twice. The schema object is
                    // changed in place.
                    var schemaImport = include as XmlSchemaImport;

                    if (schemaImport?.SchemaLocation != null)
                    {
                        if (!schemaImport.SchemaLocation.StartsWith("$schema", StringComparison.OrdinalIgnoreCase))
                            schemaImport.SchemaLocation = "$schema/" + schemaImport.SchemaLocation;
                    }
                }

                // The contract version is written into the schema itself as well as into the
                // response context.
                mainSchema.Version = version;

                // The writer's WriteTo is passed as a delegate, so the schema is serialised when
                // the response calls it.
                var response = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(mainSchema).WriteTo);
                response.ResponseContext.SchemaVersion = version;
                return response;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        private static void ValidationCallback(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
                Console.Write("WARNING: ");
            else if (args.Severity == XmlSeverityType.Error)
                Console.Write("ERROR: ");

            Console.WriteLine(args.Message);
        }

        private SDataResponse HandleQuerySchema()
        {
            try
            {
                // Named queries are looked up among the service definitions by their path. An
                // unknown path gets a query-not-found error.
                var querypath = Request.RequestContext.ParsedUri.NamedQueryPath;

                var services = ContractDefinition.ServiceDefinitions;

                var service = services.FindByPath(querypath);
                if (service == null)
                {
                    return SDataErrorResponse.QueryDefinitionNotFound(querypath);
                }

                // The redirect target is the anchor "$queries#" plus the service name, resolved
                // against the contract URL, and is returned as a 302 with Location set.
                var schemaUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ContractUrl), "$queries#" + service.Name);
                var result = SDataResponse.CreateEmptyResponse()
                     .SetHttpStatus(HttpStatusCode.Found)
                     .SetLocation(schemaUri);

                result.ResponseContext.SchemaVersion = ContractDefinition.Version;
                return result;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        private SDataResponse HandleResourceKindSchema()
        {
            try
            {
                // The plural collection name from the URL selects the resource definition, and its
                // Name becomes the anchor after "$schema#".
                var resourcePluralName = Request.RequestContext.ParsedUri.ResourceCollection;

                var resource = ContractDefinition.ResourceDefinitions.TryGetByPluralName(resourcePluralName);
                var schemaUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ContractUrl), "$schema#" + resource.Name);
                // Answered as 302 Found, with Location pointing at that anchor in the contract
                // schema document.
                var result = new SDataEmptyResponse()
                     .SetHttpStatus(HttpStatusCode.Found)
                     .SetLocation(schemaUri);

                result.ResponseContext.SchemaVersion = ContractDefinition.Version;
                return result;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        private SDataResponse HandleServiceSchema()
        {
            try
            {
                // Services are found by the service path from the URL. An unknown path gets a
                // service-not-found error; otherwise the answer is a 302 to "$schema#" plus the
                // service name.
                var servicePath = Request.RequestContext.ParsedUri.ServicePath;

                var service = ContractDefinition.ServiceDefinitions.FindByPath(servicePath);
                if (service == null)
                {
                    return SDataErrorResponse.ServiceDefinitionNotFound(servicePath);
                }

                var schemaUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ContractUrl), "$schema#" + service.Name);
                var result = SDataResponse.CreateEmptyResponse()
                                    .SetHttpStatus(HttpStatusCode.Found)
                                    .SetLocation(schemaUri);

                result.ResponseContext.SchemaVersion = ContractDefinition.Version;
                return result;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        private static SDataResponse HandleSubSchema(XmlSchemaList schemas, string subSchemaPath, string version)
        {
            try
            {
                // Imports are read only from the main schema at index 0. The import whose location
                // equals the requested path, ignoring case, gives the namespace to look for.
                var parentSchema = schemas[0];
                var @namespace = string.Empty;

                foreach (var include in parentSchema.Includes)
                {
                    var schemaImport = include as XmlSchemaImport;

                    if (schemaImport != null && subSchemaPath.Equals(schemaImport.SchemaLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        @namespace = schemaImport.Namespace;
                        break;
                    }
                }

                // No matching import means there is no sub-schema. Returning null lets
                // HandleContractSchema answer with no result found.
                if (string.IsNullOrEmpty(@namespace))
                {
                    return null;
                }

                // The search starts at index 1 to skip the main schema and returns the first
                // schema whose target namespace matches, ignoring case. If none matches, the
                // result is also null.
                for (var i = 1; i < schemas.Count; i++)
                {
                    if (@namespace.Equals(schemas[i].TargetNamespace, StringComparison.OrdinalIgnoreCase))
                    {
                        var response = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(schemas[i]).WriteTo);
                        response.ResponseContext.SchemaVersion = version;
                        return response;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());

                return SDataResponse.CreateErrorResponse(ex);
            }
        }
    }
}
