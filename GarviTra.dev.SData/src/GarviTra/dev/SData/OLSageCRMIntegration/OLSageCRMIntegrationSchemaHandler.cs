using System;
using System.Net;
using System.Xml.Schema;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace garvitra.dev.SData.OLSageCRMIntegration 
{
	/// <summary>
	/// SDataSchemaHandler that responds to GET metadata requests from the $schema metadata service.
	/// This should be the only place you need to handle SDataUriType.Metadata.
	/// </summary>
	public class OLSageCRMIntegrationSchemaHandler : SDataHandlerBase
	{
		// Essentially just reads a uri of the form ~/sdata/{contract}/$schema and returns
		// the XmlSchema representation of the metadata for the given contract.
		private SDataResponse HandleContractSchema()
		{  
			SDataResponse response;
			XmlSchemaList schemaList = SchemaConverter.ToXmlSchemaList(ContractDefinition.Schemas);
			// With no sub-schema path the main schema, at index 0, is returned; otherwise the
			// matching imported schema is returned.
			string path = Request.RequestContext.ParsedUri.SchemaQueryInfo.SubSchemaPath;
			if (string.IsNullOrEmpty(path))
			{
				response = HandleMainSchema(schemaList[0], ContractDefinition.Version);
			}
			else
			{
				response = HandleSubSchema(schemaList, path, ContractDefinition.Version);
			}
			// A sub-schema path that matches no import comes back as null and is reported as no
			// result found.
			if (response == null)
			{
				return SDataErrorResponse.NoResultFound();
			}
			response.ResponseContext.ContentType = "application/xml";
			response.ResponseContext.SchemaVersion = ContractDefinition.Version;
			return response;
		}

		protected override SDataResponse HandleExecute()
		{

			// Only GET is served; other methods get method-not-allowed.
			if (Request.RequestContext.HttpMethod != HttpMethod.Get)
			{
				return SDataErrorResponse.HttpMethodNotAllowed();
			}

			if (Request.RequestContext.ParsedUri.UrlType != SDataUrlType.Schema)
			{
				return new SDataEmptyResponse(HttpStatusCode.MethodNotAllowed);
			}
            if(
                Request.RequestContext.ParsedUri.SchemaQueryInfo != null 
                && !string.IsNullOrWhiteSpace(
                    Request.RequestContext.ParsedUri.SchemaQueryInfo.Version
                    )
                )
            {
                string[] strArrBrowserVersion =
                    Request.RequestContext.ParsedUri.SchemaQueryInfo.Version.Split('.');
                string[] strArrConvDefVersion =
                    ContractDefinition.Version.Split('.');
                if (strArrBrowserVersion.Length >= 3 && strArrBrowserVersion.Length <= 4)
                {
                    bool blnVersionsTheSame = true;
                    for (int i = 0; i < strArrBrowserVersion.Length; i++)
                    {
                        // A requested version longer than the contract version counts as a
                        // mismatch instead of indexing past the end.
                        if (i >= strArrConvDefVersion.Length || strArrBrowserVersion[i] != strArrConvDefVersion[i])
                        {
                            blnVersionsTheSame = false;
                            break;
                        }
                    }
                    if (!blnVersionsTheSame)
                    {
                        // We don't support the requested version, return a message with our latest version.
                        SDataErrorResponse response = SDataResponse.CreateErrorResponse(new SDataErrorDescription
                        {
                            HttpStatus = HttpStatusCode.NotFound,
                            Message = "The requested schema version is not available."
                        });
                        // The error carries the contract version so the client learns which
                        // version is available.
                        response.ResponseContext.SchemaVersion = ContractDefinition.Version;
                        return response;
                    }
                }
                else if (Request.RequestContext.ParsedUri.SchemaQueryInfo.Version != ContractDefinition.Version)
                {
                    // We don't support the requested version, return a message with our latest version.
                    SDataErrorResponse response = SDataResponse.CreateErrorResponse(new SDataErrorDescription
                    {
                        HttpStatus = HttpStatusCode.NotFound,
                        Message = "The requested schema version is not available."
                    });
                    response.ResponseContext.SchemaVersion = ContractDefinition.Version;
                    return response;
                }
            }
			// SchemaQueryInfo is used here without the null check made above, so a schema URL is
			// assumed to always have it.
			switch (Request.RequestContext.ParsedUri.SchemaQueryInfo.SchemaType)
			{
				case SDataQuerySchemaType.Contract:
				case SDataQuerySchemaType.ContractType:
					return HandleContractSchema();
				case SDataQuerySchemaType.ResourceKind:
					return HandleResourceKindSchema();
				case SDataQuerySchemaType.Service:
					return HandleServiceSchema();
				case SDataQuerySchemaType.Query:
					return HandleQuerySchema();
				default:
					return SDataErrorResponse.NoImplementationAssigned(Request.RequestContext.GetDescription());
			}
		}


		private static SDataResponse HandleMainSchema(XmlSchema mainSchema, string version)
		{
			// Relative import locations get a "$schema/" prefix so clients resolve them under the
			// schema endpoint; locations already starting with "$schema" are left as they are, so
			// the prefix is never doubled.
			foreach (var include in mainSchema.Includes)
			{
				var import = include as XmlSchemaImport;
				if (import != null && import.SchemaLocation != null && !import.SchemaLocation.StartsWith("$schema", StringComparison.OrdinalIgnoreCase))
				{
					import.SchemaLocation = "$schema/" + import.SchemaLocation;
				}
			}
			mainSchema.Version = version;
			SDataWriterActionResponse mainResponse = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(mainSchema).WriteTo);
			mainResponse.ResponseContext.SchemaVersion = version;
			return mainResponse;
		}

		/// <summary>
		/// Callback which is invoked to report validation errors
		/// when an XmlSchema is compiled. You can also use this event
		/// for debuggin your generated schema.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private static void ValidationCallback(object sender, ValidationEventArgs args)
		{
			if (args.Severity == XmlSeverityType.Warning)
				Console.Write("WARNING: ");
			else if (args.Severity == XmlSeverityType.Error)
				Console.Write("ERROR: ");

			Console.WriteLine(args.Message);
		}


		// Reads uri of form: ~/sdata/{contract}/$schema/$queries#{queryName}
		// and redirects to the metadata uri with $queries#{queryName}
		private SDataResponse HandleQuerySchema()
		{
			string queryPath = Request.RequestContext.ParsedUri.NamedQueryPath;

			ServiceDefinition namedQuery = ContractDefinition.ServiceDefinitions.FindByPath(queryPath);
			if (namedQuery == null)
			{
				return SDataErrorResponse.QueryDefinitionNotFound(queryPath);
			}

			// Redirects with 302 to the contract metadata URL, with the query name as fragment.
			Uri serviceUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ContractOptionalDatasetMetadataUrl), "$queries#" + namedQuery.Name);
			SDataEmptyResponse response = SDataResponse.CreateEmptyResponse().SetHttpStatus(HttpStatusCode.Found).SetLocation(serviceUri);
			response.ResponseContext.SchemaVersion = ContractDefinition.Version;
			return response;
		}

		// Reads uri of form ~/sdata/{contract}/${dataset}/{resourceKind}/$schema
		// and redirects to the ~/sdata/{contract}/_metadata#{resourceKind}
		private SDataResponse HandleResourceKindSchema()
		{
			string kindName = Request.RequestContext.ParsedUri.ResourceCollection;
			// An unknown collection name is not checked here before Name is read.
			ResourceDefinition kindDefinition = ContractDefinition.ResourceDefinitions.GetByPluralName(kindName);
			var metadataUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ContractOptionalDatasetMetadataUrl), "$schema#" + kindDefinition.Name);
			SDataEmptyResponse response = new SDataEmptyResponse().SetHttpStatus(HttpStatusCode.Found).SetLocation(metadataUri);
			response.ResponseContext.SchemaVersion = ContractDefinition.Version;
			return response;
		}

		// Reads uri of form ~/sdata/{contract}/{dataset}/{service}/$schema
		// with optional query parameters ?version={version}&includeSchema={true|false}
		// and redirects to the ~/sdata/{contract}/_metadata#{service}
		private SDataResponse HandleServiceSchema()
		{
			string servicePath = Request.RequestContext.ParsedUri.ServicePath;
			// An unknown service path gives a not-found error instead of a redirect.
			ServiceDefinition serviceDefinition = ContractDefinition.ServiceDefinitions.FindByPath(servicePath);
			if (serviceDefinition == null)
			{
				return SDataErrorResponse.ServiceDefinitionNotFound(servicePath);
			}

			var metadataUri = new Uri(Request.RequestContext.ParsedUri.GetUriBySDataUrlType(SDataPartialUrlType.ContractOptionalDatasetMetadataUrl), "$schema#" + serviceDefinition.Name);
			SDataEmptyResponse response = SDataResponse.CreateEmptyResponse().SetHttpStatus(HttpStatusCode.Found).SetLocation(metadataUri);
			response.ResponseContext.SchemaVersion = ContractDefinition.Version;
			return response;
		}

		/// <summary>
		/// Returns a schema, populated with substituion groups,
		/// where the substitution groups are defined by schemas/includes string in the uri.
		/// Any substitution group not in the list is removed on the way out.
		/// </summary>
		/// <param name="schemas">List of schemas to be considered. Index of 0 is the main schema.</param>
		/// <param name="subSchemaPath">Schema includes specified in uri</param>
		/// <param name="version">Contract version</param>
		private static SDataResponse HandleSubSchema(XmlSchemaList schemas, string subSchemaPath, string version)
		{

            // The import whose location equals the path, ignoring case, gives the namespace;
            // schemas from index 1 on are then searched for that target namespace.
            var mainSchema = schemas[0];
            string includeNamespace = string.Empty;
            foreach (XmlSchemaObject include in mainSchema.Includes)
            {
                var import = include as XmlSchemaImport;
                if (import != null && subSchemaPath.Equals(import.SchemaLocation, StringComparison.OrdinalIgnoreCase))
                {
                    includeNamespace = import.Namespace;
                    break;
                }
            }

            if (!String.IsNullOrEmpty(includeNamespace))
            {
                for (int i = 1; i < schemas.Count; i++)
                {
                    if (includeNamespace.Equals(schemas[i].TargetNamespace, StringComparison.OrdinalIgnoreCase))
                    {
                        SDataWriterActionResponse secondaryResponse = SDataResponse.CreateWriterActionResponse(new XmlSchemaWriter(schemas[i]).WriteTo);
                        secondaryResponse.ResponseContext.SchemaVersion = version;
                        return secondaryResponse;
                    }
                }
            }
			return null;
		}
	}
}
