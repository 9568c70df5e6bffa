/*
 * Answers SData schema requests for a contract. HandleExecute first rejects methods other than GET
 * and URLs that are not schema URLs. It then checks any requested version against the contract
 * version and dispatches on the schema type. Contract and XML schema requests write either the
 * main schema, with its import locations put under "$schema/", or a namespace sub-schema found
 * through the main schema's imports. Resource kind, service and query requests instead get a 302
 * Found redirect to a fragment of the "$schema" or "$queries" address, and every success response
 * carries the contract version as its schema version.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Schema;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace VelbeRo.OL.SData.CyneVo
{
    /// <summary>
    /// Implements the SData HTTP schema verb.
    /// </summary>
    public class OLSageCRMIntegrationSchemaHandler : SDataHandlerBase
    {
        /// <summary>
        /// The first entry of the schema list is passed on as the main schema; HandleSubSchema
        /// searches the remaining entries by namespace.
        /// </summary>
        private SDataResponse HandleContractSchema()
        {
            var schemasList = ContractDefinition.Schemas.ToXmlSchemaList();

            var subSchemaPath = Request.RequestContext.ParsedUri.SchemaQueryInfo.SubSchemaPath;

            SDataResponse response;
            // A null or empty sub-schema path selects the main contract schema; any other path is
            // looked up among the sub-schemas.
            if (String.IsNullOrEmpty(subSchemaPath))
            {
                // Return the main (contract) schema.
                response = HandleMainSchema(schemasList[0], ContractDefinition.Version);
            }
            else
            {
                // Return a sub (namespace) schema.
                response = HandleSubSchema(schemasList, subSchemaPath, ContractDefinition.Version);
            }

            // Only HandleSubSchema can yield null here, when no import matches the path or no
            // schema has the import's namespace.
            if (response == null)
            {
                return SDataErrorResponse.NoResultFound();
            }

            // Set after the branch so both main and sub-schema responses are served as XML stamped
            // with the contract version.
            response.ResponseContext.ContentType = "application/xml";
            response.ResponseContext.SchemaVersion = ContractDefinition.Version;
            return response;
        }

        protected override SDataResponse HandleExecute()
        {
            // Any method other than GET gets a method-not-allowed error before the URL is
            // inspected.
            if (Request.RequestContext.HttpMethod != HttpMethod.GET)
            {
                return SDataErrorResponse.HttpMethodNotAllowed();
            }

            if (Request.RequestContext.ParsedUri.UrlType != SDataUrlType.Schema)
            {
                // A URL that is not a schema URL gets an empty 405 response rather than an error
                // document.
                return new SDataEmptyResponse(HttpStatusCode.MethodNotAllowed);
            }

            // The version check runs only when a version is given; a blank or whitespace version
            // skips it and any schema is served.
            if (Request.RequestContext.ParsedUri.SchemaQueryInfo != null && !string.IsNullOrWhiteSpace(Request.RequestContext.ParsedUri.SchemaQueryInfo.Version))
            {

                var requestVersion = Request.RequestContext.ParsedUri.SchemaQueryInfo.Version;
                var requestVersionList = requestVersion.Split('.');
                var ContractVersion = ContractDefinition.Version.Split('.');
                if (requestVersionList.Count() >= 3 && requestVersionList.Count() <= 4)
                {
                    var match = true;
                    for (var i = 0; i < requestVersionList.Count(); i++)
                    {
                        // The length test stops the loop from indexing past a shorter contract
                        // version, e.g. contract "1.2" with request "1.2.0" fails at index 2.
                        if (i >= ContractVersion.Length || requestVersionList[i] != ContractVersion[i])
                        {
                            match = false;
                            break;
                        }
                    }
                    if (!match)
                    {
                        // Returns 404 with the contract version attached so the client learns
                        // which version is available.
                        var response = SDataResponse.CreateErrorResponse(new SDataErrorDescription
                        {
                            HttpStatus = HttpStatusCode.NotFound,
                            Message = "The requested schema version is not available."
                        });
                        response.ResponseContext.SchemaVersion = ContractDefinition.Version;
                        return response;
                    }

                }
                else
                {
                    // Versions with other part counts, such as "1" or "1.2.3.4.5", must equal the
                    // contract version string exactly.
                    if (Request.RequestContext.ParsedUri.SchemaQueryInfo.Version != ContractDefinition.Version)
                    {
                        var response = SDataResponse.CreateErrorResponse(new SDataErrorDescription
                        {
                            HttpStatus = HttpStatusCode.NotFound,
                            Message = "The requested schema version is not available."
                        });
                        response.ResponseContext.SchemaVersion = ContractDefinition.Version;
                        return response;
                    }

                }

            }

            // Contract and XML schema representation requests share one handler; any schema type
            // not listed falls through to the no-implementation error.
            switch (Request.RequestContext.ParsedUri.SchemaQueryInfo.SchemaType)
            {
                case SDataQuerySchemaType.Contract:
                case SDataQuerySchemaType.XmlSchemaRepresentation:
                    return HandleContractSchema();

                case SDataQuerySchemaType.ResourceKind:
                    return HandleResourceKindSchema();

                case SDataQuerySchemaType.Service:
                    return HandleServiceSchema();

                case SDataQuerySchemaType.Query:
                    return HandleQuerySchema();
            }

            return SDataErrorResponse.NoImplementationAssigned(Request.RequestContext.GetDescription());
        }

        /// <summary>
        /// Edits the schema object in place before writing it. An import location without the
        /// "$schema" prefix gets "$schema/" put in front, so "Activity.xsd" becomes
        /// "$schema/Activity.xsd". The case-insensitive StartsWith test keeps a location that
        /// already has the prefix from being prefixed twice. Entries that are not imports, and
        /// imports with no location, are left unchanged.
        /// </summary>
        private static SDataResponse HandleMainSchema(XmlSchema mainSchema, string version)
        {
            // Handles the exception of not accepting 'includes' but accepting 'imports'.
            foreach (XmlSchemaObject includeObj in mainSchema.Includes)
            {
                // Gets all included schemas (using the 'xs:import' element).
                var import = includeObj as XmlSchemaImport;
                if (import != null && import.SchemaLocation != null)
                {
                    // Updates the schema location.
                    if (!import.SchemaLocation.StartsWith("$schema", StringComparison.OrdinalIgnoreCase))
                    {
                        import.SchemaLocation = "$schema/" + import.SchemaLocation;
                    }
                }
            }

            // The schema's version attribute is set to the contract version before it is written
            // out.
            mainSchema.Version = version;

            // The response holds the writer's WriteTo method as a delegate rather than text
            // already written.
            var response = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(mainSchema).WriteTo);
            response.ResponseContext.SchemaVersion = version;
            return response;
        }

        /// <summary>
        /// Writes a WARNING or ERROR prefix followed by the message to the console; any other
        /// severity gets only the message.
        /// </summary>
        private static void ValidationCallback(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
                System.Console.Write("WARNING: ");
            else if (args.Severity == XmlSeverityType.Error)
                System.Console.Write("ERROR: ");
            System.Console.WriteLine(args.Message);
        }

        private SDataResponse HandleQuerySchema()
        {
            var queryPath = Request.RequestContext.ParsedUri.NamedQueryPath;
            // Named queries are looked up among the service definitions by their query path; if
            // none is found, a query-not-found error is returned.
            var queryDefinition = ContractDefinition.ServiceDefinitions.FindByPath(queryPath);
            if (queryDefinition == null)
            {
                return SDataErrorResponse.QueryDefinitionNotFound(queryPath);
            }

            // The relative reference "$queries#" plus the query name is resolved against the
            // execution address by standard URI rules, and that result becomes the redirect
            // target.
            var location = new Uri(
                Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ExecutionAddress),
                "$queries#" + queryDefinition.Name);

            var response = SDataResponse.CreateEmptyResponse()
                                        .SetHttpStatus(HttpStatusCode.Found)
                                        .SetLocation(location);
            response.ResponseContext.SchemaVersion = ContractDefinition.Version;
            return response;
        }

        private SDataResponse HandleResourceKindSchema()
        {
            var resourceCollection = Request.RequestContext.ParsedUri.ResourceCollection;
            // The resource definition is looked up by the plural collection name taken from the
            // URL.
            var resourceDefinition = ContractDefinition.ResourceDefinitions.GetByPluralName(resourceCollection);

            // Redirects to the "$schema" address with the resource name as fragment, so the client
            // reads the resource's part of the contract schema.
            var location = new Uri(
                Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ExecutionAddress),
                "$schema#" + resourceDefinition.Name);

            var response = new SDataEmptyResponse()
                                        .SetHttpStatus(HttpStatusCode.Found)
                                        .SetLocation(location);
            response.ResponseContext.SchemaVersion = ContractDefinition.Version;
            return response;
        }

        private SDataResponse HandleServiceSchema()
        {
            var servicePath = Request.RequestContext.ParsedUri.ServicePath;
            // Services are looked up in the same definition collection as queries, but by service
            // path; if none is found, a service-not-found error is returned.
            var serviceDefinition = ContractDefinition.ServiceDefinitions.FindByPath(servicePath);
            if (serviceDefinition == null)
            {
                return SDataErrorResponse.ServiceDefinitionNotFound(servicePath);
            }

            var location = new Uri(
                Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ExecutionAddress),
                "$schema#" + serviceDefinition.Name);

            var response = SDataResponse.CreateEmptyResponse()
                                        .SetHttpStatus(HttpStatusCode.Found)
                                        .SetLocation(location);
            response.ResponseContext.SchemaVersion = ContractDefinition.Version;
            return response;
        }

        /// <summary>
        /// Works in two steps. The first import whose location equals the requested path, ignoring
        /// case, supplies a namespace. Then the first schema after the main one whose target
        /// namespace matches it is written.
        /// </summary>
        private static SDataResponse HandleSubSchema(XmlSchemaList schemas, string subSchemaPath, string version)
        {
            var mainSchema = schemas[0];

            // Finds sub-schema namespace. Ex: '$schema/SalesLogix/Activity.xsd'.
            string subSchemaNamespace = string.Empty;
            foreach (XmlSchemaObject includeObj in mainSchema.Includes)
            {
                var import = includeObj as XmlSchemaImport;
                if (import != null && subSchemaPath.Equals(import.SchemaLocation, StringComparison.OrdinalIgnoreCase))
                {
                    subSchemaNamespace = import.Namespace;
                    break;
                }
            }

            // Finds the sub-schema using the found namespace.
            if (!string.IsNullOrEmpty(subSchemaNamespace))
            {
                // Starts at index 1 to skip the main schema at index 0.
                for (int i = 1; i < schemas.Count; i++)
                {
                    if (subSchemaNamespace.Equals(schemas[i].TargetNamespace, StringComparison.OrdinalIgnoreCase))
                    {
                        var response = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(schemas[i]).WriteTo);
                        response.ResponseContext.SchemaVersion = version;
                        return response;
                    }
                }
            }

            // Null tells HandleContractSchema that nothing matched, which it turns into a
            // no-result error.
            return null;
        }
    }
}
