/*
 * Answers resource-level SData reads. GetItem and GetList resolve the resource name from the
 * request URI. Only for UserLicense do they fill the result from
 * UserLicenseOptionsController.LoginPossible for the current mandant and its user; other resources
 * get a null result set. Property reads always answer with a null result set, and writes and
 * templates go to SDataResourceHandler unchanged. Read methods log any exception and return an
 * SData error response. ResolveChild, outside request handling, loads a child resource's rows from
 * its configured table or query, filtered by parent key values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sagede.Core.Data;
using Sagede.Core.Expressions;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;
using VelbeRo.OL.SData.SageCRMIntegration.SpecificResourceController;

namespace VelbeRo.OL.SData.SageCRMIntegration.ResourceHandler
{
    /// <summary>
    /// resource level resource handler
    /// </summary>
	public class VelbeRoSDataSpecificResourceHandler : SDataResourceHandler
	{
        /// <summary>
        /// If no resource definition is found, the resulting NullReferenceException is caught below
        /// like any other failure and returned as an error response.
        /// </summary>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                // Looks up the contract definition by the URI's contract and dataset, then the
                // resource whose plural name equals the URI's collection segment, and takes its
                // element Name, which is the value tested below.
                string resourceCollectionName = ((ElementDefinition)base.Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset)
                        .ResourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection)).Name;

                // The result set stays null here, but for UserLicense (its controller).
                DataContainerSet resultSet = null;
                // This is an exact, case-sensitive comparison on the element name, not on the
                // plural collection name in the URI.
                if (resourceCollectionName == "UserLicense")
                {
                    // The controller gets the mandant, the name of mandant.Benutzer and the
                    // resource kind definition, and LoginPossible's return value becomes the whole
                    // result set.
                    resultSet = new UserLicenseOptionsController(mandant, mandant.Benutzer.Name, base.ResourceKindDefinition).LoginPossible();
                }

                SerializationSettings settings = new SerializationSettings(base.ContractDefinition, base.ResourceKindDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeTotalCount, true);
                settings.SetOption(SerializationOptions.IncludeTotalResults, true);
                settings.SetOption(SerializationOptions.UseAutoCompleteUri, true);

                return base.CreateContainerSetResponse(resultSet, base.ResourceKindDefinition, true);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Uses the same lookup and UserLicense dispatch as GetItem, but builds the response from
        /// SerializationSettings so that the options below reach the serializer.
        /// </summary>
        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                string resourceCollectionName = ((ElementDefinition)base.Scope.Schema.GetContractDefinition(
                    request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset)
                        .ResourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection)).Name;

                DataContainerSet resultSet = null;
                if (resourceCollectionName == "UserLicense")
                {
                    resultSet = new UserLicenseOptionsController(mandant, mandant.Benutzer.Name, base.ResourceKindDefinition).LoginPossible();
                }

                // The settings carry this request's contract, resource kind and parsed URI, and
                // they enable total count, total results and auto-complete URIs.
                SerializationSettings settings = new SerializationSettings(base.ContractDefinition, base.ResourceKindDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeTotalCount, true);
                settings.SetOption(SerializationOptions.IncludeTotalResults, true);
                settings.SetOption(SerializationOptions.UseAutoCompleteUri, true);

                // resultSet is null for every name except UserLicense, and it is passed on
                // unchanged.
                return new SDataResourceContainerSetResponse(resultSet, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Reads the contract's resource definitions and the given definition's name, then always
        /// answers with a null result set, using the same serialization options as GetList.
        /// </summary>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var schema = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                // The name comes from the resourceDefinition argument, not from the URI; a null
                // argument makes this line throw into the catch.
                string resourceCollectionName = ((ElementDefinition)resourceDefinition).Name;

                DataContainerSet resultSet = null;

                SerializationSettings settings = new SerializationSettings(base.ContractDefinition, base.ResourceKindDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeTotalCount, true);
                settings.SetOption(SerializationOptions.IncludeTotalResults, true);
                settings.SetOption(SerializationOptions.UseAutoCompleteUri, true);

                return new SDataResourceContainerSetResponse(resultSet, settings);
            }
            catch (Exception ex)
            {
                // ToString includes the stack trace; the exception becomes an SData error response
                // instead of being rethrown.
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Mirrors GetPropertyItem: the same lookups, the same options and always a null result
        /// set.
        /// </summary>
        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var schema = base.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                string resourceCollectionName = ((ElementDefinition)resourceDefinition).Name;

                DataContainerSet resultSet = null;

                SerializationSettings settings = new SerializationSettings(base.ContractDefinition, base.ResourceKindDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeTotalCount, true);
                settings.SetOption(SerializationOptions.IncludeTotalResults, true);
                settings.SetOption(SerializationOptions.UseAutoCompleteUri, true);

                return new SDataResourceContainerSetResponse(resultSet, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Writes and templates are handed to the base handler as they are.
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

        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            return base.GetTemplate(request);
        }

        /// <summary>
        /// Builds SELECT * from the child's configured source, adds one equality per
        /// parentToChildKeyValue entry, runs the query on the mandant's main device and converts
        /// the rows. Nothing is caught here, so the data-source exceptions and SQL errors reach the
        /// caller.
        /// </summary>
        public DataContainerSet ResolveChild(
            string childResourceName,       // child resource name as configured in SData definition
            Dictionary<string, object> parentToChildKeyValue,     // both sides of relationship and related value
            ResourceDefinitionCollection resourceDefinitions   // all resources as configured in SData definition
            )
        {
            Mandant mandant = ServiceContext.Current.Mandant;
            GenericRowSet rowSet = new GenericRowSet();
            GenericRowSetAdapter adapter = new GenericRowSetAdapter(mandant.MainDevice);
            SqlStatementSqlStringBuilder sqlStringBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
            SqlSelectStatement sqlStatement = new SqlSelectStatement();
            sqlStatement.SelectAll();

            ResourceDefinition rtChild = resourceDefinitions.TryGetByPluralName(childResourceName);

            // Looks up the definition by the child's plural name in the shared
            // GenericResourceFactory singleton; a null result is rejected just below.
            var dataSource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);

            if (dataSource == null)
            {
                throw new Exception("No datasource definition found!");
            }
            else
            {
                if (string.IsNullOrEmpty(dataSource.ResourceDataSourceQueryOrTable))
                {
                    //no query or table definition found
                    throw new Exception("Datasource definition is empty!");
                }

                // If CharOccurence reports 3 or more spaces, the text is wrapped as a sub-select
                // aliased q; fewer means it is used as a table name. A short query or a table name
                // with three spaces would therefore be handled the other way.
                if (dataSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)  //"select id from table" or "select id from tableX limit 1" etc.
                {
                    //datasource is a query
                    sqlStatement.FromFragment = FromFragment.SubSelectQuery(dataSource.ResourceDataSourceQueryOrTable, "q");
                }
                else
                {
                    //datasource is simple table
                    sqlStatement.FromFragment = FromFragment.Table(dataSource.ResourceDataSourceQueryOrTable);
                }
            }


            RestrictionCriteria restrictionCriteria = new RestrictionCriteria(true);

            foreach (var parentToChildKeyValueElement in parentToChildKeyValue)
            {
                // Each key becomes a column name compared for equality with its value as a
                // literal; an empty dictionary adds no condition.
                restrictionCriteria.Add(new FieldExpression(parentToChildKeyValueElement.Key).Eq(new LiteralExpression(parentToChildKeyValueElement.Value)));
            }
            sqlStatement.WhereFragment = restrictionCriteria;

            var sqlString = sqlStringBuilder.GetSqlString(sqlStatement);
            adapter.Fill(rowSet, sqlString);

            // rtChild is null when no resource has the given plural name, and it is passed to the
            // conversion unchanged.
            return rowSet.ToDataContainerSet(rtChild);
        }
	}
}
