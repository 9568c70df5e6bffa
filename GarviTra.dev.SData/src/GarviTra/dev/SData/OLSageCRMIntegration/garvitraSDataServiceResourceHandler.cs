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

using garvitra.dev.SData.OLSageCRMIntegration.DefinitionsServiceDTO;

namespace garvitra.dev.SData.OLSageCRMIntegration
{
    /// <summary>
    /// Serves the two sample resources, request and response, as fixed data containers so clients
    /// can see their shape; write operations and property reads fall through to the base handler.
    /// </summary>
    public class garvitraSDataServiceResourceHandler : SDataResourceHandler
    {
        /// <summary>
		/// Handles a request to return a single resource. This typically corresponds
		/// to a GET request against ~/sdata/{tenant}/{application}/{contract}/{dataset}/{resource-collection}('{resfource-key}').
		/// </summary>
		/// <param name="request">A read item request.</param>
		/// <returns>A response containing the requested resource.</returns>
		protected override SDataResponse GetItem(SDataRequest request)
		{
		    // Any exception is logged and turned into an SData error response, so the client never
		    // receives an unhandled fault.
		    try
	          {
                  Mandant mand = ServiceContext.Current.Mandant;
                  ResourceDefinitionCollection defs = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                  // The resource is looked up by the plural collection name from the URI, but the
                  // switch below matches its singular Name.
                  var resource = defs.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                  var resDef = resource.Name;

                  var result = new DataContainerSet();
                  DataContainer container = null;
                  // Only the two sample names give a container; any other resource leaves
                  // container null and a null entry is added to the set.
                  switch (resDef)
                  {
                      case "InventurPositionPostServiceRequestSample":
                          container = GetSampleObject("InventurPositionPostServiceRequestSample");
                          break;
                      case "InventurPositionPostServiceResponseSample":
                          container = GetSampleObject("InventurPositionPostServiceResponseSample");
                          break;
                  }
                  // The set always holds exactly one entry, even for a list request.
                  result.Add(container);
                  SDataResourceContainerSetResponse resp =  CreateContainerSetResponse(result, ResourceKindDefinition, true);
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
		       try
	          {
                  Mandant mand = ServiceContext.Current.Mandant;
                  ResourceDefinitionCollection defs = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                  var resource = defs.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                  var resDef = resource.Name;

                  var result = new DataContainerSet();
                  DataContainer container = null;
                  switch (resDef)
                  {
                      case "InventurPositionPostServiceRequestSample":
                          container = GetSampleObject("InventurPositionPostServiceRequestSample");
                          break;
                      case "InventurPositionPostServiceResponseSample":
                          container = GetSampleObject("InventurPositionPostServiceResponseSample");
                          break;
                  }
                  result.Add(container);
                  // These options are the same as in the specific handler's list response, so both
                  // handlers serialise feeds alike.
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
            var mand = ServiceContext.Current.Mandant;
            var result = new GenericRowSet();
            var adapter = new GenericRowSetAdapter(mand.MainDevice);
            // SQL text is always produced in the MS SQL 2005 dialect, whatever database the main
            // device uses.
            var providerSqlStatementSqlStringBuilder = new SqlStatementSqlStringBuilder(new Sagede.Shared.Data.Provider.MsSql.MsSql2005Dialect(), null);

            var selectStatement = new SqlSelectStatement();
            selectStatement.SelectAll();
            var resource = resourceDefinitions.GetByPluralName(ChildResourceName);
            // The data source comes from the resource factory keyed by the plural child name, not
            // from the contract schema.
            Helper.SimpleResourceDatasource ds = Helper.SingletonBase<Helper.Factories.GenericResourceFactory>.Instance.ResourceDataSource(ChildResourceName);
            // A missing or empty data source is an error rather than an empty result, so an
            // unconfigured child fails the whole call.
            if (ds == null) throw new Exception("No datasource definition found!");
            if (String.IsNullOrEmpty(ds.ResourceDataSourceQueryOrTable)) throw new Exception("Datasource definition is empty!");

            // A value with three or more spaces is taken as a query and wrapped as a subselect
            // aliased "q"; anything shorter is used as a plain table name. For example,
            // "KHKAdressen" is a table and "select * from X where Y=1" is a query.
            if (Helper.Extensions.StringExtensions.CharOccurence(ds.ResourceDataSourceQueryOrTable, ' ', 3) >= 3)
            {
                 selectStatement.FromFragment = FromFragment.SubSelectQuery(ds.ResourceDataSourceQueryOrTable, "q");
            }
            else
            {
                 selectStatement.FromFragment = FromFragment.Table(ds.ResourceDataSourceQueryOrTable);
            }

            // Every parent key becomes an equality test on a field of the same name, joined by the
            // criteria object; an empty dictionary adds no condition.
            var restrictionCriteria = new RestrictionCriteria(true);
            foreach (KeyValuePair<string, object> kvp in ParentToChildKeyValue)
            {
                restrictionCriteria.Add(new FieldExpression(kvp.Key).Eq(new LiteralExpression(kvp.Value)));
            }

            selectStatement.WhereFragment = restrictionCriteria;
            var sqlString = providerSqlStatementSqlStringBuilder.GetSqlString(selectStatement);
            adapter.Fill(result, sqlString);
            // Rows are mapped onto the child resource definition, so column names must match its
            // properties.
            var dataContainerSet = Helper.Extensions.GenericRowSetExtensions.ToDataContainerSet(result, resource);
            return dataContainerSet;
        }

        /// <summary>
        /// Returns a fresh DTO for each known sample name, or null for any other name.
        /// </summary>
        private DataContainer GetSampleObject(string className)
        {
            DataContainer container = null;
            switch (className)
            {
                case "InventurPositionPostServiceRequestSample":
                    container = new garvitra.dev.SData.OLSageCRMIntegration.DefinitionsServiceDTO.InventurPositionPostServiceRequestDTO();
                    return container;
                case "InventurPositionPostServiceResponseSample":
                    container = new garvitra.dev.SData.OLSageCRMIntegration.DefinitionsServiceDTO.InventurPositionPostServiceResponseDTO();
                    return container;
            }
            return null;
        }

    }
}
