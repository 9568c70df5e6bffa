/*
 * Serves SData reads for two fixed sample resources by answering with a newly built DTO as the
 * only container, and loads child resources from a configured table or query. GetItem and GetList
 * both map the request's collection segment back to the schema resource name, pick a container
 * through GetSampleObject and wrap it in a set. GetList also serializes that set with explicit
 * options. Update, Create, Delete, template and property requests go straight to the base handler.
 * ResolveChild reads its data source from the shared GenericResourceFactory singleton, filters by
 * the parent's keys and reads rows through the current client's main device.
 */
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Data;
using Sagede.Core.Expressions;
using garvitra.dev.SData.OLSageCRMIntegration.DefinitionsServiceDTO;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Factories;
using System;
using System.Collections.Generic;
using Sagede.OfficeLine.Data;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Extensions;
using garvitra.dev.SData.OLSageCRMIntegration.InternalLogger;

namespace garvitra.dev.SData.OLSageCRMIntegration.ResourceHandler
{
    // * Service Resource Handler
    public class VelbeRoSDataServiceResourceHandler : SDataResourceHandler
    {
        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                // Looks up the contract and dataset named in the parsed URI, finds the resource
                // whose plural name matches the collection segment and takes its singular Name,
                // which the switch below compares against the two sample names.
                var resourceName = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection).Name;

                DataContainerSet set = new DataContainerSet();
                DataContainer container = null;
                // For any resource name other than the two cases the container stays null, and
                // that null is what gets added to the set.
                switch (resourceName)
                {
                    case "InventurPositionPostServiceRequestSample":
                        container = GetSampleObject("InventurPositionPostServiceRequestSample");
                        break;
                    case "InventurPositionPostServiceResponseSample":
                        container = GetSampleObject("InventurPositionPostServiceResponseSample");
                        break;
                    default:
                        break;
                }
                set.Add(container);
                // GetItem wraps the one-entry set with the request's resource kind, without the
                // serialization settings GetList builds.
                return CreateContainerSetResponse(set, ResourceKindDefinition, true);
            }
            catch (Exception exception)
            {
                // ToString keeps the exception type and stack trace in the log, and the client
                // then receives an SData error response instead of an unhandled exception.
                DevInternalLogger.LogError(exception.ToString());
                return SDataResponse.CreateErrorResponse(exception);
            }
        }

        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var resourceName = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection).Name;

                DataContainerSet set = new DataContainerSet();
                DataContainer container = null;
                switch (resourceName)
                {
                    case "InventurPositionPostServiceRequestSample":
                        container = GetSampleObject("InventurPositionPostServiceRequestSample");
                        break;
                    case "InventurPositionPostServiceResponseSample":
                        container = GetSampleObject("InventurPositionPostServiceResponseSample");
                        break;
                    default:
                        break;
                }
                set.Add(container);

                // Settings are built from this handler's contract, the resource kind and the
                // parsed URI, then set to write all properties, pretty-print the output and
                // include deleted entries.
                var serSettings = new SerializationSettings(ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
                serSettings.SetOption(SerializationOptions.IncludeAllProperties, true);
                serSettings.SetOption(SerializationOptions.PrettyPrint, true);
                serSettings.SetOption(SerializationOptions.IncludeDeleted, true);
                // Unlike GetItem, the response object carries these settings, so the options above
                // affect only list output.
                return new SDataResourceContainerSetResponse(set, serSettings);
            }
            catch (Exception exception)
            {
                DevInternalLogger.LogError(exception.ToString());
                return SDataResponse.CreateErrorResponse(exception);
            }
        }

        /// <summary>
        /// The property, write and template overrides add nothing and defer entirely to the base
        /// handler.
        /// </summary>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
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

        // * Child Directive Support
        // ! If the IncludeChildren directive is specified, the framework calls ResolveChild for each child resource as specified in the schema definition of the resource being returned.
        // ! parentToChildKeyValue consists of a Dictionary with the primary key(s) of the parent resource.
        public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            var mandant = ServiceContext.Current.Mandant;
            var genSet = new GenericRowSet();
            var genAdapter = new GenericRowSetAdapter(mandant.MainDevice);

            // The statement is rendered as SQL Server SQL through the MsSql2005 dialect and
            // selects every column of its source.
            var sqlSb = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
            var stm = new SqlSelectStatement();
            stm.SelectAll();

            // The child name is resolved as a plural collection name, and the resulting definition
            // later shapes the returned containers.
            var childResource = resourceDefinitions.GetByPluralName(childResourceName);
            // The factory singleton supplies the table name or query text registered for this
            // child resource; both a missing entry and empty text abort with an exception, which
            // this method does not catch.
            var _datasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (_datasource == null) throw new Exception("No datasource definition found!");
            // Next, the text becomes a subquery aliased q when CharOccurence(' ', 3) returns 3 or
            // more, and a plain table name otherwise.
            if (string.IsNullOrEmpty(_datasource.ResourceDataSourceQueryOrTable)) throw new Exception("Datasource definition is empty!");
            // ! Define Datasource
            if (_datasource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
            {
                // * Query
                stm.FromFragment = FromFragment.SubSelectQuery(_datasource.ResourceDataSourceQueryOrTable, "q");
            }
            else
            {
                // * Table
                stm.FromFragment = FromFragment.Table(_datasource.ResourceDataSourceQueryOrTable);
            }
            var whereclause = new RestrictionCriteria(true);
            // Each parent key becomes one equality between the field of that name and the key
            // value as a literal, e.g. {"Id": 5} gives Id = 5; an empty dictionary adds no
            // conditions.
            foreach (var kvp in parentToChildKeyValue)
            {
                whereclause.Add(
                    new FieldExpression(kvp.Key)
                        .Eq(new LiteralExpression(kvp.Value))
                );
            }

            stm.WhereFragment = whereclause;

            var sql = sqlSb.GetSqlString(stm);
            // The generated SQL string is run against the client's main device and the rows land
            // in the generic row set.
            genAdapter.Fill(genSet, sql);
            // Rows are converted to containers using the child resource definition found earlier.
            return genSet.ToDataContainerSet(childResource);
        }

        /// <summary>
        /// Maps a sample resource name to a new DTO of the matching type, and returns null for any
        /// other name.
        /// </summary>
        private DataContainer GetSampleObject(string className)
        {
            switch (className)
            {
                case "InventurPositionPostServiceRequestSample":
                    return new InventurPositionPostServiceRequestDTO();
                case "InventurPositionPostServiceResponseSample":
                    return new InventurPositionPostServiceResponseDTO();
                default:
                    return null;
            }
        }

    }
}
