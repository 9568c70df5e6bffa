/*
 * SData resource handler for specific resources. The read overrides resolve the contract's
 * resource definitions and a resource name, prepare serialization settings that enable entity
 * definition and resource structure output, and return a container set response. Exceptions in
 * them are logged and returned as SData error responses. Update, Create, Delete and GetTemplate
 * defer to the base handler. ResolveChild loads child rows for a resource from the current
 * Mandant's main device, filtered by parent key values, in the same way as the service handler's
 * helper.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Entries;
using Sagede.Shared.SData.Queries;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using System;
using System.Collections.Generic;
using VelbeRo.OL.SData.SolriNix.Helper.Factories;
using VelbeRo.OL.SData.SolriNix.InternalLogger;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Core.Expressions;
using VelbeRo.OL.SData.SolriNix.Helper;
using VelbeRo.OL.SData.SolriNix.Helper.Extensions;

namespace VelbeRo.OL.SData.SolriNix.ResourceHandler {
	public class VelbeRoSDataSpecificResourceHandler: SDataResourceHandler {
		protected override SDataResponse GetItem(SDataRequest request) {
			try {

				Mandant mandant = ServiceContext.Current.Mandant;
				// Definitions come from the contract and dataset named in the parsed URI.
				var resourceDefinitions = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				// The element is found by the plural name in the URI's resource collection. If
				// nothing matches, reading Name throws, and the catch turns that into an error
				// response.
				var elementDefinition = (ElementDefinition)resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
				string name = elementDefinition.Name;
				DataContainerSet returnValue = null;
				var resourceEntries = new SerializationSettings(base.ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
				// Enables entity definition, resource structure and resource structure dataset
				// output for the serialized response.
				resourceEntries.SetOption(SerializationOptions.EntityDefinition, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructure, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructureDataSet, true);
				// GetItem answers through CreateContainerSetResponse with the resource kind
				// definition. The other read overrides instead pass the serialization settings to
				// SDataResourceContainerSetResponse.
				return base.CreateContainerSetResponse(returnValue, base.ResourceKindDefinition, true);
			} catch (Exception exception) {
				// Any failure is logged with its full text and returned to the client as an SData
				// error response instead of propagating.
				DevInternalLogger.LogError(exception.ToString());
				return SDataResponse.CreateErrorResponse(exception);
			}
		}
		protected override SDataResponse GetList(SDataRequest request) {
			try {
				Mandant mandant = ServiceContext.Current.Mandant;
				var resourceDefinitions = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				var elementDefinition = (ElementDefinition)resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
				string name = elementDefinition.Name;
				DataContainerSet returnValue = null;
				var resourceEntries = new SerializationSettings(base.ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
				resourceEntries.SetOption(SerializationOptions.EntityDefinition, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructure, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructureDataSet, true);
				return new SDataResourceContainerSetResponse(returnValue, resourceEntries);
			} catch (Exception exception) {
				DevInternalLogger.LogError(exception.ToString());
				return SDataResponse.CreateErrorResponse(exception);
			}
		}
		protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition) {
			try {
				Mandant mandant = ServiceContext.Current.Mandant;
				var resourceDefinitions = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				// Property reads take the name from the resourceDefinition passed in, instead of
				// looking it up by the URI's plural name. A definition that is not an
				// ElementDefinition fails the cast and lands in the catch.
				string name = ((ElementDefinition)resourceDefinition).Name;
				DataContainerSet returnValue = null;
				var resourceEntries = new SerializationSettings(base.ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
				resourceEntries.SetOption(SerializationOptions.EntityDefinition, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructure, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructureDataSet, true);
				return new SDataResourceContainerSetResponse(returnValue, resourceEntries);
			} catch (Exception exception) {
				DevInternalLogger.LogError(exception.ToString());
				return SDataResponse.CreateErrorResponse(exception);
			}
		}
		protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition) {
			try {
				Mandant mandant = ServiceContext.Current.Mandant;
				var resourceDefinitions = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				string name = ((ElementDefinition)resourceDefinition).Name;
				DataContainerSet returnValue = null;
				var resourceEntries = new SerializationSettings(base.ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
				resourceEntries.SetOption(SerializationOptions.EntityDefinition, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructure, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructureDataSet, true);
				return new SDataResourceContainerSetResponse(returnValue, resourceEntries);
			} catch (Exception exception) {
				DevInternalLogger.LogError(exception.ToString());
				return SDataResponse.CreateErrorResponse(exception);
			}
		}
		/// <summary>
		/// Write and template operations are not customised and forward to the base handler.
		/// </summary>
		protected override SDataResponse Update(SDataRequest request) {
			return base.Update(request);
		}
		protected override SDataResponse Create(SDataRequest request) {
			return base.Create(request);
		}
		protected override SDataResponse Delete(SDataRequest request) {
			return base.Delete(request);
		}
		protected override SDataResponse GetTemplate(SDataRequest request) {
			return base.GetTemplate(request);
		}
		/// <summary>
		/// Builds and runs SELECT * over the child resource's datasource, restricted by parent key
		/// values, and maps the rows through the child's resource definition. There is no catch
		/// here, so errors propagate to the caller.
		/// </summary>
		public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions) {
			Mandant mandant = ServiceContext.Current.Mandant;
			GenericRowSet dataset = new GenericRowSet();
			GenericRowSetAdapter adapter = new GenericRowSetAdapter(mandant.MainDevice);
			SqlStatementSqlStringBuilder builder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
			SqlSelectStatement select = new SqlSelectStatement();
			select.SelectAll();
			var childResourceDefinition = resourceDefinitions.TryGetByPluralName(childResourceName);
			// The GenericResourceFactory singleton maps the child plural name to its datasource.
			// Null or empty datasource text stops with an exception before SQL is built.
			SimpleResourceDatasource resourceDatasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
			if (resourceDatasource == null) {
				throw new Exception("No datasource definition found!");
			}
			if (String.IsNullOrEmpty(resourceDatasource.ResourceDataSourceQueryOrTable)) {
				throw new Exception("Datasource definition is empty!");
			}
			// Text for which CharOccurence(' ', 3) returns 3 or more counts as a query and becomes
			// a subselect aliased q. Any other text is taken as a table name.
			if (resourceDatasource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3) {
				@select.FromFragment = FromFragment.SubSelectQuery(resourceDatasource.ResourceDataSourceQueryOrTable, "q");
			}
			else {
				@select.FromFragment = FromFragment.Table(resourceDatasource.ResourceDataSourceQueryOrTable);
			}
			// One equality per key/value pair, with the key as column and the value as a literal;
			// an empty dictionary leaves the restriction without conditions.
			var restCrit = new RestrictionCriteria(true);
			foreach (var parentChildItem in parentToChildKeyValue) {
				restCrit.Add(new FieldExpression(parentChildItem.Key).Eq(new LiteralExpression(parentChildItem.Value)));
			}

			select.WhereFragment = restCrit;
			// Rendered with MsSql2008Dialect and filled through an adapter on the current
			// Mandant's main device.
			var sql = builder.GetSqlString(@select);
			adapter.Fill(dataset, sql);
			// The rows are shaped by the child definition looked up under the same plural name as
			// the datasource.
			return dataset.ToDataContainerSet(childResourceDefinition);
		}
	}
}
