/*
 * Serves read-only SData tracking resources by turning an SData request into a SQL SELECT over a
 * configured table or query, running it on the current mandant's main device and returning the
 * rows as data containers. GetItem and GetList share one path: resolve the resource definition and
 * its datasource, restrict by mandant and request filters, validate the where expression, add sort
 * and paging, render SQL, replace the $[LAST_SYNCHRONIZATION_VERSION] placeholder with a number,
 * fill, and optionally attach child lists through ResolveChild. GetList also demands that version
 * in the where clause for most resources and runs a separate count query. GetTemplate and
 * ResolveChildTemplate build default-valued containers from the columns of a single probe row.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.ResourceHandler
{
    using Helper;
    using Helper.Extensions;
    using Helper.Factories;
    using VelbeRo.OL.SData.Shared.Validator;
    using Sagede.ApplicationServer.OfficeLine;
    using Sagede.Core.Data;
    using Sagede.Core.Expressions;
    using Sagede.Core.Tools;
    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Data.Schema;
    using Sagede.OfficeLine.Engine;
    using Sagede.Shared.Data.Expressions;
    using Sagede.Shared.Data.Provider.MsSql;
    using Sagede.Shared.SData;
    using Sagede.Shared.SData.Schema;
    using Sagede.Shared.SData.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// Read handlers build SQL at request time from a datasource text that is either a table name
    /// or a full query. The datasource is looked up by the resource's singular Name in the
    /// GenericResourceTrackingFactory singleton, except in GetTemplate, which asks
    /// GenericResourceFactory. Create and Update only succeed for the InvalidateSchema resource.
    /// </summary>
    public class VelbeRoSDataGenericResourceTrackingHandler : SDataResourceHandler
    {
        /// <summary>
        /// Returns the rows matched by the resource selector, for example
        /// Id:=5;LAST_SYNCHRONIZATION_VERSION:=12. Every failure ends as an error response rather
        /// than an exception, because each stage has its own catch and the outer catch logs the
        /// rest.
        /// </summary>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                // The mandant supplies the id for the Mandant restriction; the adapter below reads
                // the same mandant's main device.
                var mandant = ServiceContext.Current.Mandant;
                var rowSetAdapter = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);
                var data = new GenericRowSet();
                // The builder renders the statement to plain text, so the version placeholder can
                // be substituted in the string after rendering and before execution.
                SqlStatementSqlStringBuilder sqlStringBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                SqlSelectStatement statement = new SqlSelectStatement();
                // This stays 0 when the selector carries no LAST_SYNCHRONIZATION_VERSION key, and
                // the placeholder is then replaced with 0.
                long lastVersion = 0;
                // A select query parameter narrows the column list; without it every column of the
                // datasource is returned.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    statement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    statement.SelectAll();
                }

                // The contract and dataset from the URI pick the contract definition; its resource
                // definitions are reused later to resolve child resources.
                var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                // The URI carries the plural collection name, while the datasource factory is
                // keyed by the singular Name read on the next line.
                var resourceDefinition = resourceDefinitions.TryGetByPluralName(
                    request.RequestContext.ParsedUri.ResourceCollection);
                var resourceName = resourceDefinition.Name;

                // A null result means the factory has no datasource for this resource, and an
                // empty text means it has no table or query; both return an error response before
                // any SQL is built.
                SimpleResourceDatasource datasource = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(resourceName);
                if (datasource == null)
                {
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                }

                if (string.IsNullOrEmpty(datasource.ResourceDataSourceQueryOrTable))
                {
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                }

                // Counting spaces decides between a query and a table name: "select * from Kunden"
                // has three spaces and becomes a sub-select, while "dbo.Kunden" has none and is
                // used as a table.
                if (datasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                {
                    // The query is wrapped as a derived table aliased q, so the select, where and
                    // order parts can refer to its columns by name.
                    statement.FromFragment = FromFragment.SubSelectQuery(datasource.ResourceDataSourceQueryOrTable,
                        "q");
                }
                else
                {
                    statement.FromFragment = FromFragment.Table(datasource.ResourceDataSourceQueryOrTable);
                }

                // All restrictions for this request collect here and become the statement's where
                // fragment once the selector has been parsed.
                RestrictionCriteria restrictionCriteria = new RestrictionCriteria(true);
                try
                {
                    // Try to find mandant field
                    if (resourceDefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        // Inside the Mandant branch the request's where expression is ANDed with
                        // Mandant = current mandant id, so rows of other mandants never match.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression andMandantExpression = new LogicalAndExpression(
                                new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);

                            restrictionCriteria.Add(andMandantExpression);
                        }
                        else
                        {
                            // Without a where parameter only the mandant restriction is added.
                            restrictionCriteria.Add(
                                new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }

                    // Determination if key's of the resourceselector are property element of the current resource
                    foreach (
                        string keyvalue in
                            request.RequestContext.ParsedUri.ResourceSelector.TrimStart(
                                Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" },
                                StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The selector arrives with surrounding quotes and parts separated by
                        // semicolons: 'Id:=5;Nr:=7' becomes "Id:=5" and "Nr:=7". TrimStart and
                        // TrimEnd remove every leading and trailing quote.
                        if (!string.IsNullOrEmpty(keyvalue))
                        {
                            // "Id:=5" splits into ["Id","5"]. An entry such as "Id:=" leaves a
                            // one-element array, so reading index 1 throws, and the catch below
                            // turns that into an error response.
                            var keyAndValue = keyvalue.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);

                            // Only keys that match a property name exactly, including case, are
                            // used; unknown keys are skipped without an error.
                            if (
                                resourceDefinition.Properties.FirstOrDefault
                                    (r => r.Name == keyAndValue[0]) != null)
                            {
                                // The sync version never becomes a where condition. It is kept as
                                // a number for the placeholder, and Convert.ToInt64 throws on
                                // non-numeric text, which reaches the catch below.
                                if (keyAndValue[0].ToUpper() == "LAST_SYNCHRONIZATION_VERSION") // don't add to normal filter
                                {
                                    lastVersion = Convert.ToInt64(keyAndValue[1]);
                                }
                                else
                                {
                                    // Each remaining key becomes an equality restriction; the
                                    // value stays the string taken from the URI.
                                    restrictionCriteria.Add(new FieldExpression(keyAndValue[0])
                                        .Eq(new LiteralExpression(keyAndValue[1])));
                                }
                            }
                        }
                    }

                    // The where fragment is set only after every selector part has been processed,
                    // so validation below sees the complete restriction.
                    statement.WhereFragment = restrictionCriteria;
                }
                catch (Exception generalexception)
                {
                    // Any exception raised while the restrictions are built is logged and returned
                    // as an SData error response.
                    DevInternalLogger.LogError(generalexception.ToString());
                    return SDataResponse.CreateErrorResponse(generalexception);
                }

                // Verify for Sql-Injection methods
                try
                {
                    var sqlDialect = new MsSql2005Dialect();
                    // The where expression is rendered with the 2005 dialect and checked by
                    // SqlQueryExpressionValidator before any SQL is run; an invalid result stops
                    // the request.
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(statement.WhereFragment.Expression, sqlDialect);
                    if (!validationResult.IsValid)
                    {
                        // The log entry keeps the validator's message, the rendered SQL and the
                        // inner exception together for diagnosis.
                        DevInternalLogger.LogError(validationResult.ErrorMessage + " \r\n The validated sql expresssion: " + "\r\n" + validationResult.SqlResult + "\r\n" + validationResult.InternalException);

                        var errorResult = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        // The rendered SQL is appended to the first diagnosis message, so the
                        // caller can see which statement was rejected.
                        if (errorResult.Diagnoses.Items.Any())
                        {
                            var diagnosis = errorResult.Diagnoses.Items.FirstOrDefault();
                            if (diagnosis != null)
                                diagnosis.Message += "\r\n Current result: " + validationResult.SqlResult;
                        }

                        return errorResult;
                    }
                }

                catch (Exception generalexception)
                {
                    DevInternalLogger.LogError(generalexception.ToString());
                    return SDataResponse.CreateErrorResponse(generalexception);
                }

                #region Where, Sort and Limit

                // Sorting is parsed here rather than handed to the library: each comma-separated
                // part may end in " asc" or " desc", and its field must be a property of the
                // resource.
                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sortCriteria = new SortCriteria();
                    // "Name desc,Id" splits into "Name desc" and "Id", which become Name
                    // descending and Id ascending.
                    var splittedOrder = request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(',');

                    // need custom sort order handling because the moss sql-server keywords
                    foreach (var currFilter in splittedOrder)
                    {
                        // sortOrder 0 means no suffix was given, 1 means ascending and 2 means
                        // descending.
                        var fieldName = string.Empty;
                        short sortOrder = 0;
                        const string ascCheck = " asc";
                        const string descCheck = " desc";

                        if (currFilter.EndsWith(ascCheck, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The suffix is found ignoring case, as EndsWith does, so "name ASC" works too.
                            fieldName = currFilter.Substring(0, currFilter.LastIndexOf(ascCheck, StringComparison.InvariantCultureIgnoreCase));
                            // "Name ASC" yields field "Name" and order 1; LastIndexOf cuts at the
                            // final " asc", so the suffix is removed even when it also occurs
                            // earlier in the text.
                            sortOrder = 1;
                        }
                        else if (currFilter.EndsWith(descCheck, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = currFilter.Substring(0, currFilter.LastIndexOf(descCheck, StringComparison.InvariantCultureIgnoreCase));
                            // "Name desc" yields field "Name" and order 2. A part ending in " asc"
                            // has already taken the branch above, so " desc" is only tested when "
                            // asc" did not match.
                            sortOrder = 2;
                        }
                        else
                        {
                            // With no suffix the whole part is the field name, and the sort
                            // defaults to ascending below.
                            fieldName = currFilter;
                        }

                        var sortFieldName = fieldName.Trim();
                        // The field is matched against the resource properties ignoring case, and
                        // the property's declared Name is used in the expression, so "name" sorts
                        // by Name.
                        var sortProperty = resourceDefinition.Properties.FirstOrDefault(p => string.Equals(p.Name, sortFieldName, StringComparison.OrdinalIgnoreCase));
                        if (sortProperty == null)
                        {
                            // An unknown sort field returns an error response instead of reaching
                            // the SQL text.
                            return new SDataErrorResponse(new Exception("The sort field '" + sortFieldName + "' is not a property of the resource!"));
                        }

                        var fieldExpression = new FieldExpression(sortProperty.Name);
                        // Order 0, meaning no suffix, is sorted ascending, as is order 1.
                        if (sortOrder < 1 || sortOrder > 2)
                        {
                            sortCriteria.AddAscending(fieldExpression);
                        }
                        else
                        {
                            if (sortOrder == 1)
                            {
                                sortCriteria.AddAscending(fieldExpression);
                            }
                            else if (sortOrder == 2)
                            {
                                sortCriteria.AddDescending(fieldExpression);
                            }
                        }
                    }

                    // The sort criteria are applied once, after every part has been checked, so
                    // one bad field rejects the whole orderBy.
                    statement.OrderBy(sortCriteria);
                }

                // Paging is added only when the start index is non-negative and a count was sent;
                // with no count the statement has no limit.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
                        statement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                            (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count);
                }


                #endregion

                // The only implementation that isn't usual for all other ressources-Handler
                var sqlString = sqlStringBuilder.GetSqlString(statement);

                // The rendered SQL, which may include datasource query text, can contain this
                // marker; it is replaced with lastVersion, 0 when the selector gave none.
                if (sqlString.Contains("$[LAST_SYNCHRONIZATION_VERSION]"))
                {
                    sqlString = sqlString.Replace("$[LAST_SYNCHRONIZATION_VERSION]", lastVersion.ToString());
                }

                // The final SQL string runs on the mandant's main device and fills the generic row
                // set.
                rowSetAdapter.Fill(data, sqlString);

                // The rows are mapped onto the resource definition's properties to produce SData
                // containers.
                var dataSet = data.ToDataContainerSet(resourceDefinition);

                // Children are loaded only when include equals "$children" exactly; every list
                // property of every row then costs one extra query.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    // Fill child properties
                    foreach (DataContainer dc in dataSet)
                    {
                        // List properties are those whose type name contains "--list"; each names
                        // a child resource and its key fields in the datasource.
                        foreach (var listChildProplist in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            // "Positionen--list" gives the child resource name "Positionen", which
                            // ResolveChild looks up by plural name.
                            var resourceListName = listChildProplist.Name.Replace("--list", "");
                            // The datasource maps the full list property name to the parent fields
                            // that link parent rows to child rows.
                            var parentsToChild = datasource.ChildResourcesParentToChildFields[listChildProplist.Name];

                            // Each linking field name maps to the value of the current parent row,
                            // for example {"BelegNr": 42}; ResolveChild uses the same name as the
                            // child column.
                            var parentToChildKeyValues =
                                parentsToChild.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey));

                            // The child rows matching those key values are attached to this
                            // container under the child resource name.
                            dc.FillChild(resourceListName, ResolveChild(resourceListName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                // Serialization Settings for OL Output
                var mySettings = new SerializationSettings(base.ContractDefinition, base.ResourceKindDefinition,
                    request.RequestContext.ParsedUri);
                // These options configure a SerializationSettings object; the response built below
                // is created from the resource kind definition alone.
                mySettings.SetOption(SerializationOptions.AlternatePrimaryKey, true);
                mySettings.SetOption(SerializationOptions.ElementValueText, true);
                mySettings.SetOption(SerializationOptions.AttributeValueSdataUri, true);

                // The container set is returned for the current resource kind.
                return this.CreateContainerSetResponse(dataSet, base.ResourceKindDefinition, true);
            }
            catch (Exception ex)
            {
                // Failures outside the inner catches, such as SQL errors during Fill, are logged
                // and returned as error responses.
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Lists tracking rows after a client-supplied sync version, for example
        /// ...?where=LAST_SYNCHRONIZATION_VERSION ge 1. The request's where expression is validated
        /// by the tracking validator, which also reports whether the version is present and its
        /// value. A count of all matching rows is sent back as paging info.
        /// </summary>
        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var data = new GenericRowSet();
                var rowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
                SqlStatementSqlStringBuilder sqlStringBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                SqlSelectStatement statement = new SqlSelectStatement();
                // This stays 0 if the count query returns no row, and paging info is then set only
                // when a count was requested.
                long totalCount = 0;

                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    statement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    statement.SelectAll();
                }

                var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourceDefinition = resourceDefinitions.TryGetByPluralName(
                    request.RequestContext.ParsedUri.ResourceCollection);
                var resourceName = resourceDefinition.Name;

                // As in GetItem: a missing datasource or an empty datasource text ends the request
                // with an error response.
                SimpleResourceDatasource datasource = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(resourceName);
                if (datasource == null)
                {
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                }

                if (string.IsNullOrEmpty(datasource.ResourceDataSourceQueryOrTable))
                {
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                }

                // The same three-space rule as GetItem chooses between a sub-select aliased q and
                // a table name.
                if (datasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                {
                    statement.FromFragment = FromFragment.SubSelectQuery(datasource.ResourceDataSourceQueryOrTable,
                        "q");
                }
                else
                {
                    statement.FromFragment = FromFragment.Table(datasource.ResourceDataSourceQueryOrTable);
                }

                RestrictionCriteria restrictionCriteria = new RestrictionCriteria(true);
                try
                {
                    // Try to find mandant field
                    if (resourceDefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        // When the resource has a Mandant property, the where expression is ANDed
                        // with Mandant = current mandant id.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression andMandantExpression = new LogicalAndExpression(
                                new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);

                            restrictionCriteria.Add(andMandantExpression);
                        }
                        else
                        {
                            restrictionCriteria.Add(
                                new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }
                    else if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                    {
                        // Resources without a Mandant property use the request's where expression
                        // unchanged; with no where parameter the restriction stays empty.
                        restrictionCriteria.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                    }
                }
                catch (Exception generalexception)
                {
                    DevInternalLogger.LogError(generalexception.ToString());
                    return SDataResponse.CreateErrorResponse(generalexception);
                }

                // The where fragment is set outside the try, so validation always receives the
                // restriction built above.
                statement.WhereFragment = restrictionCriteria;

                // The validator's result is used after the try:
                // HasTrackingLastSynchronizationVersion gates the request and
                // LastSynchronizationVersion fills the placeholder.
                TrackingSqlValidatorResult trackingExpressionValidationResult;

                // Verify for Sql-Injection methods
                try
                {
                    var sqlDialect = new MsSql2008Dialect();
                    // The tracking validator checks the where expression, rendered with the 2008
                    // dialect, and also finds the LAST_SYNCHRONIZATION_VERSION condition and its
                    // value.
                    trackingExpressionValidationResult = TrackingSqlQueryExpressionValidator.ValidateAndGetSqlString(statement.WhereFragment.Expression, sqlDialect);
                    if (!trackingExpressionValidationResult.IsValid)
                    {
                        DevInternalLogger.LogError(trackingExpressionValidationResult.ErrorMessage + " \r\n The validated sql expresssion: " + "\r\n" + trackingExpressionValidationResult.SqlResult + "\r\n" + trackingExpressionValidationResult.InternalException);

                        // As in GetItem, the rendered SQL is appended to the first diagnosis
                        // message of the error response.
                        var errorResult = SDataResponse.CreateErrorResponse(trackingExpressionValidationResult.InternalException);
                        if (errorResult.Diagnoses.Items.Any())
                        {
                            var diagnosis = errorResult.Diagnoses.Items.FirstOrDefault();
                            if (diagnosis != null)
                                diagnosis.Message += "\r\n Current result: " + trackingExpressionValidationResult.SqlResult;
                        }

                        return errorResult;
                    }

                    // The verbose log shows the raw where parameter, the SQL it became and whether
                    // a sync version was found; the lambda is only evaluated when verbose logging
                    // runs it.
                    DevInternalLogger.LogVerbose(() => string.Format("Resource QueryParameter: '{0}' parsed/transformed to sql-where : '{1}'. HasTrackingLastSynchronizationVersion: {2}",
                        request.RequestContext.ParsedUri.SDataQueryParameters.Where,
                        trackingExpressionValidationResult.SqlResult, trackingExpressionValidationResult.HasTrackingLastSynchronizationVersion)); 
                }
                catch (Exception generalexception)
                {
                    DevInternalLogger.LogError(generalexception.ToString());
                    return SDataResponse.CreateErrorResponse(generalexception);
                }

                // To prevent direct dump call without where-query with sync version
                if (!(resourceName.ToLower().Equals("tracking_current_version") || resourceName.ToLower().Contains("_minvalid_version")) && !trackingExpressionValidationResult.HasTrackingLastSynchronizationVersion)
                {
                    // Every resource except tracking_current_version and names containing
                    // _minvalid_version, both compared in lower case, must carry the version in
                    // its where clause. The exception thrown here is caught by the outer catch and
                    // returned as an error response.
                    throw new System.MissingFieldException("The mandatory query parameter 'LAST_SYNCHRONIZATION_VERSION " +
                                                           "' is missing. example: ...?where=LAST_SYNCHRONIZATION_VERSION ge 1");
                }

                #region Query TotalCounts for all tracking items in correct where clause

                // The count SQL is rendered before sorting and paging are applied, so it counts
                // every matching row; the statement is wrapped as derived table t and its
                // placeholder replaced with the validated version.
                var countSql = "Select Count(*) as Counter from (" + sqlStringBuilder.GetSqlString(statement).Replace("$[LAST_SYNCHRONIZATION_VERSION]", trackingExpressionValidationResult.LastSynchronizationVersion.ToString()) + " ) t";

                #endregion

                #region Where, Sort and Limit

                // Sorting follows the same rules as GetItem: optional " asc" or " desc" suffix,
                // case-insensitive property match, and an error response for an unknown field.
                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sortCriteria = new SortCriteria();
                    var splittedOrder = request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(',');

                    // need custom sort order handling because the moss sql-server keywords
                    foreach (var currFilter in splittedOrder)
                    {
                        var fieldName = string.Empty;
                        short sortOrder = 0;
                        const string ascCheck = " asc";
                        const string descCheck = " desc";

                        if (currFilter.EndsWith(ascCheck, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = currFilter.Substring(0, currFilter.LastIndexOf(ascCheck, StringComparison.InvariantCultureIgnoreCase));
                            sortOrder = 1;
                        }
                        else if (currFilter.EndsWith(descCheck, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = currFilter.Substring(0, currFilter.LastIndexOf(descCheck, StringComparison.InvariantCultureIgnoreCase));
                            sortOrder = 2;
                        }
                        else
                        {
                            fieldName = currFilter;
                        }

                        var sortFieldName = fieldName.Trim();
                        var sortProperty = resourceDefinition.Properties.FirstOrDefault(p => string.Equals(p.Name, sortFieldName, StringComparison.OrdinalIgnoreCase));
                        if (sortProperty == null)
                        {
                            return new SDataErrorResponse(new Exception("The sort field '" + sortFieldName + "' is not a property of the resource!"));
                        }

                        var fieldExpression = new FieldExpression(sortProperty.Name);
                        if (sortOrder < 1 || sortOrder > 2)
                        {
                            sortCriteria.AddAscending(fieldExpression);
                        }
                        else
                        {
                            if (sortOrder == 1)
                            {
                                sortCriteria.AddAscending(fieldExpression);
                            }
                            else if (sortOrder == 2)
                            {
                                sortCriteria.AddDescending(fieldExpression);
                            }
                        }
                    }

                    statement.OrderBy(sortCriteria);
                }

                // Paging is added only when StartIndex is non-negative and Count has a value, so
                // the count query above and the data query here can differ by the limit.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
                        statement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                            (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count);
                }


                #endregion

                // The only implementation that isn't usual for all other ressources-Handler
                var sqlString = sqlStringBuilder.GetSqlString(statement).Replace("$[LAST_SYNCHRONIZATION_VERSION]", trackingExpressionValidationResult.LastSynchronizationVersion.ToString());

                // The data SQL, with the version placeholder already replaced, fills the row set
                // from the mandant's main device.
                rowSetAdapter.Fill(data, sqlString);

                var dataSet = data.ToDataContainerSet(resourceDefinition);

                // Child lists are attached per row exactly as in GetItem when include is
                // "$children".
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    // Fill child properties
                    foreach (DataContainer dc in dataSet)
                    {
                        foreach (var listChildProplist in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            var resourceListName = listChildProplist.Name.Replace("--list", "");
                            var parentsToChild = datasource.ChildResourcesParentToChildFields[listChildProplist.Name];

                            var parentToChildKeyValues =
                                parentsToChild.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey));

                            dc.FillChild(resourceListName, ResolveChild(resourceListName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                #region Count

                // The count query runs on the device's generic connection after the data has been
                // read; the reader is disposed by the using block.
                using (IGenericReader reader = ((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(countSql, true))
                {
                    if (reader.Read())
                    {
                        // The Counter column of the single result row becomes the total used for
                        // paging.
                        totalCount = Convert.ToInt64(reader.GetValue("Counter"));
                    }
                }

                // Paging info is written when the client asked for a page size or rows exist, for
                // example StartIndex 0, Count 10 and total 57.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || totalCount > 0)
                {
                    // Without a count parameter the page size is reported as 0 together with the
                    // real total.
                    dataSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                        request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue
                            ? (int) request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value
                            : 0, totalCount);
                }

                #endregion

                // Serialization Settings for OL Output
                var mySettings = new SerializationSettings(base.ContractDefinition, base.ResourceKindDefinition,
                    request.RequestContext.ParsedUri);
                mySettings.SetOption(SerializationOptions.AlternatePrimaryKey, true);
                mySettings.SetOption(SerializationOptions.ElementValueText, true);
                mySettings.SetOption(SerializationOptions.AttributeValueSdataUri, true);

                // Unlike GetItem, the response is built from the serialization settings, so the
                // alternate primary key, element value text and sdata URI options apply to list
                // output.
                return (SDataResponse)new SDataResourceContainerSetResponse(dataSet, mySettings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Handles the property query.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="resourceDefinition"></param>
        /// <returns></returns>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            // Property-level requests are handled by the base class unchanged.
            return base.GetPropertyItem(request, resourceDefinition);
        }

        /// <summary>
        /// Handles the property query.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="resourceDefinition"></param>
        /// <returns></returns>
        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            return base.GetPropertyList(request, resourceDefinition);
        }

        /// <summary>
        /// Writes are refused with an error response unless the resource kind is InvalidateSchema,
        /// which answers with a schema invalidation response instead.
        /// </summary>
        protected override SDataResponse Update(SDataRequest request)
        {
            //if (resource equals Invalidate Schema) 
            if (!StringHelper.AreEqual(base.ResourceKindDefinition.Name, "InvalidateSchema"))
            {
                return new SDataErrorResponse(new Exception("The tracking resources do not support any update operations!"));
            }

            return SDataHelpers.CreateSchemaInvalidateResponse();
        }

        /// <summary>
        /// Create follows the same rule as Update: only InvalidateSchema is accepted, and it
        /// produces a schema invalidation response.
        /// </summary>
        protected override SDataResponse Create(SDataRequest request)
        {
            //if (resource equals Invalidate Schema) 
            if (!StringHelper.AreEqual(base.ResourceKindDefinition.Name, "InvalidateSchema"))
            {
                return new SDataErrorResponse(new Exception("The tracking resources do not support any create operations!"));
            }

            return SDataHelpers.CreateSchemaInvalidateResponse();
        }

        protected override SDataResponse Delete(SDataRequest request)
        {
            // Deletion is handled by the base class.
            return base.Delete(request);
        }

        /// <summary>
        /// Builds a template container for a new resource from the columns of one probe row, with
        /// defaults for every writable property. Errors before the try return error responses
        /// directly; later ones are logged and returned by the catch.
        /// </summary>
        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            var mandant = ServiceContext.Current.Mandant;
            var data = new GenericRowSet();
            var rowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);

            var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
            var resourceDefinition = resourceDefinitions.TryGetByPluralName(
                request.RequestContext.ParsedUri.ResourceCollection);
            var resourceName = resourceDefinition.Name;

            // The datasource for the template comes from the GenericResourceFactory singleton,
            // while ResolveChildTemplate below uses GenericResourceTrackingFactory.
            SimpleResourceDatasource datasource = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceName);

            if (datasource == null)
            {
                return new SDataErrorResponse(new Exception("No datasource definition found!"));
            }

            if (string.IsNullOrEmpty(datasource.ResourceDataSourceQueryOrTable))
            {
                return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
            }

            try
            {
                // Top(1) reads at most one row; only the column metadata of the result is used.
                // Query texts with three or more spaces are wrapped as a derived table named
                // Datasource.
                var query = datasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3
                    ? string.Format("Select Top(1) * from ({0}) as Datasource", datasource.ResourceDataSourceQueryOrTable)
                    : string.Format("Select Top(1) * from {0}", datasource.ResourceDataSourceQueryOrTable);
                rowSetAdapter.Fill(data, query);

                var resourceDataContainerTemplate = new DataContainer();
                // Columns without a matching property, compared by exact name, are skipped, as are
                // read-only properties.
                for (var i = 0; i < data.Columns.Count; i++)
                {
                    var column = data.Columns[i];
                    var prop = resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name);


                    if (prop != null && !prop.IsReadOnly) // passive: don't show result in result for readonly
                    {
                        // Fill the Alternate Primary Key "Selector" or "KeyValue"
                        if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                        {
                            // Unique-key columns add "Name:=value;" to KeyValue; with mandant id 3
                            // a Mandant key column adds "Mandant:=3;". Other key columns take the
                            // SQL default read through OlDataTableHelper for their base table.
                            var defaultValue = (column.Name.ToLower() == "mandant") ? (object)mandant.Id : OlDataTableHelper.GetSqlDefaultValueParsed(mandant, column.BaseTableName, column.Name, column.DataType);
                            resourceDataContainerTemplate.KeyValue += column.Name + ":=" + Convert.ToString(defaultValue) + ";";
                        }

                        // Fill the alternate Default and ReadWrite-Columns with the empty defaultvalue or defaultvalue
                        // Custom Mandant Field: with active mandant
                        if (column.Name.ToLower() == "mandant")// Replace mandant with active mandant
                        {
                            // The mandant column, matched in any case, always takes the active
                            // mandant's id instead of a default.
                            resourceDataContainerTemplate[column.Name] = mandant.Id;
                        }
                        else
                        {
                            // Other columns take the property's schema default first and fall back
                            // to the SQL column default when it is null.
                            resourceDataContainerTemplate[column.Name] = prop.DefaultValue ?? OlDataTableHelper.GetSqlDefaultValueParsed(mandant, column.BaseTableName, column.Name, column.DataType);
                        }
                    }
                }

                // With include "$children" each list property gets a template child set from
                // ResolveChildTemplate.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (var listChildProplist in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                    {
                        var parentsToChild = datasource.ChildResourcesParentToChildFields[listChildProplist.Name];

                        var parentToChildKeyValues =
                            parentsToChild.ToDictionary(parentKey => parentKey, parentKey => resourceDataContainerTemplate.GetValue<object>(parentKey));

                        var resourceListName = listChildProplist.Name.Replace("--list", "");

                        // The child template is filled under the list property name with "--list"
                        // removed.
                        resourceDataContainerTemplate.FillChild(resourceListName, ResolveChildTemplate(resourceListName, resourceDefinitions));
                    }

                }

                // A new GUID gives each template a fresh version stamp.
                resourceDataContainerTemplate.VersionStamp = Guid.NewGuid().ToString();
                var response = base.CreateContainerResponse(resourceDataContainerTemplate, true);
                // The response status is set to 200 OK explicitly.
                response.ResponseContext.StatusCode = HttpStatusCode.OK;
                return response;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Resolves the child.
        /// </summary>
        /// <param name="childResourceName">Name of the child resource.</param>
        /// <param name="resourceDefinitions">The resource definitions.</param>
        /// <returns></returns>
        public DataContainerSet ResolveChildTemplate(string childResourceName, ResourceDefinitionCollection resourceDefinitions)
        {
            // Builds a one-element container set of default values for a child resource, from the
            // columns of one probe row of its datasource. Missing or empty datasources throw, and
            // GetTemplate's catch turns that into an error response.
            var data = new GenericRowSet();
            var rowSetAdapter = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);

            var resourceDefinition = resourceDefinitions.TryGetByPluralName(
                childResourceName);

            // The child datasource is found by the child resource name, taken from the list
            // property with "--list" removed.
            SimpleResourceDatasource datasource = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(childResourceName);
            if (datasource == null)
            {
                throw new Exception("No datasource definition found!");
            }

            if (string.IsNullOrEmpty(datasource.ResourceDataSourceQueryOrTable))
            {
                throw new Exception("Datasource definition is empty!");
            }

            // Top(1) reads at most one row just to learn the columns; the same three-space rule
            // decides whether the text is wrapped as a derived table.
            var query = datasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3
                ? String.Format("Select Top(1) * from ({0}) as Datasource", datasource.ResourceDataSourceQueryOrTable)
                : String.Format("Select Top(1) * from {0}", datasource.ResourceDataSourceQueryOrTable);
            rowSetAdapter.Fill(data, query);


            var dataContainerList = new DataContainer();
            // Unlike GetTemplate, every column is filled here, whether or not it matches a
            // property.
            for (var i = 0; i < data.Columns.Count; i++)
            {
                var column = data.Columns[i];

                // Fill the Alternate Primary Key "Selector" or "KeyValue"
                if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                {
                    // Unique-key columns append "Name:=value;" to KeyValue, with the active
                    // mandant's id used for a Mandant key column.
                    var defaultValue = (column.Name.ToLower() == "mandant") ? (object)ServiceContext.Current.Mandant.Id : OlDataTableHelper.GetSqlDefaultValueParsed(ServiceContext.Current.Mandant, column.BaseTableName, column.Name, column.DataType);
                    dataContainerList.KeyValue += column.Name + ":=" + Convert.ToString(defaultValue) + ";";
                }

                // Each column's value is its SQL default from OlDataTableHelper; for the mandant
                // column only KeyValue holds the mandant id.
                dataContainerList[column.Name] = OlDataTableHelper.GetSqlDefaultValueParsed(ServiceContext.Current.Mandant, column.BaseTableName, column.Name, column.DataType);
            }

            // The set always holds exactly one container, even when the probe row set has no
            // columns.
            return new DataContainerSet { dataContainerList };
        }

        /// <summary>
        /// Resolves the child.
        /// </summary>
        /// <param name="childResourceName">Name of the child resource.</param>
        /// <param name="parentToChildKeyValue">Child value</param>
        /// <param name="resourceDefinitions">Parent resource definitions</param>
        /// <returns></returns>
        public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            // Loads the child rows whose key columns equal the given parent values, for example
            // BelegNr = 42, reading all columns of the child datasource.
            var mandant = ServiceContext.Current.Mandant;
            var data = new GenericRowSet();
            var rowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);
            SqlStatementSqlStringBuilder sqlStringBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
            SqlSelectStatement statement = new SqlSelectStatement();

            statement.SelectAll();
            var resourceDefinition = resourceDefinitions.TryGetByPluralName(
                childResourceName);

            // Errors here are thrown, not returned, so the calling GetItem or GetList catch turns
            // them into error responses.
            SimpleResourceDatasource datasource = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(childResourceName);
            if (datasource == null)
            {
                throw new Exception("No datasource definition found!");
            }

            if (string.IsNullOrEmpty(datasource.ResourceDataSourceQueryOrTable))
            {
                throw new Exception("Datasource definition is empty!");
            }

            // The three-space rule chooses between a sub-select aliased q and a plain table, as in
            // the other read methods.
            if (datasource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
            {
                statement.FromFragment = FromFragment.SubSelectQuery(datasource.ResourceDataSourceQueryOrTable,
                    "q");
            }
            else
            {
                statement.FromFragment = FromFragment.Table(datasource.ResourceDataSourceQueryOrTable);
            }

            RestrictionCriteria restrictionCriteria = new RestrictionCriteria(true);
            foreach (var childValueElement in parentToChildKeyValue)
            {
                // Each dictionary entry adds an equality restriction on the child column of the
                // same name, using the parent's value as a literal.
                restrictionCriteria.Add(new FieldExpression(childValueElement.Key).Eq(new LiteralExpression(childValueElement.Value)));
            }
            statement.WhereFragment = restrictionCriteria;

            // The child SQL is rendered with the 2005 dialect and executed without the
            // where-expression validation used for request filters.
            var sqlString = sqlStringBuilder.GetSqlString(statement);

            rowSetAdapter.Fill(data, sqlString);

            // The rows are mapped onto the child resource's definition, found by plural name,
            // before they are attached to the parent container.
            return data.ToDataContainerSet(resourceDefinition);
        }
    }
}
