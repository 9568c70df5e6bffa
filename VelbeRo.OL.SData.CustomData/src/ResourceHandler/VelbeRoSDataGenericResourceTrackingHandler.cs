using System;
using System.Collections.Generic;
using System.Linq;
using Sagede.Core.Data;
using Sagede.Core.Expressions;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.Data.Expressions;
using Sagede.Shared.Data.Provider.MsSql;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.SData.Syndication;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Factories;
using VelbeRo.OL.SData.Shared.Extensions;
using VelbeRo.OL.SData.Shared.InternalLogger;
using VelbeRo.OL.SData.Shared.OfficeLine;
using VelbeRo.OL.SData.Shared.Validator;

#pragma warning disable 618
namespace VelbeRo.OL.SData.CustomData.ResourceHandler
{
    /// <summary>
    /// SDataGenericResourceHandler handles generic resources based on a datasource
    /// </summary>
    public class VelbeRoSDataGenericResourceTrackingHandler : SDataResourceHandler
    {
        /// <summary>
        /// Description:
        /// - Gets Details about single resource item based on the given request
        /// - Handles request also based on "$children"
        /// </summary>
        /// <param name="request"></param>
        /// <returns>SDataResponse with Resource Item Details</returns>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            // Everything in the method runs inside this try, so an exception from the schema, the
            // datasource lookup, string parsing or the database is logged and returned as an error
            // response instead of leaving the handler.
            try
            {
                // The current tenant comes from the service context; its Id is used for the tenant
                // equality restriction below.
                var mandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
                var genericRowSet = new GenericRowSet();
                // The adapter is bound to the tenant's main device, and Fill at the end of the
                // method runs the fully rendered SQL text against it.
                var provider = new GenericRowSetAdapter(
                    Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
                // The statement object is changed by each region below (select, from, where,
                // order, limit), and the builder renders it into SQL text only once, in the
                // Execute region.
                var sqlStatementSqlStringBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var statement = new SqlSelectStatement();
                // Stays 0 unless the resource selector carries LAST_SYNCHRONIZATION_VERSION; the
                // Execute region writes this value into the placeholder.
                var lastSynchronizationVersion = (long) 0;

                #region Select

                // An empty $select selects all columns. Listed fields are passed through here, but
                // each one is checked against the resource definition a few lines below, before
                // any SQL runs.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    statement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    statement.SelectAll();
                }

                #endregion

                #region ResourceDefinition

                // The contract and dataset segments of the URI choose the contract definition. Its
                // resource collection is also passed to ResolveChild, so child resources are
                // looked up in the same contract.
                var resourceDefinitions =
                    Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract,
                        request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                // The resource is found by the plural name in the URI's collection segment; its
                // Name then keys the datasource lookup.
                var resourceDefinition =
                    resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);

