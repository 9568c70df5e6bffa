/*
 * Serves SData reads for the UserLicense resource by asking UserLicenseOptionsController whether
 * the current user of the current client may log in. GetItem and GetList both resolve the resource
 * definition from the request and return whatever container set the controller's LoginPossible
 * produces. Any other resource name leaves the set null. Update, Create, Delete, template and
 * property requests defer to the base handler. ResolveChild loads child resources by selecting
 * from a configured table or query, filtered by the parent's key values.
 */
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Data;
using Sagede.Core.Expressions;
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
using garvitra.dev.SData.OLSageCRMIntegration.SpecificResourceController;
using garvitra.dev.SData.OLSageCRMIntegration.InternalLogger;

namespace garvitra.dev.SData.OLSageCRMIntegration.ResourceHandler
{
    // * Specific Resource Handler
    public class VelbeRoSDataSpecificResourceHandler : SDataResourceHandler
    {

        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                // Resolves the contract and dataset from the parsed URI and finds the resource by
                // its plural collection name; the whole definition is kept because the controller
                // needs it, not just the name.
                var resourceDefinition = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var resourceName = resourceDefinition.Name;

                // Stays null for every resource name except UserLicense, and that null is then
                // passed to the response.
                DataContainerSet set = null;
                if ((resourceName == "UserLicense"))
                {

                    // ! Init UserLicenseController
                    var OLUserLicenseController = new UserLicenseOptionsController(ServiceContext.Current.Mandant, ServiceContext.Current.Mandant.Benutzer.Name, resourceDefinition);
                    // The controller receives the current client, the current user's name and the
                    // resource definition, and LoginPossible supplies the complete result set.
                    set = OLUserLicenseController.LoginPossible();
                }

                var serSettings = new SerializationSettings(ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
                serSettings.SetOption(SerializationOptions.IncludeAllProperties, true);
                serSettings.SetOption(SerializationOptions.PrettyPrint, true);
                serSettings.SetOption(SerializationOptions.IncludeDeleted, true);
                // The response is built from the set and the resource kind only.
                return CreateContainerSetResponse(set, ResourceKindDefinition, true);
            }
            catch (Exception exception)
            {
                // ToString keeps the exception type and stack trace in the log before the client
                // is sent an SData error response.
                DevInternalLogger.LogError(exception.ToString());
                return SDataResponse.CreateErrorResponse(exception);
            }
        }

        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                // Same lookup as in GetItem: the definition is resolved from contract, dataset and
                // collection segment.
                var resourceDefinition = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var resourceName = resourceDefinition.Name;

                DataContainerSet set = null;
                if ((resourceName == "UserLicense"))
                {

                    // ! Init UserLicenseController
                    var OLUserLicenseController = new UserLicenseOptionsController(ServiceContext.Current.Mandant, ServiceContext.Current.Mandant.Benutzer.Name, resourceDefinition);
                    // Both read paths return the same LoginPossible result, so a list request
                    // yields the same data as an item request.
                    set = OLUserLicenseController.LoginPossible();
                }
                // Output is written with all properties, pretty-printed and with deleted entries
                // included.
                var serSettings = new SerializationSettings(ContractDefinition, (ElementDefinition)ResourceKindDefinition, request.RequestContext.ParsedUri);
                serSettings.SetOption(SerializationOptions.IncludeAllProperties, true);
                serSettings.SetOption(SerializationOptions.PrettyPrint, true);
                serSettings.SetOption(SerializationOptions.IncludeDeleted, true);
                // The list response carries the settings above, so the options take effect here.
                return new SDataResourceContainerSetResponse(set, serSettings);
            }
            catch (Exception exception)
            {
                DevInternalLogger.LogError(exception.ToString());
                return SDataResponse.CreateErrorResponse(exception);
            }
        }


        /// <summary>
        /// The property, write and template overrides defer entirely to the base handler.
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

            // The select is rendered as SQL Server SQL through the MsSql2005 dialect and reads
            // every column of its source.
            var sqlSb = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
            var stm = new SqlSelectStatement();
            stm.SelectAll();

            var childResource = resourceDefinitions.GetByPluralName(childResourceName);
            // The factory singleton supplies the table name or query text for this child; a
            // missing entry or empty text raises an exception this method does not catch.
            var _datasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (_datasource == null) throw new Exception("No datasource definition found!");
            // Next, the text becomes a subquery aliased q when CharOccurence(' ', 3) returns 3 or
            // more, and a table name otherwise.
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
            // Adds one equality per parent key, field name against the value as a literal, e.g.
            // {"Id": 5} gives Id = 5; with no keys no conditions are added.
            foreach (var kvp in parentToChildKeyValue)
            {
                whereclause.Add(
                    new FieldExpression(kvp.Key)
                        .Eq(new LiteralExpression(kvp.Value))
                );
            }

            stm.WhereFragment = whereclause;

            var sql = sqlSb.GetSqlString(stm);
            // Runs the SQL on the client's main device and converts the rows using the child
            // resource definition.
            genAdapter.Fill(genSet, sql);
            return genSet.ToDataContainerSet(childResource);
        }

    }
}
