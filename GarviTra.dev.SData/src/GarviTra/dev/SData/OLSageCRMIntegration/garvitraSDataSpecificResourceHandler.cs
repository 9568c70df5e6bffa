using System;
using System.Collections.Generic;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.SData.Schema;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Serialization;
using Sagede.Core.Data;
using Sagede.Core.Expressions;
using Sagede.Shared.Data.Expressions;
using Sagede.OfficeLine.Data;

using garvitra.dev.SData.OLSageCRMIntegration.SpecificResourceController;

namespace garvitra.dev.SData.OLSageCRMIntegration
{
    /// <summary>
    /// Serves resources that need their own controller logic; only "UserLicense" is handled, and
    /// other operations defer to the base handler.
    /// </summary>
    public class garvitraSDataSpecificResourceHandler : SDataResourceHandler
    {
        /// <summary>
		/// Handles a request to return a single resource. This typically corresponds
		/// to a GET request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}('{resfource-key}').
		/// </summary>
		/// <param name="request">A read item request.</param>
		/// <returns>A response containing the requested resource.</returns>
		protected override SDataResponse GetItem(SDataRequest request)
		{
		    // Any exception is logged and returned as an SData error response instead of being
		    // thrown to the client.
		    try
	          {
                  Mandant mand = ServiceContext.Current.Mandant;
                  ResourceDefinitionCollection defs = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                  var resource = defs.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                  var resDef = resource.Name;

                  DataContainerSet result = null;
                  // For any resource other than "UserLicense", result stays null and the response
                  // is built from a null set.
                  switch (resDef)
                  {
                      case "UserLicense":
                          // The check runs for the current tenant's logged-in user, never for a
                          // user named in the request.
                          UserLicenseOptionsController validationHandler = new garvitra.dev.SData.OLSageCRMIntegration.SpecificResourceController.UserLicenseOptionsController(ServiceContext.Current.Mandant, ServiceContext.Current.Mandant.Benutzer.Name, resource);
                          result = validationHandler.LoginPossible();
                          break;
                  }
                  // These settings are built but never passed to CreateContainerSetResponse below,
                  // so they do not affect this response.
                  var serializationSettings = new SerializationSettings(ContractDefinition, ResourceKindDefinition, request.RequestContext.ParsedUri);
                  serializationSettings.SetOption(SerializationOptions.IncludeFeedLevelProperties, true);
                  serializationSettings.SetOption(SerializationOptions.IncludeNonKeyDataInResourceIds, true);
                  serializationSettings.SetOption(SerializationOptions.ComplexTypeSerializationDecision, true);
                  SDataResourceContainerSetResponse resp = CreateContainerSetResponse(result, ResourceKindDefinition, true);
                  return (resp);
			}
			catch (Exception ex)
			{
                DevInternalLogger.LogError(ex.ToString());
			    return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Handles a request to return a collection of resources. This typically corresponds
		/// to a GET request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}.
		/// </summary>
		/// <param name="request">A read list request.</param>
		/// <returns>A response containing the requested resources.</returns>
		protected override SDataResponse GetList(SDataRequest request)
		{
		     // Any exception is logged and returned as an SData error response instead of being
		     // thrown to the client.
		     try
	          {
                  Mandant mand = ServiceContext.Current.Mandant;
                  ResourceDefinitionCollection defs = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                  var extendedResource = defs.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                  var resDef = extendedResource.Name;

                  DataContainerSet result = null;
                  // The list request gives the same licence result as the single-item request;
                  // neither the key nor any filter is used.
                  switch (resDef)
                  {
                      case "UserLicense":
                          UserLicenseOptionsController validationHandler = new garvitra.dev.SData.OLSageCRMIntegration.SpecificResourceController.UserLicenseOptionsController(ServiceContext.Current.Mandant, ServiceContext.Current.Mandant.Benutzer.Name, extendedResource);
                          result = validationHandler.LoginPossible();
                          break;
                  }
                  // The options add feed-level properties and non-key data to resource ids in the
                  // list feed.
                  var serializationSettings = new SerializationSettings(ContractDefinition, ResourceKindDefinition, request.RequestContext.ParsedUri);
                  serializationSettings.SetOption(SerializationOptions.IncludeFeedLevelProperties, true);
                  serializationSettings.SetOption(SerializationOptions.IncludeNonKeyDataInResourceIds, true);
                  serializationSettings.SetOption(SerializationOptions.ComplexTypeSerializationDecision, true);

                  SDataResponse response = null;
                  response = new SDataResourceContainerSetResponse(result, serializationSettings);
                  return (response);
			}
			catch (Exception ex)
			{
                DevInternalLogger.LogError(ex.ToString());
			    return SDataResponse.CreateErrorResponse(ex);
			}
		}

		/// <summary>
		/// Handles a request to return the property of an instance. This typically corresponds to a
		/// GET request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}('{resource-key}')/{property}.
		/// </summary>
		/// <param name="request">A read property item request.</param>
		/// <param name="resourceDefinition">The resource definition.</param>
		/// <returns>A response containing the value of the requested property of the requested resource.</returns>
		protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
		{
             return base.GetPropertyItem(request, resourceDefinition);
		}

		/// <summary>
		/// Handles a request to return the property of a collection of resources. This typically corresponds
		/// to a GET request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}/{property}.
		/// </summary>
		/// <param name="request">A read property list request.</param>
		/// <param name="resourceDefinition">The resource definition.</param>
		/// <returns>A response containing the value of the requested property of the collection of resources.</returns>
		protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
		{
             return base.GetPropertyList(request, resourceDefinition);
		}

		/// <summary>
		/// Handles a request to update a resource. This typically corresponds
		/// to a PUT request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}('{resource-key}').
		/// </summary>
		/// <param name="request">An update resource request.</param>
		/// <returns>A response containing the updated resource, if successful.</returns>
		protected override SDataResponse Update(SDataRequest request)
		{
          return base.Update(request);
		}

		/// <summary>
		/// Handles a request to create a resource. This typically corresponds
		/// to a POST request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}.
		/// </summary>
		/// <param name="request">A create resource request.</param>
		/// <returns>A response containing the newly-created resource, if successful.</returns>
		protected override SDataResponse Create(SDataRequest request)
		{
         return base.Create(request);
		}

		/// <summary>
		/// Handles a request to delete a resource. This typically corresponds
		/// to a DELETE request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}('{resource-key}').
		/// </summary>
		/// <param name="request">A delete resource request.</param>
		/// <returns>A response indicating success or failure.</returns>
		protected override SDataResponse Delete(SDataRequest request)
		{
          return base.Delete(request);
		}

		/// <summary>
		/// Handles a request to return a format template. This typically corresponds
		/// to a GET request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}/$template.
		/// </summary>
		/// <param name="request">A get template request.</param>
		/// <returns>A response containing the requested format template, if applicable.</returns>
		protected override SDataResponse GetTemplate(SDataRequest request)
		{
            return base.GetTemplate(request);
		}

        
        /// <summary>
        /// Resolves child data for a feed representation of a particular entity and returns a DataContainerSet with child data 
        /// </summary>
        /// <param name="ChildResourceName">name of child</param>
        /// <param name="ParentToChildKeyValue">key fields and values of the parent used to query child dataset</param>
        /// <param name="resourceDefinitions">resource definitions of the contract</param>
        /// <returns>DataContainerSet of child data</returns>
        public DataContainerSet ResolveChild(string ChildResourceName, Dictionary<string, object> ParentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            // Same child lookup as in the service handler, kept separately in this class.
            var mand = ServiceContext.Current.Mandant;
            var result = new GenericRowSet();
            var adapter = new GenericRowSetAdapter(mand.MainDevice);
            // SQL text is always produced in the MS SQL 2005 dialect.
            var providerSqlStatementSqlStringBuilder = new SqlStatementSqlStringBuilder(new Sagede.Shared.Data.Provider.MsSql.MsSql2005Dialect(), null);

            var selectStatement = new SqlSelectStatement();
            selectStatement.SelectAll();
            var resource = resourceDefinitions.GetByPluralName(ChildResourceName);
            Helper.SimpleResourceDatasource ds = Helper.SingletonBase<Helper.Factories.GenericResourceFactory>.Instance.ResourceDataSource(ChildResourceName);
            // A missing or empty data source definition fails the call instead of returning no
            // rows.
            if (ds == null) throw new Exception("No datasource definition found!");
            if (String.IsNullOrEmpty(ds.ResourceDataSourceQueryOrTable)) throw new Exception("Datasource definition is empty!");

            // Three or more spaces mark the value as a query, used as a subselect aliased "q";
            // fewer mark it as a table name.
            if (Helper.Extensions.StringExtensions.CharOccurence(ds.ResourceDataSourceQueryOrTable, ' ', 3) >= 3)
            {
                 selectStatement.FromFragment = FromFragment.SubSelectQuery(ds.ResourceDataSourceQueryOrTable, "q");
            }
            else
            {
                 selectStatement.FromFragment = FromFragment.Table(ds.ResourceDataSourceQueryOrTable);
            }

            // Each parent key and value is added as a field-equals-literal condition; an empty
            // dictionary selects every row.
            var restrictionCriteria = new RestrictionCriteria(true);
            foreach (KeyValuePair<string, object> kvp in ParentToChildKeyValue)
            {
                restrictionCriteria.Add(new FieldExpression(kvp.Key).Eq(new LiteralExpression(kvp.Value)));
            }

            selectStatement.WhereFragment = restrictionCriteria;
            var sqlString = providerSqlStatementSqlStringBuilder.GetSqlString(selectStatement);
            adapter.Fill(result, sqlString);
            // Rows are converted using the child resource definition, so column names must match
            // its properties.
            var dataContainerSet = Helper.Extensions.GenericRowSetExtensions.ToDataContainerSet(result, resource);
            return dataContainerSet;
        }

    }
}
