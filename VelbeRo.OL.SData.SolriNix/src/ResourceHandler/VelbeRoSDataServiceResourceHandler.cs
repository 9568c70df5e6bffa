/*
 * SData resource handler for service resources. GetItem and GetList find the element definition
 * whose plural name matches the requested resource collection, pick a sample container by that
 * definition's name and wrap it in a one-element set. Any exception there is logged and turned
 * into an SData error response. The remaining operation overrides defer to the base handler.
 * ResolveChild is a public helper that loads child rows for a named resource from the current
 * Mandant's main device, filtered by parent key values.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Entries;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using System;
using System.Collections.Generic;
using VelbeRo.OL.SData.SolriNix.Helper;
using VelbeRo.OL.SData.SolriNix.Helper.Extensions;
using VelbeRo.OL.SData.SolriNix.Helper.Factories;
using VelbeRo.OL.SData.SolriNix.InternalLogger;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Core.Expressions;
using VelbeRo.OL.SData.SolriNix.Helper.Visitor;

namespace VelbeRo.OL.SData.SolriNix.ResourceHandler {
	public class VelbeRoSDataServiceResourceHandler: SDataResourceHandler {
		protected override SDataResponse GetItem(SDataRequest request) {
			try {
				Mandant mandant = ServiceContext.Current.Mandant;
				var resourceDefinitions = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
				// If no definition matches the collection, reading Name throws
				// NullReferenceException, which the catch below reports as an error response.
				var elementDefinition = (ElementDefinition)resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
				string name = elementDefinition.Name;
				var result = new DataContainerSet();
				DataContainer dataContainer = null;

				// Only these two definition names are handled; any other name leaves the container
				// null.
				switch (name) {
					case "CreateBasisBelegServiceRequestSample":
						dataContainer = GetSampleObject("CreateBasisBelegServiceRequestSample", resourceDefinitions);
						break;
					case "CreateBasisBelegServiceResponseSample":
						dataContainer = GetSampleObject("CreateBasisBelegServiceResponseSample", resourceDefinitions);
						break;
				}
				// When no container was produced for the name, this exception ends the request,
				// and the catch converts it into an error response instead of letting it escape.
				if (dataContainer == null) {
					throw new ArgumentNullException("dc", "Service Resource implementation is missing!");
				}
				result.Add(dataContainer);
				return base.CreateContainerSetResponse(result, base.ResourceKindDefinition, true);
			} catch (Exception exception) {
				// Logs the full exception text through the unformatted overload, so braces in it
				// are not parsed as format items.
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
				var result = new DataContainerSet();
				DataContainer dataContainer = null;

				switch (name) {
					case "CreateBasisBelegServiceRequestSample":
						dataContainer = GetSampleObject("CreateBasisBelegServiceRequestSample", resourceDefinitions);
						break;
					case "CreateBasisBelegServiceResponseSample":
						dataContainer = GetSampleObject("CreateBasisBelegServiceResponseSample", resourceDefinitions);
						break;
				}
				if (dataContainer == null) {
					throw new ArgumentNullException("dc", "Service Resource implementation is missing!");
				}
				result.Add(dataContainer);
				// Unlike GetItem, the list response is built directly with serialization settings
				// that switch on the entity definition and resource structure output options.
				var resourceEntries = new SerializationSettings(base.ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
				resourceEntries.SetOption(SerializationOptions.EntityDefinition, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructure, true);
				resourceEntries.SetOption(SerializationOptions.ResourceStructureDataSet, true);
				return new SDataResourceContainerSetResponse(result, resourceEntries);
			} catch (Exception exception) {
				DevInternalLogger.LogError(exception.ToString());
				return SDataResponse.CreateErrorResponse(exception);
			}
		}
		/// <summary>
		/// These overrides add nothing and forward straight to the base handler.
		/// </summary>
		protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition) {
			return base.GetPropertyItem(request, resourceDefinition);
		}
		protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition) {
			return base.GetPropertyList(request, resourceDefinition);
		}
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
		/// Loads the rows of one child resource whose fields equal the given parent key values and
		/// returns them as a container set shaped by the child's resource definition. It has no
		/// catch, so lookup, SQL and fill errors reach the caller.
		/// </summary>
		public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> ParentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions) {
			Mandant mandant = ServiceContext.Current.Mandant;
			GenericRowSet dataset = new GenericRowSet();
			GenericRowSetAdapter adapter = new GenericRowSetAdapter(mandant.MainDevice);
			SqlStatementSqlStringBuilder builder = new SqlStatementSqlStringBuilder(new MsSql2008Dialect());
			SqlSelectStatement select = new SqlSelectStatement();
			select.SelectAll();
			var childResourceDefinition = resourceDefinitions.TryGetByPluralName(childResourceName);
			// The datasource is looked up by the same plural name as the definition. A missing or
			// empty datasource text throws before any SQL is built.
			SimpleResourceDatasource resourceDatasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
			if(resourceDatasource == null) {
				throw new Exception("No datasource definition found!");
			}
			if(String.IsNullOrEmpty(resourceDatasource.ResourceDataSourceQueryOrTable)) {
				throw new Exception("Datasource definition is empty!");
			}
			// Datasource text for which CharOccurence(' ', 3) reports at least 3 is treated as a
			// query and wrapped as a subselect aliased q. Otherwise the text is used as a table
			// name.
			if (resourceDatasource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3) {
				@select.FromFragment = Sagede.Shared.Data.Expressions.FromFragment.SubSelectQuery(resourceDatasource.ResourceDataSourceQueryOrTable, "q");
			}
			else {
				@select.FromFragment = Sagede.Shared.Data.Expressions.FromFragment.Table(resourceDatasource.ResourceDataSourceQueryOrTable);
			}
			// Each dictionary entry adds one condition, field = literal value, with the key as
			// field name; an empty dictionary adds none.
			var restCrit = new RestrictionCriteria(true);
			foreach (var parentChildItem in ParentToChildKeyValue) {
				restCrit.Add(new FieldExpression(parentChildItem.Key).Eq(new LiteralExpression(parentChildItem.Value)));
			}

			select.WhereFragment = restCrit;
			// The statement is rendered with MsSql2008Dialect and filled through an adapter on the
			// current Mandant's main device.
			var sql = builder.GetSqlString(@select);
			adapter.Fill(dataset, sql);
			return dataset.ToDataContainerSet(childResourceDefinition);
		}

		private DataContainer GetSampleObject(String className, ResourceDefinitionCollection resourceDefinitions) {
			return null;
		}
	}
}
