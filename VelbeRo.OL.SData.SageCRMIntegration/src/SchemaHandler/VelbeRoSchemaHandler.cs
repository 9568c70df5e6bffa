/*
 * Answers SData schema requests for the contract. HandleExecute accepts only GET requests on
 * schema URLs and rejects requested versions that do not match the contract version. It then
 * dispatches on the schema query type. Contract and sub-schema requests write XSD taken from the
 * contract's schemas, where index 0 is the main schema and the others are reached through its
 * imports. Resource, service and named query requests are instead answered with a 302 redirect to
 * a fragment under the base URI. Each handler catches its own exceptions, logs them and returns an
 * SData error response.
 */
using System;
using VelbeRo.OL.SData.SageCRMIntegration;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Url;
using Sagede.Shared.SData.Schema;
using System.Net;
using System.Xml.Schema;
using Sagede.Shared.SData.Handler;

namespace VelbeRo.OL.SData.SageCRMIntegration.SchemaHandler
{
    public class VelbeRoSchemaHandler : SDataHandlerBase
    {

        #region Private Methoden

        /// <summary>
        /// The contract schemas are converted on every call. An empty SubSchemaPath means the plain
        /// $schema request; otherwise the path names one import of the main schema.
        /// </summary>
        private SDataResponse HandleContractSchema()
        {
            try
            {
                XmlSchemaList schemas = SchemaConverter.ToXmlSchemaList(ContractDefinition.Schemas);

                var subSchemaPath = Request.RequestContext.ParsedUri.SchemaQueryInfo.SubSchemaPath;

                SDataResponse response;
                if (string.IsNullOrEmpty(subSchemaPath))
                {
                    // 요청이 #schema 인 경우
                    response = HandleMainSchema(schemas[0], ContractDefinition.Version);
                }
                else
                {
                    response = HandleSubSchema(schemas, subSchemaPath, ContractDefinition.Version);
                }

                // HandleSubSchema returns null when no import or no schema with a matching
                // namespace is found, and that becomes a not-found response here.
                if (response == null)
                {
                    return SDataErrorResponse.NoResultFound();
                }

                // Applied to whatever the helpers return, including the error responses built in
                // their catch blocks.
                response.ResponseContext.ContentType = "application/xml";

                response.ResponseContext.SchemaVersion = ContractDefinition.Version;

                return response;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        protected override SDataResponse HandleExecute()
        {
            try
            {
                // Only GET is served; any other method gets the not-allowed error before the URL
                // is examined.
                if (Request.RequestContext.HttpMethod != Sagede.Shared.Web.HttpMethod.GET)
                {
                    return SDataErrorResponse.HttpMethodNotAllowed();
                }

                // A non-schema URL yields an empty 405 response rather than an SData error body.
                if (Request.RequestContext.ParsedUri.UrlType != SDataUrlType.Schema)
                {
                    return new SDataEmptyResponse(HttpStatusCode.MethodNotAllowed);
                }

                // First, check if there was a requested version. If so, and it is not
                // valid, then return not found.
                if (Request.RequestContext.ParsedUri.SchemaQueryInfo != null
                    && !string.IsNullOrWhiteSpace(Request.RequestContext.ParsedUri.SchemaQueryInfo.Version))
                {
                    var requestedVersionParts = Request.RequestContext.ParsedUri.SchemaQueryInfo.Version.Split('.');
                    var contractVersionParts = ContractDefinition.Version.Split('.');

                    if (requestedVersionParts.Length >= 3 && requestedVersionParts.Length <= 4)
                    {
                        // 사양을 서버 버전과 비교 (요청시 빌드 번호를 포함하지 않을 경우 비교하지 않음).
                        bool isValid = true;

                        // Each requested part is compared as a string with the contract part at
                        // the same index, so 01 and 1 count as different.
                        for (int i = 0; i < requestedVersionParts.Length; ++i)
                        {
                            if (requestedVersionParts[i] != contractVersionParts[i])
                            {
                                isValid = false;
                                break;
                            }
                        }

                        if (isValid == false)
                        {
                            // The 404 still carries the contract's version as SchemaVersion.
                            var versionErrorResponse = SDataResponse.CreateErrorResponse(new SDataErrorDescription { HttpStatus = HttpStatusCode.NotFound, Message = "The requested schema version is not available." });
                            versionErrorResponse.ResponseContext.SchemaVersion = ContractDefinition.Version;
                            return versionErrorResponse;
                        }
                    }
                    else
                    {
                        if (Request.RequestContext.ParsedUri.SchemaQueryInfo.Version != ContractDefinition.Version)
                        {
                            var versionErrorResponse = SDataResponse.CreateErrorResponse(new SDataErrorDescription { HttpStatus = HttpStatusCode.NotFound, Message = "The requested schema version is not available." });
                            versionErrorResponse.ResponseContext.SchemaVersion = ContractDefinition.Version;
                            return versionErrorResponse;
                        }
                    }
                }

                // Contract and SubSchema share one handler, which tells them apart by
                // SubSchemaPath.
                var sqt = Request.RequestContext.ParsedUri.SchemaQueryInfo.SchemaType;
                switch (sqt)
                {
                    case SDataQuerySchemaType.Contract:
                    case SDataQuerySchemaType.SubSchema:
                        return HandleContractSchema();
                    case SDataQuerySchemaType.Resource:
                        return HandleResourceKindSchema();
                    case SDataQuerySchemaType.Service:
                        return HandleServiceSchema();
                    case SDataQuerySchemaType.Query:
                        return HandleQuerySchema();
                    default:
                        // 여기에 도달하면 아직 SDataQuerySchemaType 배열에 추가되지 않은것
                        return SDataErrorResponse.NoImplementationAssigned(Request.RequestContext.GetDescription());
                }
            }
            catch (Exception exurc)
            {
                DevInternalLogger.LogError(exurc.ToString());
                return SDataResponse.CreateErrorResponse(exurc);
            }
        }

        /// <summary>
        /// Changes the main schema in place. Every import whose location does not already start
        /// with $schema, ignoring case, gets the prefix $schema/, so common.xsd becomes
        /// $schema/common.xsd. Only XmlSchemaImport entries that have a location are touched; other
        /// include kinds are left as they are.
        /// </summary>
        private static SDataResponse HandleMainSchema(XmlSchema mainSchema, string version)
        {
            try
            {
                foreach (XmlSchemaObject includeObject in mainSchema.Includes)
                {
                    var import = includeObject as XmlSchemaImport;

                    if (import != null && import.SchemaLocation != null && !import.SchemaLocation.StartsWith("$schema", StringComparison.OrdinalIgnoreCase))
                    {
                        import.SchemaLocation = "$schema/" + import.SchemaLocation;
                    }
                }

                // The version attribute of the written XSD is set to the contract version.
                mainSchema.Version = version;

                // The writer's WriteTo is passed as a delegate, so the serialization itself is
                // left to the response.
                var response = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(mainSchema).WriteTo);
                response.ResponseContext.SchemaVersion = version;

                return response;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Writes each schema validation event to the console, prefixed with WARNING: or ERROR:
        /// according to its severity.
        /// </summary>
        private static void ValidationCallback(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
            {
                Console.Write("WARNING: ");
            }
            else if (args.Severity == XmlSeverityType.Error)
            {
                Console.Write("ERROR: ");
            }

            Console.WriteLine(args.Message);
        }

        /// <summary>
        /// Named query schemas are not written here. The query path is looked up among the service
        /// definitions. A known query is answered with a 302 pointing at the base URI plus
        /// $queries#&lt;name&gt;; an unknown path gets a query-definition-not-found error.
        /// </summary>
        private SDataResponse HandleQuerySchema()
        {
            try
            {
                var queryName = Request.RequestContext.ParsedUri.NamedQueryPath;

                var foundServiceDefinition = ContractDefinition.ServiceDefinitions.FindByPath(queryName);
                if (foundServiceDefinition == null)
                {
                    return SDataErrorResponse.QueryDefinitionNotFound(queryName);
                }

                // The Uri(Uri, string) constructor resolves the relative part against the base, so
                // whether the base ends in a slash decides if its last segment is kept.
                var queueSchemaUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.BaseUri), "$queries#" + foundServiceDefinition.Name);

                var response = SDataResponse.CreateEmptyResponse().SetHttpStatus(HttpStatusCode.Found).SetLocation(queueSchemaUri);
                response.ResponseContext.SchemaVersion = ContractDefinition.Version;

                return response;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// The collection name from the URL is looked up as a plural resource name. The redirect
        /// target is the $schema fragment named after the resource definition's Name.
        /// </summary>
        private SDataResponse HandleResourceKindSchema()
        {
            try
            {
                var name = Request.RequestContext.ParsedUri.ResourceCollection;

                var foundResourceDefinition = ContractDefinition.ResourceDefinitions.TryGetByPluralName(name);

                // BaseUri에서 $ 스키마 경로로 리디렉션되는 리소스 이름에 대한 스키마
                var resourceSchemaUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.BaseUri), "$schema#" + foundResourceDefinition.Name);

                var response = new SDataEmptyResponse().SetHttpStatus(HttpStatusCode.Found).SetLocation(resourceSchemaUri);
                response.ResponseContext.SchemaVersion = ContractDefinition.Version;

                return response;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Follows the same redirect pattern as the query handler, but targets $schema#&lt;service
        /// name&gt;. An unregistered service path returns a service-definition-not-found error.
        /// </summary>
        private SDataResponse HandleServiceSchema()
        {
            try
            {
                var servicePath = Request.RequestContext.ParsedUri.ServicePath;

                // 주어진 경로를 사용하여, ServiceDefinition 사양이 등록되어 있는지 확인합니다.
                var foundServiceDefinition = ContractDefinition.ServiceDefinitions.FindByPath(servicePath);
                if (foundServiceDefinition == null)
                {
                    return SDataErrorResponse.ServiceDefinitionNotFound(servicePath);
                }

                var serviceSchemaUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.BaseUri), "$schema#" + foundServiceDefinition.Name);

                var response = SDataResponse.CreateEmptyResponse().SetHttpStatus(HttpStatusCode.Found).SetLocation(serviceSchemaUri);
                response.ResponseContext.SchemaVersion = ContractDefinition.Version;

                return response;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Returns null rather than an error when nothing matches, leaving the not-found decision
        /// to HandleContractSchema. The sub-schema path is matched case-insensitively against the
        /// SchemaLocation of the main schema's imports, and the first matching import's namespace
        /// selects the schema to write.
        /// </summary>
        private static SDataResponse HandleSubSchema(XmlSchemaList schemas, string subSchemaPath, string version)
        {
            try
            {
                var primaryXmlSchema = schemas[0];

                // 주어진 subSchemaPath가 주어지면 네임스페이스를 확인합니다.
                var subschemaNamespace = string.Empty;

                foreach (XmlSchemaObject includeObject in primaryXmlSchema.Includes)
                {
                    var import = includeObject as XmlSchemaImport;

                    if (import != null && subSchemaPath.Equals(import.SchemaLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        subschemaNamespace = import.Namespace;
                        break;
                    }
                }

                // An empty namespace, whether from no matching import or from an import without a
                // namespace, ends the search with null.
                if (!string.IsNullOrEmpty(subschemaNamespace))
                {
                    // Skip index 0 which is always the primary schema.
                    for (int index = 1; index < schemas.Count; index++)
                    {
                        // The first schema after the main one whose target namespace equals the
                        // import namespace, ignoring case, is written.
                        if (subschemaNamespace.Equals(schemas[index].TargetNamespace, StringComparison.OrdinalIgnoreCase))
                        {
                            var response = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(schemas[index]).WriteTo);
                            response.ResponseContext.SchemaVersion = version;

                            return response;
                        }
                    }
                }

                return null;
            }
            catch (Exception exc)
            {
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        #endregion Private Methoden
        
    }

}