                //optimizing performance need 
                var resourceDefinitionName = resourceDefinition.Name;
                // Checked case-insensitively through IsResourceProperty. The first field that
                // matches no property rejects the whole request, e.g. $select=Text,Foo on a
                // resource with only Text yields "Unknown field 'Foo'!".
                var unknownField = request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields
                    .FirstOrDefault(field => !IsResourceProperty(resourceDefinition, field));
                if (unknownField != null)
                    return new SDataErrorResponse(new Exception(string.Format("Unknown field '{0}'!", unknownField)));
                // The definition is keyed by resource name plus this assembly's simple name, so a
                // resource name only finds definitions registered for this assembly.
                var resourceDataSource = SingletonBase<GenericCustomResourceTrackingFactory>.Instance.ResourceDataSource(
                    resourceDefinitionName,
                    GetType().Assembly.GetName().Name);
                if (resourceDataSource == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(resourceDataSource.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // The number of spaces decides how the datasource is used. For example,
                // "dbo.Items" has no spaces and becomes a table reference, while "select * from
                // Items" has three and is wrapped as a sub-select aliased q.
                if (resourceDataSource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                    statement.FromFragment = FromFragment.SubSelectQuery(resourceDataSource.ResourceDataSourceQueryOrTable,
                        "q");
                else
                    statement.FromFragment = FromFragment.Table(resourceDataSource.ResourceDataSourceQueryOrTable);

                #endregion

                #region Where

                // Collects every restriction for this request, namely the tenant filter, the
                // client where clause and the selector pairs, and is assigned as the statement's
                // where fragment.
                var queryRestriction = new RestrictionCriteria(true);
                try
                {
                    // The tenant filter applies only when the resource defines a "Mandant"
                    // property in any letter case. It is ANDed with the caller's where clause, so
                    // a client filter cannot widen the result beyond the current tenant.
                    if (IsResourceProperty(resourceDefinition, "Mandant"))
                    {
                        // The client's where expression is added either here, inside the combined
                        // expression, or at the fallback below, never both. The fallback only runs
                        // while the criteria is still empty.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression restrictionExpression =
                                new LogicalAndExpression(
                                    new IExpression[]
                                    {
                                        new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                        request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression
                                    });
                            queryRestriction.Add(restrictionExpression);
                        }
                        else
                        {
                            queryRestriction.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }

                    //Resource query parameters definitions first
                    //Example TestGenericRes1?where=MANDANT eq 1 and TEXT eq 'Test1'
                    if (queryRestriction.IsEmpty &&
                        request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                    {
                        // Reached only when the resource has no Mandant property, so the client
                        // filter applies on its own.
                        queryRestriction.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                    }
                    //Then concrete resource selectors
                    //Example: TestGenericRes1('MANDANT:=1;TEXT:=Test5') i.e. "SELECTOR:=VALUE;SELECTORN:=valuen" 
                    foreach (
                        var keyvalue in
                        request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'"))
                            .TrimEnd(Convert.ToChar("'")).Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The selector is first stripped of its surrounding single quotes and
                        // split on ";", e.g. 'MANDANT:=1;TEXT:=Test5' gives "MANDANT:=1" and
                        // "TEXT:=Test5".
                        if (string.IsNullOrEmpty(keyvalue)) continue;
                        // Splits into name and value, e.g. "TEXT:=Test5" gives ["TEXT", "Test5"].
                        // A part without a value leaves a one-element array, and reading index 1
                        // then throws, which the catch below returns as an error response.
                        var keyvalue1 = keyvalue.Split(new[] {":="}, StringSplitOptions.RemoveEmptyEntries);
                        // Selector names are matched case-sensitively against property names,
                        // unlike the case-insensitive IsResourceProperty. A name that is not a
                        // property is skipped without any error.
                        var selector = resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue1[0]);
                        if (selector == null) continue;
                        // The name is compared case-insensitively here, but it must already match
                        // a property exactly to get this far. The version is not added as a
                        // filter; it only feeds the SQL placeholder. A non-numeric value throws in
                        // ToInt64 and ends in the catch below.
                        if (keyvalue1[0].ToUpper() == "LAST_SYNCHRONIZATION_VERSION")
                        {
                            lastSynchronizationVersion = Convert.ToInt64(keyvalue1[1]);
                        }
                        else
                        {
                            // Any other selector becomes an equality restriction with the raw text
                            // as the literal value, e.g. TEXT = 'Test5'.
                            queryRestriction.Add(new FieldExpression(keyvalue1[0]).Eq(new LiteralExpression(keyvalue1[1])));
                        }
                    }

                    //write where fragement
                    statement.WhereFragment = queryRestriction;
                }
                catch (Exception exweb)
                {
                    // Returns at once, so the outer catch does not log the same failure a second
                    // time.
                    DevInternalLogger.LogError(exweb.ToString());
                    return SDataResponse.CreateErrorResponse(exweb);
                }

                try
                {
                    var dialect = new MsSql2005Dialect();
                    // The validator renders the where expression on its own for the SQL Server
                    // 2005 dialect. Only its verdict and rendered text are used here; the full
                    // statement is rendered later in the Execute region.
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(
                        statement.WhereFragment.Expression, dialect);
                    if (!validationResult.IsValid)
                    {
                        DevInternalLogger.LogError(string.Format("{0}", validationResult.ErrorMessage +
                                                                        " \r\n The validated sql expresssion: \r\n" +
                                                                        validationResult.SqlResult + "\r\n" +
                                                                        validationResult.InternalException));
                        // The response is built from the validator's inner exception. The rendered
                        // SQL is then appended to the first diagnosis message, so the client can
                        // see what its filter turned into.
                        var response = SDataResponse.CreateErrorResponse(validationResult.InternalException);

                        if (response.Diagnoses.Items.Any())
                        {
                            var diagnosis = response.Diagnoses.Items.FirstOrDefault();
                            if (diagnosis != null)
                                diagnosis.Message += "\r\n Current result: " + validationResult.SqlResult;
                        }

                        return response;
                    }
                }
                catch (Exception expValidation)
                {
                    DevInternalLogger.LogError(expValidation.ToString());
                    return SDataResponse.CreateErrorResponse(expValidation);
                }

                #endregion

                #region Order By

                // The raw orderBy text is used as given. Without it, no ORDER BY is added and the
                // row order is left to the database.
                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sortCriteria = new SortCriteria();
                    // Entries are split on commas. A trailing " asc" or " desc" is matched
                    // case-insensitively and cut off by its length.
                    foreach (
                        var sort in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(new[] {','}))
                    {
                        string sorting;
                        // Records which suffix was found: 0 for none, 1 for " asc" and 2 for "
                        // desc". Both 0 and 1 add an ascending sort in the switch below.
                        short sortingNr = 0;
                        var sortingAscending = " asc";
                        var sortingDescending = " desc";
                        if (sort.EndsWith(sortingAscending, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sorting = sort.Substring(0, sort.Length - sortingAscending.Length);
                            sortingNr = 1;
                        }
                        else if (sort.EndsWith(sortingDescending, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sorting = sort.Substring(0, sort.Length - sortingDescending.Length);
                            sortingNr = 2;
                        }
                        else
                        {
                            sorting = sort;
                        }

                        // Trim removes spaces left around commas, e.g. "Name, Date desc" gives "
                        // Date desc", then " Date", then "Date".
                        var sortField = sorting.Trim();
                        // The first unknown sort field aborts the whole request, even if earlier
                        // entries were valid and already added.
                        if (!IsResourceProperty(resourceDefinition, sortField))
                            return new SDataErrorResponse(new Exception(string.Format("Unknown sort field '{0}'!", sortField)));
                        var fieldExpression = new FieldExpression(sortField);
                        switch (sortingNr)
                        {
                            case 0:
                                sortCriteria.AddAscending(fieldExpression);
                                break;
                            case 1:
                                sortCriteria.AddAscending(fieldExpression);
                                break;
                            case 2:
                                sortCriteria.AddDescending(fieldExpression);
                                break;
                        }
                    }
                    statement.OrderBy(sortCriteria);
                }

                #endregion

                #region Paging

                // A limit is applied only when StartIndex is not negative and a Count was given;
                // otherwise every matching row is returned.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
                        statement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                            (int) request.RequestContext.ParsedUri.SDataQueryParameters.Count);
                }

                #endregion

                #region Execute

                // The placeholder is replaced in the final SQL text after rendering, so it can sit
                // inside the datasource query itself. For example, "... >
                // $[LAST_SYNCHRONIZATION_VERSION]" with the selector
                // LAST_SYNCHRONIZATION_VERSION:=42 becomes "... > 42", and becomes "... > 0"
                // without that selector.
                var sqlString =
                    sqlStatementSqlStringBuilder.GetSqlString(statement);
                if (sqlString.Contains("$[LAST_SYNCHRONIZATION_VERSION]"))
                    sqlString = sqlString.Replace("$[LAST_SYNCHRONIZATION_VERSION]",
                        lastSynchronizationVersion.ToString());
                provider.Fill(genericRowSet, sqlString);

                #endregion

                // Rows are mapped to data containers through the resource definition, which is
                // also needed below to find the child list properties.
                var dataContainerSet = genericRowSet.ToDataContainerSet(resourceDefinition);

                // Include must equal "$children" exactly; any other value skips loading children.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        // A property whose type name contains "--list" marks a child collection.
                        // Its name is also the key into the datasource's parent-to-child field
                        // list.
                        foreach (var childResource in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            var parentToChildKeyDictionary = resourceDataSource.ChildResourcesParentToChildFields
                                [childResource.Name];

                            // Builds a map from each listed field name to this row's value for it.
                            // ResolveChild uses each name again as a child column, so parent and
                            // child fields must share a name. For example, ["Id"] with row Id=7
                            // gives {Id: 7}, which becomes the child restriction Id = 7.
                            var parentToChildKeyValue = parentToChildKeyDictionary.ToDictionary(parentKey => parentKey,
                                parentKey => dc.GetValue<object>(parentKey));

                            // additional resource
                            var additionalResourceName = childResource.Name.Replace("--list", "");

                            // The child name is the property name without "--list", e.g.
                            // "Lines--list" becomes "Lines". ResolveChild uses that name for both
                            // the plural-name definition lookup and the datasource lookup.
                            dc.FillChild(additionalResourceName,
                                ResolveChild(additionalResourceName, parentToChildKeyValue, resourceDefinitions));
                        }
                    }
                }

                var settings = new SerializationSettings(ContractDefinition, ResourceKindDefinition,
                    request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.PrintType, true);
                settings.SetOption(SerializationOptions.PrintId, true);
                settings.SetOption(SerializationOptions.PrintReferenceUrl, true);

                // The response is built by the base class helper from this handler's
                // ResourceKindDefinition.
                return CreateContainerSetResponse(dataContainerSet, ResourceKindDefinition, true);
            }
            catch (Exception exp)
            {
                DevInternalLogger.LogError(exp.ToString());
                return SDataResponse.CreateErrorResponse(exp);
            }
        }

        /// <summary>
        /// Description:
        /// - Gets a list (collection) for a given generic resource (read single resource items)
        /// - Handles request also based on "$children"
        /// </summary>
        /// <param name="request">SagSData request</param>
        /// <returns>SDataResponse with resource item collection</returns>
        protected override SDataResponse GetList(SDataRequest request)
        {
            // As in GetItem, every failure below, including the missing-version exception thrown
            // later, ends in the catch at the end of the method and becomes an error response.
            try
            {
                var mandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
                var genericRowSet = new GenericRowSet();
                var provider = new GenericRowSetAdapter(
                    Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
                var sqlStatementSqlStringBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var statement = new SqlSelectStatement();
                // Filled from the separate count query in the CountQuery region and passed into
                // the paging info.
                var totalCounter = (long) 0;

                #region Select

                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    statement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    statement.SelectAll();
                }

                #endregion

                #region ResourceDefinition

                // Resolving the definition, checking the selected fields and choosing between
                // table and sub-select all work as in GetItem.
                var resourceDefinitions =
                    Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract,
                        request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourceDefinition =
                    resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);

                //optimizing performance needs only resourceDefinitionName
                var resourceDefinitionName = resourceDefinition.Name;
                var unknownField = request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields
                    .FirstOrDefault(field => !IsResourceProperty(resourceDefinition, field));
                if (unknownField != null)
                    return new SDataErrorResponse(new Exception(string.Format("Unknown field '{0}'!", unknownField)));
                var resourceDataSource = SingletonBase<GenericCustomResourceTrackingFactory>.Instance.ResourceDataSource(
                    resourceDefinitionName,
                    GetType().Assembly.GetName().Name);
                if (resourceDataSource == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(resourceDataSource.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                if (resourceDataSource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                    statement.FromFragment = FromFragment.SubSelectQuery(resourceDataSource.ResourceDataSourceQueryOrTable,
                        "q");
                else
                    statement.FromFragment = FromFragment.Table(resourceDataSource.ResourceDataSourceQueryOrTable);

                #endregion

                #region Where

                var queryRestriction = new RestrictionCriteria(true);
                try
                {
                    // The same tenant restriction as in GetItem. Lists have no resource selector,
                    // so every client filter, including the synchronization version, must come
                    // through the where parameter.
                    if (IsResourceProperty(resourceDefinition, "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression restrictionExpression =
                                new LogicalAndExpression(
                                    new IExpression[]
                                    {
                                        new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                        request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression
                                    });
                            queryRestriction.Add(restrictionExpression);
                        }
                        else
                        {
                            queryRestriction.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }
                }
                catch (Exception exweb)
                {
                    DevInternalLogger.LogError(exweb.ToString());
                    return SDataResponse.CreateErrorResponse(exweb);
                }


                // Used only for validation. The statement itself is rendered by the builder
                // created above with the SQL Server 2005 dialect.
                var dialect = new MsSql2008Dialect();

                //write standard request where:
                if (queryRestriction.IsEmpty &&
                    request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                {
                    // As in GetItem, the client where expression is added on its own only when the
                    // resource has no Mandant property.
                    queryRestriction.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                }
                statement.WhereFragment = queryRestriction;

                TrackingSqlValidatorResult trackingExpressionValidationResult;
                try
                {
                    // Besides checking validity, the tracking validator reports whether the where
                    // clause contains LAST_SYNCHRONIZATION_VERSION and what value it has. That
                    // value later replaces the placeholder in both the count query and the data
                    // query.
                    trackingExpressionValidationResult = TrackingSqlQueryExpressionValidator.ValidateAndGetSqlString(statement.WhereFragment.Expression, dialect);
                    if (!trackingExpressionValidationResult.IsValid)
                    {
                        DevInternalLogger.LogError(string.Format("{0}", trackingExpressionValidationResult.ErrorMessage +
                                                                        " \r\n The validated sql expresssion: \r\n" +
                                                                        trackingExpressionValidationResult.SqlResult +
                                                                        "\r\n" +
                                                                        trackingExpressionValidationResult.InternalException));
                        var response = SDataResponse.CreateErrorResponse(trackingExpressionValidationResult.InternalException);

                        if (response.Diagnoses.Items.Any())
                        {
                            var diagnosis = response.Diagnoses.Items.FirstOrDefault();
                            if (diagnosis != null)
                                diagnosis.Message += "\r\n Current result: " + trackingExpressionValidationResult.SqlResult;
                        }

                        return response;
                    }
                    // The message is built inside a lambda, so the string is only formatted when
                    // verbose logging asks for it.
                    DevInternalLogger.LogVerbose(() => $"Resource QueryParameter: '{request.RequestContext.ParsedUri.SDataQueryParameters.Where}' parsed/transformed to sql-where : '{trackingExpressionValidationResult.SqlResult}'. HasTrackingLastSynchronizationVersion: {trackingExpressionValidationResult.HasTrackingLastSynchronizationVersion}");
                }
                catch (Exception expValidation)
                {
                    DevInternalLogger.LogError(expValidation.ToString());
                    return SDataResponse.CreateErrorResponse(expValidation);
                }

                #endregion

                // Resource names equal to tracking_current_version, or containing
                // _minvalid_version, compared in lower case, are exempt. Every other resource must
                // filter on the synchronization version. For example, a request with no where
                // clause throws the exception below and the outer catch returns it as an error
                // response.
                if (!resourceDefinitionName.ToLower().Equals("tracking_current_version") && !resourceDefinitionName.ToLower().Contains("_minvalid_version"))
                {
                    if (!trackingExpressionValidationResult.HasTrackingLastSynchronizationVersion)
                    {
                        MissingFieldException missingFieldException = new MissingFieldException($"The mandatory query parameter 'LAST_SYNCHRONIZATION_VERSION ' is missing. example: ...?where=LAST_SYNCHRONIZATION_VERSION ge 1");
                        throw missingFieldException;
                    }
                }

                #region Count

                // Wraps the statement as it stands before ordering and paging are added, so the
                // count covers every matching row and not just the current page, e.g. "Select
                // Count(*) as Counter from (SELECT ... WHERE ... ) t".
                var sqlStringCount = "Select Count(*) as Counter from (";
                sqlStringCount += sqlStatementSqlStringBuilder.GetSqlString(statement).Replace("$[LAST_SYNCHRONIZATION_VERSION]", trackingExpressionValidationResult.LastSynchronizationVersion.ToString());
                sqlStringCount += " ) t";


                #endregion

                #region Order By

                // Sorting is added only after the count SQL has been rendered, which keeps ORDER
                // BY out of the derived table. Parsing and validation work as in GetItem.
                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sortCriteria = new SortCriteria();
                    foreach (
                        var sort in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(new[] {','}))
                    {
                        string sorting;
                        short sortingNr = 0;
                        var sortingAscending = " asc";
                        var sortingDescending = " desc";
                        if (sort.EndsWith(sortingAscending, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sorting = sort.Substring(0, sort.Length - sortingAscending.Length);
                            sortingNr = 1;
                        }
                        else if (sort.EndsWith(sortingDescending, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sorting = sort.Substring(0, sort.Length - sortingDescending.Length);
                            sortingNr = 2;
                        }
                        else
                        {
                            sorting = sort;
                        }

                        var sortField = sorting.Trim();
                        if (!IsResourceProperty(resourceDefinition, sortField))
                            return new SDataErrorResponse(new Exception(string.Format("Unknown sort field '{0}'!", sortField)));
                        var fieldExpression = new FieldExpression(sortField);
                        switch (sortingNr)
                        {

                            case 0:
                                sortCriteria.AddAscending(fieldExpression);
                                break;
                            case 1:
                                sortCriteria.AddAscending(fieldExpression);
                                break;
                            case 2:
                                sortCriteria.AddDescending(fieldExpression);
                                break;
                        }
                    }
                    statement.OrderBy(sortCriteria);
                }

                #endregion

                #region Paging

                // Paging likewise comes after the count text was taken, so the limit only affects
                // the data query.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
                        statement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                            (int) request.RequestContext.ParsedUri.SDataQueryParameters.Count);
                }

                #endregion

                #region Execute

                var sqlString =
                    sqlStatementSqlStringBuilder.GetSqlString(statement);
                
                // Unlike GetItem, the replace runs unconditionally and does nothing when the
                // placeholder is absent. The version comes from the validated where clause, not
                // from a selector.
                sqlString = sqlString.Replace("$[LAST_SYNCHRONIZATION_VERSION]",
                    trackingExpressionValidationResult.LastSynchronizationVersion.ToString());

                // The data query runs before the count query; both use the tenant's main device.
                provider.Fill(genericRowSet, sqlString);

                #endregion

                var dataContainerSet = genericRowSet.ToDataContainerSet(resourceDefinition);

                // Child loading works as in GetItem, one ResolveChild query per row and per list
                // property.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        foreach (var childResource in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            var parentToChildKeyDictionary = resourceDataSource.ChildResourcesParentToChildFields
                                [childResource.Name];

                            var parentToChildKeyValue = parentToChildKeyDictionary.ToDictionary(parentKey => parentKey,
                                parentKey => dc.GetValue<object>(parentKey));

                            // additional resource
                            var additionalResourceName = childResource.Name.Replace("--list", "");

                            dc.FillChild(additionalResourceName,
                                ResolveChild(additionalResourceName, parentToChildKeyValue, resourceDefinitions));
                        }
                    }
                }

                #region CountQuery

                {
                    // The count runs directly on the device's generic connection, which requires
                    // casting MainDevice to GenericDevice. The using block disposes the reader.
                    using (IGenericReader dr = ((GenericDevice)
                        Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).GenericConnection.
                        ExecuteReader(sqlStringCount))
                    {
                        // Only the first row is read. If there is no row, totalCounter stays 0.
                        if (dr.Read())
                        {
                            totalCounter = Convert.ToInt64(dr.GetValue("Counter"));
                        }
                    }
                }

                #endregion

                // Paging info is set when the client gave a Count or the total is positive. For
                // example, Count 10 with total 0 gives (StartIndex, 10, 0); no Count with total 25
                // gives (StartIndex, 0, 25); with neither, no paging info is set.
                if ((request.RequestContext.ParsedUri.SDataQueryParameters.Count != null || totalCounter > 0))
                {

                    dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                        request.RequestContext.ParsedUri.SDataQueryParameters.Count == null
                            ? 0
                            : (int) request.RequestContext.ParsedUri.SDataQueryParameters.Count, totalCounter);

                }

                var settings = new SerializationSettings(ContractDefinition, ResourceKindDefinition,
                    request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.PrintType, true);
                settings.SetOption(SerializationOptions.PrintId, true);
                settings.SetOption(SerializationOptions.PrintReferenceUrl, true);

                // The settings above make the serializer print type, id and reference URL for each
                // entry.
                return new SDataResourceContainerSetResponse(dataContainerSet, settings);
            }
            catch (Exception exp)
            {
                DevInternalLogger.LogError(exp.ToString());
                return SDataResponse.CreateErrorResponse(exp);
            }
        }

        /// <summary>
        /// Description: NOT IMPLEMENTED
        /// </summary>
        /// <param name="request"></param>
        /// <param name="resourceDefinition"></param>
        /// <returns></returns>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            // Property reads are left entirely to the base class behaviour.
            return base.GetPropertyItem(request, resourceDefinition);
        }

        /// <summary>
        /// Description: NOT IMPLEMENTED
        /// </summary>
        /// <param name="request"></param>
        /// <param name="resourceDefinition"></param>
        /// <returns></returns>
        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            return base.GetPropertyList(request, resourceDefinition);
        }

        /// <summary>
        /// Description: only supports invalidating the schema, otherwise returns an error
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected override SDataResponse Update(SDataRequest request)
        {
            // The check is made against this handler's resource kind name, case-insensitively, not
            // against request content. Every other kind gets an error and no data is written.
            return StringHelper.EqualsIgnCase(ResourceKindDefinition.Name, "InvalidateSchema") ? SDataHelpers.CreateSchemaInvalidateResponse() : new SDataErrorResponse(new Exception("The tracking resources do not support any update operations!"));
        }

        /// <summary>
        /// Description: only supports invalidating the schema, otherwise returns an error
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected override SDataResponse Create(SDataRequest request)
        {
            // Same rule as Update: only the InvalidateSchema kind is answered; every other create
            // is refused with an error.
            return StringHelper.EqualsIgnCase(ResourceKindDefinition.Name, "InvalidateSchema") ? SDataHelpers.CreateSchemaInvalidateResponse() : new SDataErrorResponse(new Exception("The tracking resources do not support any create operations!"));
        }

        /// <summary>
        /// Description: NOT IMPLEMENTED
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected override SDataResponse Delete(SDataRequest request)
        {
            return base.Delete(request);
        }

        /// <summary>
        /// Builds a single unsaved container whose keys and values come from property defaults,
        /// column SQL defaults and the tenant id, so a client can start a new record from it. The
        /// lookups before the try are outside it, so exceptions there leave the method instead of
        /// becoming an error response.
        /// </summary>
        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            var mandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
            var genericRowSet = new GenericRowSet();
            var provider = new GenericRowSetAdapter(
                Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);

            var resourceDefinitions =
                    Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract,
                        request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
            var resourceDefinition =
                resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);

            //optimizing performance needs only resourceDefinitionName
            var resourceDefinitionName = resourceDefinition.Name;
            var resourceDataSource = SingletonBase<GenericCustomResourceTrackingFactory>.Instance.ResourceDataSource(
                resourceDefinitionName,
                GetType().Assembly.GetName().Name);
            if (resourceDataSource == null)
                return new SDataErrorResponse(new Exception("No datasource definition found!"));
            if (string.IsNullOrEmpty(resourceDataSource.ResourceDataSourceQueryOrTable))
                return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

            try
            {
                // TOP(0) returns the column metadata without any rows. As in GetItem, three or
                // more spaces wrap the datasource as a sub-select; otherwise it is a table name.
                var query = resourceDataSource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3
                    ? string.Format("Select Top(0) * from ({0}) as Datasource",
                        resourceDataSource.ResourceDataSourceQueryOrTable)
                    : string.Format("Select Top(0) * from {0} as Datasource",
                        resourceDataSource.ResourceDataSourceQueryOrTable);
                // TOP(0) returns no rows, so only genericRowSet.Columns is used, for names, base
                // table names and data types.
                provider.Fill(genericRowSet, query);
                var dataContainer = new DataContainer();
                for (var i = 0; i < genericRowSet.Columns.Count; i++)
                {
                    var column = genericRowSet.Columns[i];
                    // Columns are matched case-sensitively to properties. A column without a
                    // property, or one whose property is read-only, gets neither a key part nor a
                    // value.
                    var uniqueKeyResourceDefinition = resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name);
                    if (uniqueKeyResourceDefinition == null || uniqueKeyResourceDefinition.IsReadOnly) continue;
                    //unique key
                    if (resourceDefinition.Properties.FirstOrDefault(
                           r =>
                               r.Name == column.Name &&
                               r.IsUniqueKey) != null)
                    {
                        // Mandant, matched in lower case, takes the tenant id. Any other key takes
                        // the column's SQL default, looked up through the tenant by base table,
                        // column name and data type.
                        var selectorValue = column.Name.ToLower() == "mandant"
                            ? (object) mandant.Id
                            : (object)mandant.GetSqlDefaultValueParsed(column.BaseTableName, column.Name,
                                column.DataType);
                        dataContainer.KeyValue += column.Name + ":=" + Convert.ToString(selectorValue) + ";";
                    }

                    // The Mandant column always holds the tenant id, overriding any default
                    // declared on the property.
                    if (column.Name.ToLower() == "mandant")
                    {
                        dataContainer[column.Name] = mandant.Id;
                        continue;
                    }
                    // A DefaultValue declared on the property wins; the column's SQL default is
                    // used only when that is null.
                    dataContainer[column.Name] = uniqueKeyResourceDefinition.DefaultValue ??
                                           mandant.GetSqlDefaultValueParsed(column.BaseTableName, column.Name,
                                                                        column.DataType);

                }
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (var childResource in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                    {
                        var parentToChildKeyDictionary = resourceDataSource.ChildResourcesParentToChildFields
                            [childResource.Name];

                        var parentToChildKeyValue = parentToChildKeyDictionary.ToDictionary(parentKey => parentKey,
                            parentKey => dataContainer.GetValue<object>(parentKey));

                        // additional resource
                        var additionalResourceName = childResource.Name.Replace("--list", "");
                        // Each child list is filled with a one-container template from
                        // ResolveChildTemplate, named without the "--list" suffix.
                        dataContainer.FillChild(additionalResourceName,
                            ResolveChildTemplate(additionalResourceName, resourceDefinitions));
                    }
                }

                // A new random GUID each call, so no two template responses share a version stamp.
                dataContainer.VersionStamp = Guid.NewGuid().ToString();

                // The status is set to 200 OK explicitly after the container response is created.
                var response = CreateContainerResponse(dataContainer, true);
                response.ResponseContext.StatusCode = System.Net.HttpStatusCode.OK;
                return response;
            }
            catch (Exception exp)
            {
                DevInternalLogger.LogError(exp.ToString());
                return SDataResponse.CreateErrorResponse(exp);
            }
        }

        /// <summary>
        /// Description:
        /// - Resolves additional child resources based on pre-defined parent <-> child relation
        /// Structure for defining parent <-> child defintion "Table1-list" <-> ["FIELD_ON_REFERENCE_FOR_CHILD1","FIELD_ON_REFERENCE_FOR_CHILD2"]
        /// </summary>
        /// <param name="childResourceName"></param>
        /// <param name="resourceDefinitions"></param>
        /// <returns></returns>
        public DataContainerSet ResolveChildTemplate(string childResourceName, ResourceDefinitionCollection resourceDefinitions)
        {
            // Builds the same kind of one-row template as GetTemplate for a child resource.
            // Failures are thrown, not returned, and end in GetTemplate's catch.
            var dataSet = new GenericRowSet();
            var provider = new GenericRowSetAdapter(
                Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);

            var childResourceDefinition =
                resourceDefinitions.TryGetByPluralName(childResourceName);

            var resourceDataSource = SingletonBase<GenericCustomResourceTrackingFactory>.Instance.ResourceDataSource(
                childResourceName,
                GetType().Assembly.GetName().Name);
            // Throws, and the error response is produced by the calling method's catch.
            if (resourceDataSource == null)
                throw new Exception("No datasource definition found!");
            if (string.IsNullOrEmpty(resourceDataSource.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // The same table or sub-select choice as elsewhere, with TOP(0) so only column
            // metadata is read.
            var query = resourceDataSource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3
                ? string.Format("Select Top(0) * from ({0}) as Datasource",
                    resourceDataSource.ResourceDataSourceQueryOrTable)
                : string.Format("Select Top(0) * from {0} as Datasource",
                    resourceDataSource.ResourceDataSourceQueryOrTable);
            provider.Fill(dataSet, query);
            var dataContainer = new DataContainer();
            for (var i = 0; i < dataSet.Columns.Count; i++)
            {
                var column = dataSet.Columns[i];
                // Unique-key columns build KeyValue as in GetTemplate, with Mandant taking the
                // tenant id. There is no read-only filter here, and columns without a matching
                // property are not skipped.
                if (
                   childResourceDefinition.Properties.FirstOrDefault(
                       r =>
                           r.Name == column.Name &&
                           r.IsUniqueKey) !=
                   null)
                {
                    var selectorValue = column.Name.ToLower() == "mandant" ? (object)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.Id : (object)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.GetSqlDefaultValueParsed(column.BaseTableName, column.Name, column.DataType);
                    dataContainer.KeyValue += column.Name + ":=" + Convert.ToString(selectorValue) + ";";
                }
                // Every column, including Mandant, gets its SQL default. Property DefaultValue and
                // the tenant id are not used for values here.
                dataContainer[column.Name] = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.GetSqlDefaultValueParsed(column.BaseTableName, column.Name, column.DataType);
            }
            // The result always holds exactly one container.
            return new DataContainerSet { dataContainer };
        }

        /// <summary>
        /// Description:
        /// - Resolves additional child resources based on pre-defined parent <-> child relation
        /// Structure for defining parent <-> child defintion "Table1-list" <-> ["FIELD_ON_REFERENCE_FOR_CHILD1","FIELD_ON_REFERENCE_FOR_CHILD2"]
        /// </summary>
        /// <param name="childResourceName"></param>
        /// <param name="parentToChildKeyValue"></param>
        /// <param name="resourceDefinitions"></param>
        /// <returns></returns>
        public DataContainerSet ResolveChild(string childResourceName,
            Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            // Loads one parent row's child rows by equality on the shared key fields. Exceptions
            // propagate to the catch of GetItem or GetList.
            var mandant = Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant;
            var genericRowSet = new GenericRowSet();
            var provider = new GenericRowSetAdapter(
                Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
            var sqlStatementSqlStringBuilder =
                new SqlStatementSqlStringBuilder(new MsSql2005Dialect());

            var statement = new SqlSelectStatement();
            // Child queries always select every column; the parent request's $select does not
            // apply to them.
            statement.SelectAll();

            var childResourceDefinition =
                resourceDefinitions.TryGetByPluralName(childResourceName);

            var resourceDataSource = SingletonBase<GenericCustomResourceTrackingFactory>.Instance.ResourceDataSource(
                childResourceName,
                GetType().Assembly.GetName().Name);
            if (resourceDataSource == null)
                throw new Exception("No datasource definition found!");
            if (string.IsNullOrEmpty(resourceDataSource.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // The same space-count rule decides between table and sub-select, with alias q.
            if (resourceDataSource.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                statement.FromFragment = FromFragment.SubSelectQuery(resourceDataSource.ResourceDataSourceQueryOrTable,
                    "q");
            else
                statement.FromFragment = FromFragment.Table(resourceDataSource.ResourceDataSourceQueryOrTable);

            //restriction based on parent to child key resources
            var childResourceRestriction = new RestrictionCriteria(true);
            // Adds one equality restriction per parent key, e.g. {Id: 7, Mandant: 1} gives Id = 7
            // and Mandant = 1 on the child source.
            foreach (var keyValue in parentToChildKeyValue)
            {
                childResourceRestriction.Add(
                    new FieldExpression(keyValue.Key).Eq(new LiteralExpression(keyValue.Value)));
            }
            // No tenant restriction is added beyond what the parent keys carry. The SQL is
            // rendered and run without the validator or the placeholder replacement used by
            // GetItem and GetList.
            statement.WhereFragment = childResourceRestriction;

            var query = sqlStatementSqlStringBuilder.GetSqlString(statement);
            provider.Fill(genericRowSet, query);

            // Rows are mapped through the child's own definition, found by plural name, not the
            // parent's.
            return genericRowSet.ToDataContainerSet(childResourceDefinition);
        }

        /// <summary>
        /// Returns false for null or empty names, and otherwise matches property names ignoring
        /// case, e.g. "mandant" matches "Mandant". Select, sort and the tenant check use it;
        /// selector and template lookups compare names exactly instead.
        /// </summary>
        private static bool IsResourceProperty(ResourceDefinition resourceDefinition, string name)
        {
            return !string.IsNullOrEmpty(name) &&
                   resourceDefinition.Properties.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
