/*
 * Serves SData reads, creates, updates and templates for generic resources by turning requests
 * into SQL against a data source, a table name or query text that GenericResourceFactory supplies
 * per resource. The read methods build a SqlSelectStatement from that source, a Mandant
 * restriction, selector keys and query parameters, validate its WHERE part, fill a row set and can
 * attach child lists through ResolveChild. Update and Create run a zero-row query to learn the
 * columns and their base tables, write one UPDATE or INSERT per base table, then read the row back
 * by its keys. Failures are logged and returned as error responses.
 */
using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.SData.Url;

namespace VelbeRo.OL.SData.SageCRMIntegration.ResourceHandler
{
    using Sagede.Shared.SData.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;
    using Sagede.ApplicationServer.OfficeLine;
    using Helper;
    using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;
    using VelbeRo.OL.SData.SageCRMIntegration.Helper.Factories;
    using VelbeRo.OL.SData.Shared.Validator;
    using VelbeRo.OL.SData.SageCRMIntegration.ResourceController;
    using Sagede.Core.Data;
    using Sagede.Core.Expressions;
    using Sagede.Core.Tools;
    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Engine;
    using Sagede.Shared.Data.Expressions;
    using Sagede.Shared.Data.Provider.MsSql;
    using Sagede.Shared.SData;
    using Sagede.Shared.SData.Schema;
    using Sagede.Shared.ServiceModel;
    using FieldExpression = Sagede.Core.Expressions.FieldExpression;
    using LiteralExpression = Sagede.Core.Expressions.LiteralExpression;

    /// <summary>
    /// Holds no state of its own: the data methods read ServiceContext.Current.Mandant on each call
    /// for the connection and the Mandant Id. They find the SQL source through
    /// GenericResourceFactory rather than through fixed entity classes, so a new resource needs
    /// only a data source definition and a matching resource definition.
    /// </summary>
    public class VelbeRoSDataGenericResourceHandler : Sagede.Shared.SData.SDataResourceHandler
    {
        /// <summary>
        /// Answers a single-resource URL. The row is found by the keys in the URL's resource
        /// selector plus a Mandant restriction and the where expression. The result goes out as a
        /// container set, so zero or several matching rows pass through unchanged. Unlike the list
        /// methods, no count query is run and no paging information is set.
        /// </summary>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                // Read once and used for the Mandant restriction below; the adapter line reaches
                // the same Mandant again through the fully qualified ServiceContext.
                Mandant mandant = ServiceContext.Current.Mandant;

                // The adapter executes SQL on the Mandant's main device and copies the result into
                // rowSet; nothing runs until Fill is called near the end of the method.
                var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
                var rowSet = new GenericRowSet();

                var sqlStatementBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
                var selectStatement = new SqlSelectStatement();

                // With $select present, the listed names are passed to Select as given and become
                // the column list; without it the statement selects every column.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    selectStatement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    selectStatement.SelectAll();
                }

                // The contract and dataset from the URL pick the schema, and the collection
                // segment is matched against plural names. In the read paths the definition's Name
                // keys the data source lookup; Update and Create look up by PluralName instead.
                var resourceDefinitions = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourceDefinition = resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var resourceDefinitionName = resourceDefinition.Name;

                // A missing or empty data source ends the request with an error response before
                // any SQL is built or executed.
                var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinitionName);
                if (resDefinition == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));

                if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // CharOccurence is asked about spaces with a limit of 3; a result of 3 or more
                // makes the source text a sub-select aliased q, anything less makes it a plain
                // table name for FromFragment.Table.
                if (resDefinition.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    selectStatement.FromFragment = FromFragment.SubSelectQuery(resDefinition.ResourceDataSourceQueryOrTable, "q");
                else
                    selectStatement.FromFragment = FromFragment.Table(resDefinition.ResourceDataSourceQueryOrTable);


                // Collects the restrictions added below; the whole collection becomes the
                // statement's WHERE fragment once all selector pieces have been parsed.
                var whereFragment = new RestrictionCriteria(true);

                try
                {
                    // The Mandant filter is added only when the resource exposes a property named
                    // exactly Mandant. If a query-string where expression exists, it is joined
                    // with the Mandant equality in one LogicalAndExpression, so a row must satisfy
                    // both. Without a Mandant property, this method does not add the where
                    // expression.
                    if (resourceDefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression res = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            whereFragment.Add(res);
                        }
                        else
                        {
                            whereFragment.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }

                    // Trace for a selector 'Nr:=1000;Typ:=A': the leading and trailing quotes are
                    // trimmed, giving Nr:=1000;Typ:=A, and splitting on semicolons yields Nr:=1000
                    // and Typ:=A. Empty pieces from doubled or trailing semicolons are dropped by
                    // RemoveEmptyEntries.
                    foreach (var keyvalueList in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrEmpty(keyvalueList))
                        {
                            // A piece holding := is an equality on one property; any other piece
                            // is treated as expression text.
                            if (keyvalueList.Contains(":="))
                            {
                                var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                                // A key that is not a property of the resource is skipped without
                                // error. Because empty entries are removed, a piece such as Nr:=
                                // leaves one element, and reading keyvalue[1] throws; the catch
                                // below turns that into an error response. The value is compared
                                // as a string literal, and text after a second := is ignored.
                                if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                {
                                    whereFragment.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                                }
                            }
                            else
                            {
                                // Expression text is parsed by ExpressionTreeBuilder; a parse
                                // failure throws and is reported through the catch below.
                                var readExpression = new ExpressionTreeBuilder().Build(keyvalueList);
                                IRestrictionExpression res = new LogicalAndExpression(readExpression);
                                whereFragment.Add(res);
                            }
                        }
                    }

                    // Assigned only after every selector piece has been processed; on a failure
                    // the method returns before the statement is used.
                    selectStatement.WhereFragment = whereFragment;
                }
                catch (Exception ex)
                {
                    // Parsing failures stop the request here: the full exception text is logged
                    // and a response is built from the exception, so no SQL reaches the database.
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                try
                {
                    var dialect = new MsSql2005Dialect();
                    // The WHERE expression alone is rendered to SQL for the MsSql2005 dialect and
                    // checked before the full statement is built. The result carries a validity
                    // flag, an error message, the SQL produced and the underlying exception.
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(selectStatement.WhereFragment.Expression, dialect, null);
                    if (validationResult.IsValid == false)
                    {
                        // The log entry joins the message, the SQL that was checked and the inner
                        // exception, separated by line breaks.
                        DevInternalLogger.LogError((validationResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + validationResult.SqlResult + "\r\n" + validationResult.InternalException));
                        var errResp = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        // A response without diagnoses is returned unchanged, since there is no
                        // message to extend.
                        if (!errResp.Diagnoses.Items.Any())
                        {
                            return errResp;
                        }
                        var fDiag = errResp.Diagnoses.Items.FirstOrDefault();
                        // Only the first diagnosis gets the rendered SQL appended, which shows the
                        // client the WHERE text that failed.
                        if (fDiag != null) fDiag.Message += "\r\n Current result: " + validationResult.SqlResult;
                        return errResp;
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers exceptions thrown by the validator itself, as distinct
                    // from an invalid result, which is handled above.
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                // orderBy is a comma-separated list; each entry may end in asc or desc, matched
                // without regard to case and requiring a space before the word.
                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sorter = new Sagede.Core.Expressions.SortCriteria();
                    foreach (var orderByField in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        string fieldName;
                        short sortType = 0;
                        // Trace for orderBy 'Name DESC,Nr': the first entry ends with ' desc'
                        // ignoring case, so fieldName becomes Name and sortType 2; the second has
                        // no suffix, keeps sortType 0 and is trimmed to Nr. LastIndexOf cuts at
                        // the final occurrence, so 'My asc Col asc' yields the field 'My asc Col'.
                        if (orderByField.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 1;
                        }
                        else if (orderByField.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 2;
                        }
                        else
                        {
                            fieldName = orderByField;
                        }

                        var field = new Sagede.Core.Expressions.FieldExpression(fieldName.Trim());
                        // sortType 0, meaning no suffix, and sortType 1 both sort ascending; only
                        // 2 sorts descending.
                        if (sortType < 1 || sortType > 2)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 1)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 2)
                        {
                            sorter.AddDescending(field);
                        }
                    }

                    selectStatement.OrderBy(sorter);
                }
                // Paging is applied only when startIndex is zero or more and count is given; a
                // startIndex alone does not limit the rows.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
                    {
                        selectStatement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                    }

                }
                // The finished statement is rendered once and executed by Fill; this is the only
                // database round trip for the main rows.
                var sqlString = sqlStatementBuilder.GetSqlString(selectStatement);
                rowSetAdapter.Fill(rowSet, sqlString);

                // Rows are turned into data containers using the resource definition resolved from
                // the URL.
                var dataContainerSet = rowSet.ToDataContainerSet(resourceDefinition);

                // With include=$children, every resource property whose type name contains --list
                // is treated as a child collection and filled per row by a separate query.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        foreach (var childPropDef in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            // ChildResourcesParentToChildFields gives, per child property, the
                            // field names shared by parent and child; the same names are read from
                            // the parent row and used as child column names in ResolveChild.
                            var childrenMap = resDefinition.ChildResourcesParentToChildFields[childPropDef.Name];
                            // For a map holding Kto, a parent row with Kto 1000 yields the
                            // dictionary Kto to 1000, so the child query restricts Kto to 1000.
                            var parentToChildKeyValues = childrenMap.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey));
                            // The child resource is named by stripping --list from the property
                            // name, so Items--list becomes Items.
                            var childName = childPropDef.Name.Replace("--list", "");
                            dc.FillChild(childName, ResolveChild(childName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                var settings = new SerializationSettings(this.ContractDefinition, this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeSchemaInLinks, true);
                settings.SetOption(SerializationOptions.IncludeSDataNamespace, true);
                settings.SetOption(SerializationOptions.IncludeXsi10References, true);

                // The base class builds the response from the container set and the handler's
                // ResourceKindDefinition.
                return CreateContainerSetResponse(dataContainerSet, this.ResourceKindDefinition, true);
            }
            catch (Exception ex)
            {
                // The outer catch turns any other failure, such as a database error from Fill or
                // ResolveChild, into a logged error response.
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }

        }


        /// <summary>
        /// Answers a collection URL. It shares the read pipeline of GetItem but ignores the
        /// resource selector, applies the query-string where expression even without a Mandant
        /// property, and runs a second COUNT query so paging metadata can report the total number
        /// of matches.
        /// </summary>
        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                Mandant mandant = ServiceContext.Current.Mandant;

                var rowSet = new GenericRowSet();
                var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

                var sqlStatementBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
                var selectStatement = new SqlSelectStatement();


                // Stays 0 if the count query returns no row; paging info is then set only when the
                // client asked for a page size.
                long count = 0;


                // The raw where text is URL-decoded and written back into the parsed query
                // parameters, so later readers of Where see the decoded form; Name eq %27A%27
                // becomes Name eq 'A', and a plus sign becomes a space.
                var userSelect = HttpUtility.UrlDecode(request.RequestContext.ParsedUri.SDataQueryParameters.Where);
                request.RequestContext.ParsedUri.SDataQueryParameters.Where = userSelect;

                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    selectStatement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    selectStatement.SelectAll();
                }

                // Resolves the resource and its data source in the same way as GetItem, with the
                // same error responses for a missing or empty source.
                var resourceDefinitions = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourceDefinition = resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var resourceDefinitionName = resourceDefinition.Name;

                var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinitionName);
                if (resDefinition == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));

                if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // The space count chooses between sub-select and table in the same way here;
                // either form is later wrapped once more inside the COUNT query.
                if (resDefinition.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    selectStatement.FromFragment = FromFragment.SubSelectQuery(resDefinition.ResourceDataSourceQueryOrTable, "q");
                else
                    selectStatement.FromFragment = FromFragment.Table(resDefinition.ResourceDataSourceQueryOrTable);

                // No selector keys are read in this method, so the WHERE part comes only from
                // Mandant and the where expression.
                var whereFragment = new RestrictionCriteria(true);

                try
                {
                    if (resourceDefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression res = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            whereFragment.Add(res);
                        }
                        else
                        {
                            whereFragment.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }

                    // Fallback for resources without a Mandant property: the where expression is
                    // added on its own. If a Mandant restriction was added above, the fragment is
                    // not empty and this is skipped, since the expression already sits inside the
                    // combined AND.
                    if (whereFragment.IsEmpty && request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                    {
                        whereFragment.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                    }
                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                // Set after both restrictions have been collected; with neither present the
                // fragment stays empty.
                selectStatement.WhereFragment = whereFragment;

                try
                {
                    var dialect = new MsSql2005Dialect();
                    // The validator sees the same expression that later ends up in both the page
                    // query and the COUNT query, so one check covers both.
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(selectStatement.WhereFragment.Expression, dialect, null);
                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError((validationResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + validationResult.SqlResult + "\r\n" + validationResult.InternalException));
                        var errResp = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        if (!errResp.Diagnoses.Items.Any())
                        {
                            return errResp;
                        }
                        var fDiag = errResp.Diagnoses.Items.FirstOrDefault();
                        if (fDiag != null) fDiag.Message += "\r\n Current result: " + validationResult.SqlResult;
                        return errResp;
                    }

                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                // Built before OrderBy and Limit are applied, so the count covers every row that
                // passes the filter, not only the current page, and the derived table carries no
                // ORDER BY, which SQL Server rejects in a derived table without TOP or OFFSET.
                // Example: 250 matches with count 100 give a 100-row page and a total of 250.
                var countStatement = "Select Count(*) as Counter from (" + sqlStatementBuilder.GetSqlString(selectStatement) + " ) t";

                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sorter = new Sagede.Core.Expressions.SortCriteria();
                    // Same suffix parsing as in GetItem: 'Nr asc' sorts Nr ascending, and an entry
                    // without a suffix sorts ascending as well.
                    foreach (var orderByField in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        string fieldName;
                        short sortType = 0;
                        if (orderByField.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 1;
                        }
                        else if (orderByField.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 2;
                        }
                        else
                        {
                            fieldName = orderByField;
                        }

                        var field = new Sagede.Core.Expressions.FieldExpression(fieldName.Trim());
                        if (sortType < 1 || sortType > 2)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 1)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 2)
                        {
                            sorter.AddDescending(field);
                        }
                    }

                    selectStatement.OrderBy(sorter);
                }
                // Limit is applied after the COUNT text was captured, so it shapes only the page
                // query.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
                    {
                        selectStatement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                    }

                }
                // The page query runs first; the COUNT query runs afterwards on the same Mandant
                // connection through a data reader.
                var sqlString = sqlStatementBuilder.GetSqlString(selectStatement);
                rowSetAdapter.Fill(rowSet, sqlString);

                var dataContainerSet = rowSet.ToDataContainerSet(resourceDefinition);

                // Child lists are resolved per row with one query each, so a page of 100 rows with
                // 2 child properties issues 200 extra queries.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        foreach (var childPropDef in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            var childrenMap = resDefinition.ChildResourcesParentToChildFields[childPropDef.Name];
                            var parentToChildKeyValues = childrenMap.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey));
                            var childName = childPropDef.Name.Replace("--list", "");
                            dc.FillChild(childName, ResolveChild(childName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                // ExecuteReader runs the COUNT text directly on the generic connection; the using
                // block disposes the reader once the single value has been read.
                using (var reader = ((GenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).GenericConnection.ExecuteReader(countStatement, true))
                {
                    if (reader.Read())
                    {
                        // Counter is the alias given in the COUNT statement; the value is
                        // converted to long for the paging call.
                        count = Convert.ToInt64(reader.GetValue("Counter"));
                    }
                }

                // Paging info is attached when a page size was requested or at least one row
                // matched; an unpaged request with no matches gets none.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || count > 0)
                {
                    // startIndex is passed through, the page size is 0 when the client gave no
                    // count, and the total comes from the COUNT query, e.g. start 1, page 100,
                    // total 250.
                    dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (!(request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)) ? 0 : (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value, count);
                }

                // Schema references in links, the SData namespace and xsi references are switched
                // on for the serialized feed.
                var settings = new SerializationSettings(this.ContractDefinition, this.ResourceKindDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeSchemaInLinks, true);
                settings.SetOption(SerializationOptions.IncludeSDataNamespace, true);
                settings.SetOption(SerializationOptions.IncludeXsi10References, true);

                // This response takes the prepared settings directly, so the options set above
                // apply to the list output.
                return new SDataResourceContainerSetResponse(dataContainerSet, settings);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }



        /// <summary>
        /// Answers a single entry reached through a property path of a parent resource.
        /// resourceDefinition is the resource behind the property; its data source is queried with
        /// the Mandant restriction, the parent selector keys and the parameters of each property
        /// segment, all matched against that resource's properties. Paging information is set from
        /// a COUNT query.
        /// </summary>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            try
            {
                Mandant mandant = ServiceContext.Current.Mandant;

                var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
                var rowSet = new GenericRowSet();

                var sqlStatementBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
                var selectStatement = new SqlSelectStatement();

                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    selectStatement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    selectStatement.SelectAll();
                }

                var resourceDefinitions = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                // Only an alias of the passed definition; its Name keys the data source lookup.
                var childRResourceDefinition = resourceDefinition;
                var resourceDefinitionName = childRResourceDefinition.Name;

                var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinitionName);
                if (resDefinition == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));

                if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                if (resDefinition.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    selectStatement.FromFragment = FromFragment.SubSelectQuery(resDefinition.ResourceDataSourceQueryOrTable, "q");
                else
                    selectStatement.FromFragment = FromFragment.Table(resDefinition.ResourceDataSourceQueryOrTable);

                var whereFragment = new RestrictionCriteria(true);

                try
                {
                    // The Mandant check looks at the property's resource, not at the parent
                    // resource named in the URL.
                    if (resourceDefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression res = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            whereFragment.Add(res);
                        }
                        else
                        {
                            whereFragment.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }


                    // Parent selector keys restrict the property's rows only where the property's
                    // resource has a property of the same name; other keys are dropped silently.
                    foreach (var keyvalueList in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrEmpty(keyvalueList))
                        {
                            if (keyvalueList.Contains(":="))
                            {
                                var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                {
                                    whereFragment.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                                }
                            }
                            else
                            {
                                var readExpression = new ExpressionTreeBuilder().Build(keyvalueList);
                                IRestrictionExpression res = new LogicalAndExpression(readExpression);
                                whereFragment.Add(res);
                            }
                        }
                    }

                    // Each property segment's parameter is parsed exactly like the selector, so
                    // keys given on the property path add further equalities or expressions. When
                    // the selector and a segment name the same key, both equalities are added.
                    foreach (var segment in request.RequestContext.ParsedUri.PropertySegments)
                    {
                        foreach (var keyvalueList in segment.Parameter.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (!string.IsNullOrEmpty(keyvalueList))
                            {
                                if (keyvalueList.Contains(":="))
                                {
                                    var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                                    if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                    {
                                        whereFragment.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                                    }
                                }
                                else
                                {
                                    var readExpression = new ExpressionTreeBuilder().Build(keyvalueList);
                                    IRestrictionExpression res = new LogicalAndExpression(readExpression);
                                    whereFragment.Add(res);
                                }
                            }
                        }
                    }

                    selectStatement.WhereFragment = whereFragment;
                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                try
                {
                    var dialect = new MsSql2005Dialect();
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(selectStatement.WhereFragment.Expression, dialect, null);
                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError((validationResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + validationResult.SqlResult + "\r\n" + validationResult.InternalException));
                        var errResp = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        if (!errResp.Diagnoses.Items.Any())
                        {
                            return errResp;
                        }
                        var fDiag = errResp.Diagnoses.Items.FirstOrDefault();
                        if (fDiag != null) fDiag.Message += "\r\n Current result: " + validationResult.SqlResult;
                        return errResp;
                    }

                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                // Captured before sorting and paging, so the total counts all rows under the
                // property that pass the filter.
                var countStatement = "Select Count(*) as Counter from (" + sqlStatementBuilder.GetSqlString(selectStatement) + " ) t";

                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sorter = new Sagede.Core.Expressions.SortCriteria();
                    foreach (var orderByField in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        string fieldName;
                        short sortType = 0;
                        if (orderByField.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 1;
                        }
                        else if (orderByField.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 2;
                        }
                        else
                        {
                            fieldName = orderByField;
                        }

                        var field = new Sagede.Core.Expressions.FieldExpression(fieldName.Trim());
                        if (sortType < 1 || sortType > 2)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 1)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 2)
                        {
                            sorter.AddDescending(field);
                        }
                    }

                    selectStatement.OrderBy(sorter);
                }
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
                    {
                        selectStatement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                    }

                }
                var sqlString = sqlStatementBuilder.GetSqlString(selectStatement);
                rowSetAdapter.Fill(rowSet, sqlString);

                // Containers are shaped by the property's resource definition, and children below
                // it are resolved from that definition's --list properties.
                var dataContainerSet = rowSet.ToDataContainerSet(resourceDefinition);

                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        foreach (var childPropDef in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            var childrenMap = resDefinition.ChildResourcesParentToChildFields[childPropDef.Name];
                            var parentToChildKeyValues = childrenMap.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey));
                            var childName = childPropDef.Name.Replace("--list", "");
                            dc.FillChild(childName, ResolveChild(childName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                // Declared only now because it is needed only for paging; it stays 0 if the COUNT
                // query yields no row.
                long count = 0;

                using (var reader = ((GenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).GenericConnection.ExecuteReader(countStatement, true))
                {
                    if (reader.Read())
                    {
                        count = Convert.ToInt64(reader.GetValue("Counter"));
                    }
                }

                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || count > 0)
                {
                    dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (!(request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)) ? 0 : (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value, count);
                }

                var settings = new SerializationSettings(this.ContractDefinition, resourceDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeSchemaInLinks, true);
                settings.SetOption(SerializationOptions.IncludeSDataNamespace, true);
                settings.SetOption(SerializationOptions.IncludeXsi10References, true);

                // The response is created for the property's resource definition rather than the
                // handler's ResourceKindDefinition, so the output describes the child resource.
                return CreateContainerSetResponse(dataContainerSet, resourceDefinition, true);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Answers a collection under a property path. It combines the list rules, the where
        /// expression with its Mandant fallback and a COUNT for paging, with the parent selector
        /// keys, but does not read property segment parameters as GetPropertyItem does.
        /// </summary>
        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            try
            {
                Mandant mandant = ServiceContext.Current.Mandant;

                var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice);
                var rowSet = new GenericRowSet();

                var sqlStatementBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
                var selectStatement = new SqlSelectStatement();

                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    selectStatement.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    selectStatement.SelectAll();
                }

                var resourceDefinitions = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var childRResourceDefinition = resourceDefinition;
                var resourceDefinitionName = childRResourceDefinition.Name;

                var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinitionName);
                if (resDefinition == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));

                if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                if (resDefinition.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    selectStatement.FromFragment = FromFragment.SubSelectQuery(resDefinition.ResourceDataSourceQueryOrTable, "q");
                else
                    selectStatement.FromFragment = FromFragment.Table(resDefinition.ResourceDataSourceQueryOrTable);

                var whereFragment = new RestrictionCriteria(true);

                try
                {
                    if (resourceDefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            IRestrictionExpression res = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            whereFragment.Add(res);
                        }
                        else
                        {
                            whereFragment.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }

                    // When the property's resource has no Mandant property, the where expression
                    // stands on its own; selector keys are added afterwards in either case.
                    if (whereFragment.IsEmpty && request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                    {
                        whereFragment.Add(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                    }


                    // Selector pieces are added next to the where expression: for a selector
                    // 'Kto:=1000', a property resource with a Kto property gets the extra
                    // restriction Kto equal to 1000; otherwise the piece is ignored.
                    foreach (var keyvalueList in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrEmpty(keyvalueList))
                        {
                            if (keyvalueList.Contains(":="))
                            {
                                var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                                {
                                    whereFragment.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                                }
                            }
                            else
                            {
                                var readExpression = new ExpressionTreeBuilder().Build(keyvalueList);
                                IRestrictionExpression res = new LogicalAndExpression(readExpression);
                                whereFragment.Add(res);
                            }
                        }
                    }

                    selectStatement.WhereFragment = whereFragment;
                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                try
                {
                    var dialect = new MsSql2005Dialect();
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(selectStatement.WhereFragment.Expression, dialect, null);
                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError((validationResult.ErrorMessage + " \r\n The validated sql expresssion: \r\n" + validationResult.SqlResult + "\r\n" + validationResult.InternalException));
                        var errResp = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        if (!errResp.Diagnoses.Items.Any())
                        {
                            return errResp;
                        }
                        var fDiag = errResp.Diagnoses.Items.FirstOrDefault();
                        if (fDiag != null) fDiag.Message += "\r\n Current result: " + validationResult.SqlResult;
                        return errResp;
                    }

                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogError(ex.ToString());
                    return SDataResponse.CreateErrorResponse(ex);
                }

                // The total is computed from the same statement, so it reflects the selector keys
                // as well as the where expression.
                var countStatement = "Select Count(*) as Counter from (" + sqlStatementBuilder.GetSqlString(selectStatement) + " ) t";

                if (!string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy))
                {
                    var sorter = new Sagede.Core.Expressions.SortCriteria();
                    foreach (var orderByField in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        string fieldName;
                        short sortType = 0;
                        if (orderByField.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 1;
                        }
                        else if (orderByField.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldName = orderByField.Substring(0, orderByField.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
                            sortType = 2;
                        }
                        else
                        {
                            fieldName = orderByField;
                        }

                        var field = new Sagede.Core.Expressions.FieldExpression(fieldName.Trim());
                        if (sortType < 1 || sortType > 2)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 1)
                        {
                            sorter.AddAscending(field);
                        }
                        else if (sortType == 2)
                        {
                            sorter.AddDescending(field);
                        }
                    }

                    selectStatement.OrderBy(sorter);
                }
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
                    {
                        selectStatement.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                    }

                }
                var sqlString = sqlStatementBuilder.GetSqlString(selectStatement);
                rowSetAdapter.Fill(rowSet, sqlString);

                var dataContainerSet = rowSet.ToDataContainerSet(resourceDefinition);

                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        foreach (var childPropDef in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                        {
                            var childrenMap = resDefinition.ChildResourcesParentToChildFields[childPropDef.Name];
                            var parentToChildKeyValues = childrenMap.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey));
                            var childName = childPropDef.Name.Replace("--list", "");
                            dc.FillChild(childName, ResolveChild(childName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                long count = 0;

                using (var reader = ((GenericDevice)Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice).GenericConnection.ExecuteReader(countStatement, true))
                {
                    if (reader.Read())
                    {
                        count = Convert.ToInt64(reader.GetValue("Counter"));
                    }
                }

                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || count > 0)
                {
                    dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (!(request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)) ? 0 : (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value, count);
                }

                var settings = new SerializationSettings(this.ContractDefinition, resourceDefinition, request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeSchemaInLinks, true);
                settings.SetOption(SerializationOptions.IncludeSDataNamespace, true);
                settings.SetOption(SerializationOptions.IncludeXsi10References, true);

                return CreateContainerSetResponse(dataContainerSet, resourceDefinition, true);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Handles PUT for a resource or for a resource reached through a property. It collects key
        /// values from the URL and payload, learns the base tables behind the data source, runs one
        /// UPDATE per base table inside one transaction, commits, reads the row back and then
        /// updates child lists from the payload through UpdateChild.
        /// </summary>
        protected override SDataResponse Update(SDataRequest request)
        {
            Mandant mandant = ServiceContext.Current.Mandant;
            // Receives only column metadata from the zero-row query below.
            var resultTable = new GenericRowSet();

            var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            try
            {
                // A resource kind named InvalidateSchema returns the schema invalidation response
                // without reading the payload or touching data.
                if (StringHelper.AreEqual(ResourceKindDefinition.Name, "InvalidateSchema"))
                {
                    return SDataHelpers.CreateSchemaInvalidateResponse();
                }

                var contractDefinition = ContractDefinition;
                var uri = request.RequestContext.ParsedUri;

                // Only property, resource and resource-collection URLs are accepted; other URL
                // types get an error response.
                if (uri.UrlType != SDataUrlType.Property && uri.UrlType != SDataUrlType.Resource && uri.UrlType != SDataUrlType.ResourceCollection)
                {
                    return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supported: property, resource, resourcecollection "));
                }

                var isPropertyContent = (uri.UrlType == SDataUrlType.Property);
                // Property URLs read the payload as a property container, other URLs as a plain
                // DataContainer; both use GetSettings, which picks the resource definition
                // matching the URL type.
                var dataContainer = isPropertyContent ? request.GetContentAsDataContainerProperty(this.GetSettings()) : request.GetContentAsDataContainer<DataContainer>(this.GetSettings());
                // For a property URL the first property segment's text is the plural name of the
                // resource being written; otherwise the handler's own resource kind is used.
                var resourcePluralName = isPropertyContent ? base.Request.RequestContext.ParsedUri.PropertySegments[0].Text : string.Empty;
                var resourceDefinition = isPropertyContent ? base.ContractDefinition.ResourceDefinitions.TryGetByPluralName(resourcePluralName) : this.ResourceKindDefinition;


                // The target must allow PUT; the error text names property or resource depending
                // on the URL.
                if (!resourceDefinition.CanPut)
                {
                    return isPropertyContent ? new SDataErrorResponse(new Exception("Property is not updateable!")) : new SDataErrorResponse(new Exception("Resource is not updateable!"));
                }

                // Here the data source is looked up by the definition's PluralName.
                var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinition.PluralName);
                if (resDefinition == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));

                if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                DataContainerSet resultDataSet = null;

                // Maps key property names to their values as text; these become the WHERE clause
                // of every UPDATE and of the final read.
                var keyValues = new Dictionary<string, string>();

                // Selector pieces are split as in the read paths but without expression support:
                // each piece is taken as Key:=Value, and keys that are not properties of the
                // target are skipped.
                foreach (var keyvalueList in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrEmpty(keyvalueList))
                    {
                        var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                        {
                            // A key named mandant in any letter case takes the current Mandant's
                            // Id instead of the URL value. Dictionary.Add throws on a duplicate
                            // key, so naming the same key twice ends in an error response.
                            keyValues.Add(keyvalue[0], keyvalue[0].ToLower() == "mandant" ? mandant.Id.ToString() : keyvalue[1]);
                        }
                    }
                }

                // For property URLs with a parameter on the first segment, those keys are added as
                // well; a key already taken from the selector makes Add throw.
                if ((isPropertyContent) && (request.RequestContext.ParsedUri.PropertySegments[0].HasParameter))
                {
                    foreach (var keyvalueList in request.RequestContext.ParsedUri.PropertySegments[0].Parameter.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrEmpty(keyvalueList))
                        {
                            var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                            if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                            {
                                keyValues.Add(keyvalue[0], keyvalue[0].ToLower() == "mandant" ? mandant.Id.ToString() : keyvalue[1]);
                            }
                        }
                    }
                }


                // Tracks whether an open transaction still needs a rollback in the catch below.
                var transactionStarted = false;
                try
                {

                    // Unique-key properties not yet supplied by the URL are taken from the
                    // payload. Except removes the names already in keyValues, and a mandant key is
                    // filled from the context rather than from the payload.
                    foreach (var prop in resourceDefinition.Properties.Where(p => p.IsUniqueKey == true).Select(p => p.Name).ToList().Except(keyValues.Keys))
                    {
                        if (prop.ToLower() == "mandant")
                        {
                            keyValues.Add("Mandant", mandant.Id.ToString());
                            continue;
                        }

                        // A key absent from the payload, or holding only whitespace, aborts with
                        // DataMissingPrimaryKeyException before any SQL is sent.
                        if (!dataContainer.ContainsField(prop))
                            throw new DataMissingPrimaryKeyException(string.Format("Mandatory unique field '{0}' not found in payload!", prop));

                        var value = dataContainer.GetValue<object>(prop).ToString();
                        if (string.IsNullOrWhiteSpace(value))
                            throw new DataMissingPrimaryKeyException(string.Format("Mandatory unique field '{0}' not found!", prop));

                        keyValues.Add(prop, value);
                    }

                    // parameters starts with the key values, each named Key plus the property
                    // name, and later receives the SET values named after their columns. The
                    // prefix keeps a key parameter and a same-named column parameter apart in the
                    // one list handed to every command.
                    var parameters = new List<ParameterFieldValueTypeItem>();
                    StringBuilder keyClauseKeys = new StringBuilder();
                    foreach (var item in keyValues)
                    {
                        if (keyClauseKeys.Length > 0)
                            keyClauseKeys.Append("And ");

                        // Key values are typed from the property: strings stay text, booleans
                        // become Int16 -1 for true or 0 for false, and other basic types use their
                        // SystemType. Convert.ToBoolean on text accepts only True or False,
                        // ignoring case.
                        if (resourceDefinition.Properties[item.Key].Type == Sagede.Shared.SData.Schema.BasicType.BasicStringType)
                        {
                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = typeof(string) });
                        }
                        else if (resourceDefinition.Properties[item.Key].Type == Sagede.Shared.SData.Schema.BasicType.BasicBooleanType)
                        {
                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = Convert.ToBoolean(item.Value) ? -1 : 0, ValueType = typeof(Int16) });
                        }
                        else
                        {
                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[item.Key].Type).SystemType });
                        }

                        // For keys Kto and Mandant the clause reads Kto = @KeyKto And Mandant =
                        // @KeyMandant, each term ending with a space.
                        keyClauseKeys.AppendFormat("{0} = @Key{1} ", item.Key, item.Key);
                    }

                    var commandGetDataSet = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                    // Top(0) with the key clause returns no rows; what matters is the column
                    // metadata, including each column's base table, type and maximum length. The
                    // data source text is wrapped as a derived table named Datasource.
                    commandGetDataSet.CommandText = string.Format("Select Top(0) * from ({0}) as Datasource Where {1}", resDefinition.ResourceDataSourceQueryOrTable, keyClauseKeys);
                    commandGetDataSet.AppendInParameterWithParameterValues(parameters);

                    rowSetAdapter.Fill(resultTable, commandGetDataSet);

                    // Columns are grouped by base table; computed columns without a base table are
                    // left out, so they are never written.
                    var groupTableFilter = resultTable.Columns.Where(tablefilter => !string.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName);

                    ((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
                    transactionStarted = true;
                    // The transaction is opened just before this loop and one UPDATE per base
                    // table runs inside it, so a failure in any table undoes the earlier ones.
                    foreach (var baseGroup in groupTableFilter)
                    {
                        var resultColumns = baseGroup.ToList();

                        StringBuilder query = new StringBuilder();

                        StringBuilder columnKeyFields = new StringBuilder();

                        // Payload fields drive the SET list; a field enters the statement only if
                        // it is a column of the current base table, writable and not a key.
                        foreach (var fieldname in dataContainer.FieldNames)
                        {
                            // Column names are matched with case-sensitive Equals, so payload
                            // field names must match the column name exactly.
                            var singleResultColumn = resultColumns.FirstOrDefault(c => c.Name.Equals(fieldname));
                            if (singleResultColumn == null) continue;
                            // Keys belong to the WHERE clause, never to SET, so this path does not
                            // change the identity of the row.
                            if (!resourceDefinition.Properties[fieldname].CanPut || resourceDefinition.Properties[fieldname].IsUniqueKey) continue;


                            // String properties are sent as text after a length check against the
                            // column.
                            if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicStringType)
                            {
                                if (singleResultColumn.DataType == typeof(Guid))
                                {
                                    // A Guid column gets MaxLength set to 36, the length of a
                                    // Guid's default string form, so the check below accepts a
                                    // textual Guid.
                                    singleResultColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                // Example: with MaxLength 10, an 11-character value throws here;
                                // the transaction is already open, so the outer catch rolls it
                                // back.
                                if (dataContainer[fieldname] != null && dataContainer[fieldname].ToString().Length > singleResultColumn.MaxLength)
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, singleResultColumn.MaxLength));

                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(string) });

                            }
                            else if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicDateTimeType)
                            {
                                // Date values are passed as DateTime parameters without conversion
                                // here.
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(DateTime) });
                            }
                            else if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicBooleanType)
                            {
                                // Null stays null so the column can be cleared; any other value
                                // becomes -1 for true or 0 for false as Int16.
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname] == null) ? dataContainer[fieldname] : (Convert.ToBoolean(dataContainer[fieldname]) ? -1 : 0), ValueType = typeof(Int16) });
                            }
                            else if (singleResultColumn.DataType == typeof(byte) && resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicInt32Type)
                            {
                                // Int32 properties stored in a byte column, like the remaining
                                // types, are sent with the column's own DataType.
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname]), ValueType = singleResultColumn.DataType });
                            }
                            else
                            {
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname]), ValueType = singleResultColumn.DataType });
                            }


                            // Example: fields Name and Ort produce Name = @Name , Ort = @Ort as
                            // the SET list.
                            if (columnKeyFields.Length > 0)
                                columnKeyFields.Append(", ");

                            columnKeyFields.AppendFormat("{0} = @{1} ", singleResultColumn.Name, singleResultColumn.Name);
                        }

                        // A base table with no writable payload field gets no statement.
                        if (columnKeyFields.Length == 0)
                            continue;


                        //Update Command (UPDATE)
                        query.AppendFormat("UPDATE {0} set {1} ", baseGroup.Key, columnKeyFields);
                        // The same key clause ends every UPDATE, so key columns must exist under
                        // those names in each base table that is written.
                        query.AppendFormat("Where {0} ", keyClauseKeys);

                        try
                        {

                            // Each UPDATE gets a fresh command with sequential access and the
                            // enhanced timeout; it receives the whole parameter list gathered so
                            // far, including SET values from earlier base tables.
                            var commandInsertAutoNumberValues = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                            commandInsertAutoNumberValues.Behaviour = GenericCommandBehaviour.SequentialAccess;
                            commandInsertAutoNumberValues.UseEnhancedTimeout = true;
                            commandInsertAutoNumberValues.CommandText = query.ToString();
                            commandInsertAutoNumberValues.AppendInParameterWithParameterValues(parameters);

                            commandInsertAutoNumberValues.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                            // Rolled back here and the flag cleared, so the outer catch rethrows
                            // without a second rollback.
                            transactionStarted = false;
                            throw;
                        }
                    }

                    ((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
                    // Cleared after the commit; a failure while re-reading or updating children no
                    // longer rolls anything back.
                    transactionStarted = false;

                    var commandGetResult = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                    // The row is read back through the data source with the same key clause and
                    // parameters, so the response shows the values as stored, including those the
                    // source query computes.
                    commandGetResult.CommandText = string.Format("Select * from ({0}) as Datasource Where {1}", resDefinition.ResourceDataSourceQueryOrTable, keyClauseKeys);
                    commandGetResult.AppendInParameterWithParameterValues(parameters);

                    var resultSelectRowSet = new GenericRowSet();
                    rowSetAdapter.Fill(resultSelectRowSet, commandGetResult);

                    // The read-back rows become the response set; children are then attached to
                    // these containers.
                    resultDataSet = resultSelectRowSet.ToDataContainerSet(resourceDefinition);

                    // Child lists are updated only for resource URLs, not for property URLs.
                    if (!isPropertyContent)
                    {
                        var childInResource = resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                        foreach (DataContainer dc in resultDataSet)
                        {
                            foreach (var childPropDef in childInResource)
                            {
                                // Only child properties that allow PUT are processed.
                                if (childPropDef.CanPut)
                                {
                                    var childrenMap = resDefinition.ChildResourcesParentToChildFields[childPropDef.Name];
                                    // Parent values are turned into strings here because
                                    // UpdateChild takes its key values as text.
                                    var parentToChildKeyValues = childrenMap.ToDictionary(parentKey => parentKey, parentKey => dc.GetValue<object>(parentKey).ToString());
                                    var childName = childPropDef.Name.Replace("--list", "");
                                    // A payload without this child list leaves that child
                                    // untouched and the response without it.
                                    var childDataContainerList = dataContainer.GetChild<DataContainerSet>(childName);

                                    if (childDataContainerList != null)
                                    {
                                        // UpdateChild writes each child entry in its own
                                        // transaction after the parent's commit and returns the
                                        // re-read children, which become the child list on the
                                        // response container.
                                        dc.FillChild(childName, UpdateChild(childName, parentToChildKeyValues, contractDefinition.ResourceDefinitions, childDataContainerList));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rolls back only while a transaction is still open, then rethrows to the
                    // outer catch, which logs and builds the error response.
                    if (transactionStarted)
                        ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                    throw;
                }


                // The response is built from the re-read rows, not from the payload.
                return CreateContainerSetResponse(resultDataSet, true);
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }
        }

        /// <summary>
        /// Updates the entries of one child list. parentToChildKeyValues enters with the parent key
        /// fields and is extended per entry with the child's own unique keys; each entry is then
        /// written as the parent is in Update, one UPDATE per base table in its own transaction,
        /// and read back. Failures are thrown to the caller.
        /// </summary>
        private static DataContainerSet UpdateChild(string childResourceName, Dictionary<string, string> parentToChildKeyValues, ResourceDefinitionCollection resourceDefinitions, DataContainerSet dataChildSet)
        {
            Mandant mandant = ServiceContext.Current.Mandant;

            var resultTable = new GenericRowSet();

            var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            DataContainerSet resultSet = new DataContainerSet();


            // Both the child definition and its data source are found by the child name derived
            // from the --list property.
            var resourceDefinition = resourceDefinitions.TryGetByPluralName(childResourceName);

            // Exceptions here propagate into Update's catch. The parent's UPDATE is already
            // committed by then, so a child failure returns an error while the parent keeps its
            // new values.
            var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (resDefinition == null)
                throw new Exception("No datasource definition found!");

            if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // Unique keys the parent does not already supply must come from each child entry.
            var uniqueKeyNames = resourceDefinition.Properties.Where(p => p.IsUniqueKey == true).Select(p => p.Name).ToList().Except(parentToChildKeyValues.Keys).ToList();

            for (var dataChild = 0; dataChild < dataChildSet.Count; dataChild++)
            {
                // A null entry aborts with NullReferenceException naming dataChild.
                if (dataChildSet.GetItem(dataChild) == null)
                    throw new NullReferenceException(string.Format("UpdateChild: {0} is null", "dataChild"));

                // The loop runs over a copy, so removing names from uniqueKeyNames inside it is
                // allowed.
                foreach (var prop in uniqueKeyNames.ToList())
                {
                    // Mandant is added from the context once and its name removed from
                    // uniqueKeyNames, so later entries do not Add it again, which would throw on
                    // the duplicate key.
                    if (prop.ToLower() == "mandant")
                    {
                        parentToChildKeyValues.Add("Mandant", mandant.Id.ToString());
                        uniqueKeyNames.Remove(prop);
                        continue;
                    }

                    if (!dataChildSet.GetItem(dataChild).ContainsField(prop))
                        throw new DataMissingPrimaryKeyException(string.Format("Childrenpayload: Mandatory unique field '{0}' not found in payload!", prop));

                    var value = dataChildSet.GetItem(dataChild).GetValue<object>(prop).ToString();
                    if (string.IsNullOrWhiteSpace(value))
                        throw new DataMissingPrimaryKeyException(string.Format("Mandatory unique field '{0}' not found!", prop));

                    // The dictionary is shared by all entries, so each entry overwrites the
                    // previous entry's key values while the parent keys stay as given.
                    if (parentToChildKeyValues.ContainsKey(prop))
                    {
                        parentToChildKeyValues[prop] = value;
                    }
                    else
                    {
                        parentToChildKeyValues.Add(prop, value);
                    }

                }

                // Each child entry gets its own transaction; this flag plays the same role as in
                // Update.
                var transactionStarted = false;
                try
                {
                    var parameters = new List<ParameterFieldValueTypeItem>();

                    StringBuilder keyClauseKeys = new StringBuilder();
                    // Key clause and key parameters are rebuilt per entry from the updated
                    // dictionary, e.g. Kto = @KeyKto And Pos = @KeyPos for a parent key Kto and a
                    // child key Pos.
                    foreach (var item in parentToChildKeyValues)
                    {
                        if (keyClauseKeys.Length > 0)
                            keyClauseKeys.Append("And ");

                        if (resourceDefinition.Properties[item.Key].Type == Sagede.Shared.SData.Schema.BasicType.BasicStringType)
                        {
                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = typeof(string) });
                        }
                        else if (resourceDefinition.Properties[item.Key].Type == Sagede.Shared.SData.Schema.BasicType.BasicBooleanType)
                        {
                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = Convert.ToBoolean(item.Value) ? -1 : 0, ValueType = typeof(Int16) });
                        }
                        else
                        {
                            parameters.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[item.Key].Type).SystemType });
                        }

                        keyClauseKeys.AppendFormat("{0} = @Key{1} ", item.Key, item.Key);
                    }

                    // Metadata query as in Update, repeated per entry with that entry's key
                    // values.
                    var commandGetDataSet = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                    commandGetDataSet.CommandText = string.Format("Select Top(0) * from ({0}) as Datasource Where {1}",
                        resDefinition.ResourceDataSourceQueryOrTable, keyClauseKeys);
                    commandGetDataSet.AppendInParameterWithParameterValues(parameters);

                    rowSetAdapter.Fill(resultTable, commandGetDataSet);

                    // Grouping as in Update; each base table touched by this entry's writable
                    // fields gets one UPDATE.
                    var groupTableFilter = resultTable.Columns.Where(tablefilter => !string.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName);


                    ((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
                    transactionStarted = true;
                    foreach (var baseGroup in groupTableFilter)
                    {
                        var resultColumns = baseGroup.ToList();



                        StringBuilder query = new StringBuilder();

                        StringBuilder columnKeyFields = new StringBuilder();

                        // The entry's fields decide the SET list, with the same skip rules as for
                        // the parent.
                        foreach (var fieldname in dataChildSet.GetItem(dataChild).FieldNames)
                        {
                            var singleResultColumn = resultColumns.FirstOrDefault(c => c.Name.Equals(fieldname));
                            if (singleResultColumn == null) continue;
                            if (!resourceDefinition.Properties[fieldname].CanPut || resourceDefinition.Properties[fieldname].IsUniqueKey) continue;


                            if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicStringType)
                            {
                                if (singleResultColumn.DataType == typeof(Guid))
                                {
                                    singleResultColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                }

                                // Length check against the column, with the same 36-character
                                // allowance for Guid columns.
                                if (dataChildSet.GetItem(dataChild)[fieldname] != null && dataChildSet.GetItem(dataChild)[fieldname].ToString().Length > singleResultColumn.MaxLength)
                                    throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, singleResultColumn.MaxLength));

                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataChildSet.GetItem(dataChild)[fieldname], ValueType = typeof(string) });

                            }
                            else if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicDateTimeType)
                            {
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataChildSet.GetItem(dataChild)[fieldname], ValueType = typeof(DateTime) });
                            }
                            else if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicBooleanType)
                            {
                                // Booleans follow the parent rule: null stays null, otherwise -1
                                // or 0 as Int16.
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataChildSet.GetItem(dataChild)[fieldname] == null) ? dataChildSet.GetItem(dataChild)[fieldname] : (Convert.ToBoolean(dataChildSet.GetItem(dataChild)[fieldname]) ? -1 : 0), ValueType = typeof(Int16) });
                            }
                            else if (singleResultColumn.DataType == typeof(byte) && resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicInt32Type)
                            {
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataChildSet.GetItem(dataChild)[fieldname]), ValueType = singleResultColumn.DataType });
                            }
                            else
                            {
                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataChildSet.GetItem(dataChild)[fieldname]), ValueType = singleResultColumn.DataType });
                            }


                            if (columnKeyFields.Length > 0)
                                columnKeyFields.Append(", ");
                            columnKeyFields.AppendFormat("{0} = @{1} ", singleResultColumn.Name, singleResultColumn.Name);
                        }


                        // An entry that changes no column of this base table produces no UPDATE
                        // for it.
                        if (columnKeyFields.Length == 0)
                            continue;

                        //Update Command (UPDATE)
                        query.AppendFormat("UPDATE {0} set {1} ", baseGroup.Key, columnKeyFields);
                        query.AppendFormat("Where {0} ", keyClauseKeys);

                        try
                        {

                            var commandInsertAutoNumberValues = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                            commandInsertAutoNumberValues.Behaviour = GenericCommandBehaviour.SequentialAccess;
                            commandInsertAutoNumberValues.UseEnhancedTimeout = true;
                            commandInsertAutoNumberValues.CommandText = query.ToString();
                            commandInsertAutoNumberValues.AppendInParameterWithParameterValues(parameters);

                            commandInsertAutoNumberValues.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            ((GenericDevice)ServiceContext.Current.Mandant.MainDevice).GenericConnection.RollbackTransaction();
                            // The rollback uses the Mandant connection reached through
                            // ServiceContext rather than the local mandant variable; both name the
                            // current Mandant's main device.
                            transactionStarted = false;
                            throw;
                        }
                    }

                    ((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
                    // After the commit a failed read-back no longer triggers a rollback.
                    transactionStarted = false;

                    var commandGetResult = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                    // The entry is read back with its own key clause and the parameters gathered
                    // for this entry.
                    commandGetResult.CommandText = string.Format("Select * from ({0}) as Datasource Where {1}", resDefinition.ResourceDataSourceQueryOrTable, keyClauseKeys);
                    commandGetResult.AppendInParameterWithParameterValues(parameters);

                    var resultSelectRowSet = new GenericRowSet();
                    rowSetAdapter.Fill(resultSelectRowSet, commandGetResult);



                    // ToDataContainer yields one container from the read-back rows, appended in
                    // entry order.
                    resultSet.Add(resultSelectRowSet.ToDataContainer(resourceDefinition));
                }
                catch (Exception)
                {
                    if (transactionStarted)
                        ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                    throw;
                }

            }

            // Returns one re-read container per child entry, in payload order.
            return resultSet;
        }

        /// <summary>
        /// Handles POST. It learns the data source's base tables from a zero-row query and builds
        /// one INSERT per base table, filling keys from the Mandant, a Tan value, URL keys or the
        /// payload, and fetches identity values through SCOPE_IDENTITY. Alongside, it builds a
        /// WHERE clause and parameters used to read the new row back, and answers with status 201.
        /// </summary>
        protected override SDataResponse Create(SDataRequest request)
        {
            Mandant mandant = ServiceContext.Current.Mandant;
            var resultTable = new GenericRowSet();

            var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            try
            {
                // A resource kind named InvalidateSchema returns the schema invalidation response,
                // as in Update.
                if (StringHelper.AreEqual(ResourceKindDefinition.Name, "InvalidateSchema"))
                {
                    return SDataHelpers.CreateSchemaInvalidateResponse();
                }

                var uri = request.RequestContext.ParsedUri;


                if (uri.UrlType != SDataUrlType.Property && uri.UrlType != SDataUrlType.Resource && uri.UrlType != SDataUrlType.ResourceCollection)
                {
                    return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supporting: property, resource, resourcecollection "));
                }

                var isPropertyContent = (uri.UrlType == SDataUrlType.Property);
                var dataContainer = isPropertyContent ? request.GetContentAsDataContainerProperty(this.GetSettings()) : request.GetContentAsDataContainer<DataContainer>(this.GetSettings());
                var resourcePluralName = isPropertyContent ? base.Request.RequestContext.ParsedUri.PropertySegments[0].Text : string.Empty;
                var resourceDefinition = isPropertyContent ? base.ContractDefinition.ResourceDefinitions.TryGetByPluralName(resourcePluralName) : this.ResourceKindDefinition;

                // The target must allow POST; the error text names property or resource depending
                // on the URL.
                if (!resourceDefinition.CanPost)
                {
                    return isPropertyContent ? new SDataErrorResponse(new Exception("Property is not createable!")) : new SDataErrorResponse(new Exception("Resource is not createable!"));
                }

                var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinition.PluralName);
                if (resDefinition == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));

                if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                DataContainerSet resultDataSet = null;

                var keyValues = new Dictionary<string, string>();

                // Only property URLs read keys from the selector; their values later become column
                // values of the new row.
                if (isPropertyContent)
                {
                    foreach (var keyvalueList in request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrEmpty(keyvalueList))
                        {
                            var keyvalue = keyvalueList.Split(new string[] { ":=" }, System.StringSplitOptions.RemoveEmptyEntries);
                            if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) != null)
                            {
                                // Same Key:=Value parsing as in Update; a duplicate key makes Add
                                // throw.
                                keyValues.Add(keyvalue[0], keyvalue[1]);
                            }
                        }
                    }

                }

                try
                {
                    // parameters feeds only the final read-back query; each base table's INSERT
                    // uses its own parameterList.
                    var parameters = new List<ParameterFieldValueTypeItem>();
                    // Shared across base tables: once one identity column has been claimed, later
                    // tables add no further @NewAutoID condition.
                    var resultBuilderExecutedFields = false;
                    // Receives the identity value returned by an INSERT; it stays 0 when no table
                    // has an identity column.
                    var newAutoNumberValue = 0;
                    // Shared across base tables, so the read-back WHERE collects key conditions
                    // from every table written.
                    StringBuilder whereClauseKeys = new StringBuilder();

                    // Top(0) and 1=0 both keep data out of the result; only the column metadata of
                    // the data source is needed.
                    var sqlStatementGetDataSet = string.Format("Select Top(0) * from ({0}) as Datasource Where 1=0", resDefinition.ResourceDataSourceQueryOrTable);

                    rowSetAdapter.Fill(resultTable, sqlStatementGetDataSet);

                    // Columns with a base table are grouped by it; each group becomes one INSERT.
                    var groupTableFilter = resultTable.Columns.Where(tablefilter => !string.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName);

                    foreach (var baseGroup in groupTableFilter)
                    {
                        StringBuilder query = new StringBuilder();
                        StringBuilder columnFields = new StringBuilder();
                        StringBuilder columnValueFields = new StringBuilder();
                        // Both stay null when the table is unknown to the table info lookups,
                        // which switches to the fallback below.
                        ITableInfo tableParentInfo = null;
                        ITableInfo mainTable = null;
                        var parameterList = new List<ParameterFieldValueTypeItem>();
                        var noneIdentityColumns = new List<ColumnInfo>();
                        var isIdentityGroup = false;

                        var tableName = baseGroup.Key;
                        // The table KHKKontokorrent is handed to KontokorrentController, which
                        // returns the column list, the values list, the read-back WHERE part, its
                        // parameters and whether it owns an identity column; these replace the
                        // generic logic for that table.
                        if (tableName == "KHKKontokorrent")
                        {
                            var ctrl = new KontokorrentController(mandant);
                            var tResult =
                                ctrl.BuildQuery(dataContainer, resourceDefinition, keyValues);
                            // Without a result the whole request fails with an error response.
                            if (tResult == null)
                            {
                                throw new InvalidOperationException("Kein Result aus Kostenstellen/-träger Controller erhalten.");
                            }

                            whereClauseKeys.Append(tResult.QueryWhere);
                            columnFields.Append(tResult.FieldPart);
                            columnValueFields.Append(tResult.FieldPartValues);
                            // The controller's identity flag sets both the shared and the
                            // per-table flag, so SCOPE_IDENTITY is appended for this table when it
                            // reports one.
                            resultBuilderExecutedFields = tResult.IsOwningIdentityColumn;
                            isIdentityGroup = tResult.IsOwningIdentityColumn;
                            parameterList = tResult.ParameterValues;
                        }
                        else
                        {
                            try
                            {
                                // Two lookups: the main entity info supplies key, Mandant and Tan
                                // details, the schema provider's table info supplies the column
                                // list. A KeyNotFoundException from either is swallowed and leaves
                                // the unfilled one null.
                                mainTable =
                                    Sagede.OfficeLine.Data.Entities.Main.MainEntityTableInfo.Instance.GetTableInfo(
                                        baseGroup.Key);
                                tableParentInfo =
                                    ((GenericDevice)ServiceContext.Current.Mandant.MainDevice).SchemaInfoProvider
                                        .GetTableInfo(baseGroup.Key);
                            }
                            catch (KeyNotFoundException)
                            {
                            }


                            List<ColumnInfo> resultColumns = null;

                            // Fallback when either table info is absent: the columns of the
                            // metadata query are used, and every primary-key column that is not
                            // auto-increment is written first.
                            if (tableParentInfo == null || mainTable == null)
                            {
                                resultColumns = baseGroup.ToList();
                                foreach (var nullableCol in resultColumns)
                                {
                                    // Skips non-key and identity columns; identity columns get
                                    // their value from the database.
                                    if (nullableCol.IsPrimaryKey == false || nullableCol.IsAutoIncrement != false)
                                        continue;

                                    columnFields.Append(columnFields.Length == 0 ? "(" : ", ");
                                    columnValueFields.Append(columnValueFields.Length == 0 ? " Values(" : ", ");
                                    if (whereClauseKeys.Length > 0)
                                        whereClauseKeys.Append("and ");

                                    // A mandant key column takes the current Mandant's Id and is
                                    // added both to the INSERT parameters and to the read-back
                                    // WHERE.
                                    if (nullableCol.Name.ToLower().Equals("mandant"))
                                    {
                                        parameterList.Add(new ParameterFieldValueTypeItem
                                        {
                                            ParameterName = nullableCol.Name,
                                            Value = mandant.Id,
                                            ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[nullableCol.Name].Type).SystemType
                                        });
                                        columnFields.AppendFormat("{0}", nullableCol.Name);
                                        columnValueFields.AppendFormat("@{0}", nullableCol.Name);
                                        whereClauseKeys.AppendFormat("{0}=@{0} ", "Mandant");
                                        parameters.Add(new ParameterFieldValueTypeItem
                                        {
                                            ParameterName = nullableCol.Name,
                                            Value = mandant.Id,
                                            ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[nullableCol.Name].Type).SystemType
                                        });
                                    }
                                    else if (isPropertyContent && keyValues.ContainsKey(nullableCol.Name))
                                    {
                                        // For property URLs a key from the selector supplies the
                                        // value.
                                        string fieldValue;
                                        if (!keyValues.TryGetValue(nullableCol.Name, out fieldValue))
                                            throw new Exception("Getting property key value failed.");


                                        parameterList.Add(new ParameterFieldValueTypeItem
                                        {
                                            ParameterName = nullableCol.Name,
                                            Value = fieldValue,
                                            ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[nullableCol.Name].Type).SystemType
                                        });
                                        columnFields.AppendFormat("{0}", nullableCol.Name);
                                        columnValueFields.AppendFormat("@{0}", nullableCol.Name);
                                        whereClauseKeys.AppendFormat("{0}=@{0} ", nullableCol.Name);
                                        parameters.Add(new ParameterFieldValueTypeItem
                                        {
                                            ParameterName = nullableCol.Name,
                                            Value = fieldValue,
                                            ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[nullableCol.Name].Type).SystemType
                                        });

                                    }
                                    else
                                    {
                                        // Otherwise the key value comes from the payload field of
                                        // the same name.
                                        parameterList.Add(new ParameterFieldValueTypeItem
                                        {
                                            ParameterName = nullableCol.Name,
                                            Value = dataContainer[nullableCol.Name],
                                            ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[nullableCol.Name].Type).SystemType
                                        });
                                        columnFields.AppendFormat("{0}", nullableCol.Name);
                                        columnValueFields.AppendFormat("@{0}", nullableCol.Name);
                                        whereClauseKeys.AppendFormat("{0}=@{0} ", nullableCol.Name);
                                        parameters.Add(new ParameterFieldValueTypeItem
                                        {
                                            ParameterName = nullableCol.Name,
                                            Value = dataContainer[nullableCol.Name],
                                            ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[nullableCol.Name].Type).SystemType
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // Known table: the schema provider's columns drive the payload
                                // loop, and the main entity's primary-key columns seed
                                // noneIdentityColumns, the keys whose values later join the
                                // read-back WHERE.
                                resultColumns = tableParentInfo.Columns.ToList();
                                noneIdentityColumns.AddRange(mainTable.PrimaryKeyColumns.ToList());
                                // For tables with a Mandant column, Mandant comes first in the
                                // column list with the Id written as a literal into the VALUES
                                // part; a Mandant parameter is added only for the read-back query.
                                if (mainTable.SupportsMandantColumn)
                                {
                                    var columnMandantName = "Mandant";
                                    if (columnFields.Length == 0)
                                        columnFields.Append("(");
                                    columnFields.Append(columnMandantName);

                                    if (columnValueFields.Length == 0)
                                        columnValueFields.Append(" Values(");
                                    // Written inline, so Mandant Id 1 yields ' Values( 1'.
                                    columnValueFields.AppendFormat(" {0}", mandant.Id);
                                    whereClauseKeys.AppendFormat("{0}=@{0} ", "Mandant");
                                    parameters.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = columnMandantName,
                                        Value = mandant.Id,
                                        ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[columnMandantName].Type).SystemType
                                    });

                                    // Removed from the key list so the payload loop adds no second
                                    // Mandant condition.
                                    var currentPrimaryKey =
                                        noneIdentityColumns.FirstOrDefault(c => c.Name.ToLower() == "mandant");
                                    if (currentPrimaryKey != null)
                                        noneIdentityColumns.Remove(currentPrimaryKey);
                                }

                                // A Tan column receives a newly fetched number: with
                                // IsMandantInDependedTan it comes from the device with 0 as second
                                // argument, otherwise from the Mandant.
                                if (mainTable.SupportsTanColumn && mainTable.TanColumn != null)
                                {
                                    columnFields.Append(columnFields.Length == 0 ? "(" : ", ");
                                    columnValueFields.Append(columnValueFields.Length == 0 ? " Values(" : ", ");

                                    columnFields.AppendFormat("{0}", mainTable.TanColumn.Name);

                                    var tanValue = resDefinition.IsMandantInDependedTan ? mandant.MainDevice.GetTan(mainTable.Name, 0) : mandant.GetTan(mainTable.Name);
                                    // String Tan columns get the value in single quotes, others as
                                    // plain text, so 17 becomes '17' or 17.
                                    var fieldValueString = mainTable.TanColumn.DataType == typeof(string)
                                        ? string.Format("'{0}'", tanValue)
                                        : tanValue.ToString();
                                    columnValueFields.AppendFormat("{0}", fieldValueString);

                                    if (whereClauseKeys.Length > 0)
                                        whereClauseKeys.Append("and ");

                                    // The same value joins the read-back WHERE through a
                                    // parameter, and the column is removed from
                                    // noneIdentityColumns so the payload loop adds no second WHERE
                                    // condition for it.
                                    whereClauseKeys.AppendFormat("{0}=@{0} ", mainTable.TanColumn.Name);
                                    parameters.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = mainTable.TanColumn.Name,
                                        Value = tanValue,
                                        ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[mainTable.TanColumn.Name].Type).SystemType
                                    });
                                    noneIdentityColumns.Remove(mainTable.TanColumn);
                                }
                            }

                            // Payload fields that match a column of the current table are written;
                            // fields belonging to other tables are handled by their own group.
                            foreach (var fieldname in dataContainer.FieldNames)
                            {
                                var singleResultColumn = resultColumns.FirstOrDefault(c => c.Name.Equals(fieldname));
                                if (singleResultColumn == null) continue;

                                // The first auto-increment column met in the payload, across all
                                // tables, marks this table as the identity group and adds
                                // Col=@NewAutoID to the read-back WHERE; the placeholder is
                                // replaced by the real value before that query runs.
                                if (singleResultColumn.IsAutoIncrement && resultBuilderExecutedFields == false)
                                {
                                    resultBuilderExecutedFields = true;
                                    isIdentityGroup = true;
                                    if (whereClauseKeys.Length > 0)
                                        whereClauseKeys.Append("and ");
                                    whereClauseKeys.AppendFormat("{0}=@{1} ", singleResultColumn.Name, "NewAutoID");
                                }

                                // Fields that disallow POST are skipped, and for property URLs
                                // unique-key fields in the payload are skipped too.
                                if (!resourceDefinition.Properties[fieldname].CanPost ||
                                    (resourceDefinition.Properties[fieldname].IsUniqueKey && isPropertyContent))
                                    continue;

                                // A payload field is written if this is a property URL, if it is
                                // not a unique key, or if no parameter of that name exists yet;
                                // for resource URLs this keeps a unique key written in the key
                                // step from being inserted twice.
                                if (isPropertyContent ||
                                    resourceDefinition.Properties[fieldname].IsUniqueKey == false ||
                                    !parameters.Any(p => p.ParameterName == fieldname))
                                {
                                    // Identity columns are never written; the database assigns
                                    // them.
                                    if (singleResultColumn.IsAutoIncrement) continue;

                                    // For property URLs a selector key of the same name overrides
                                    // the payload value for this column.
                                    var keyValue = keyValues.ContainsKey(fieldname);
                                    if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicStringType)
                                    {
                                        if (singleResultColumn.DataType == typeof(Guid))
                                        {
                                            singleResultColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                        }

                                        string keyValueFoundValue;
                                        // Selector value wins: it is length-checked and inserted,
                                        // and if the column is a main-table key it also joins the
                                        // read-back WHERE.
                                        if (isPropertyContent && keyValue && keyValues.TryGetValue(fieldname, out keyValueFoundValue))
                                        {
                                            if (keyValueFoundValue.Length > singleResultColumn.MaxLength)
                                                throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, singleResultColumn.MaxLength));
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = typeof(string) });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = typeof(string) });
                                            }
                                        }
                                        else
                                        {
                                            // Payload value: same length check, so MaxLength 10
                                            // rejects an 11-character text before the INSERT for
                                            // this table runs.
                                            if (dataContainer[fieldname] != null && dataContainer[fieldname].ToString().Length > singleResultColumn.MaxLength)
                                                throw new Exception(string.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, singleResultColumn.MaxLength));
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(string) });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(string) });
                                            }
                                        }
                                    }
                                    else if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicDateTimeType)
                                    {
                                        // Dates are passed as DateTime parameters, from the
                                        // selector text or the payload.
                                        string keyValueFoundValue;
                                        if (isPropertyContent && keyValue && keyValues.TryGetValue(fieldname, out keyValueFoundValue))
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = typeof(DateTime) });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = typeof(DateTime) });
                                            }
                                        }
                                        else
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(DateTime) });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(DateTime) });
                                            }
                                        }
                                    }
                                    else if (resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicBooleanType)
                                    {
                                        // Selector text is converted with Convert.ToBoolean and
                                        // inserted as -1 or 0.
                                        string keyValueFoundValue;
                                        if (isPropertyContent && keyValue && keyValues.TryGetValue(fieldname, out keyValueFoundValue))
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = Convert.ToBoolean(keyValueFoundValue) ? -1 : 0, ValueType = typeof(Int16) });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                // The read-back parameter keeps the raw selector
                                                // text when the payload field is null; otherwise it
                                                // uses -1 or 0 like the insert value.
                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname] == null) ? (object)keyValueFoundValue : (Convert.ToBoolean(keyValueFoundValue) ? -1 : 0), ValueType = typeof(Int16) });
                                            }
                                        }
                                        else
                                        {
                                            // Payload booleans keep null, otherwise become -1 or 0
                                            // as Int16.
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname] == null) ? dataContainer[fieldname] : (Convert.ToBoolean(dataContainer[fieldname]) ? -1 : 0), ValueType = typeof(Int16) });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname] == null) ? dataContainer[fieldname] : (Convert.ToBoolean(dataContainer[fieldname]) ? -1 : 0), ValueType = typeof(Int16) });
                                            }
                                        }
                                    }
                                    else if (singleResultColumn.DataType == typeof(byte) && resourceDefinition.Properties[fieldname].Type == Sagede.Shared.SData.Schema.BasicType.BasicInt32Type)
                                    {
                                        // Int32 properties stored in a byte column are sent with
                                        // the column's byte type.
                                        string keyValueFoundValue;
                                        if (isPropertyContent && keyValue && keyValues.TryGetValue(fieldname, out keyValueFoundValue))
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = singleResultColumn.DataType });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = singleResultColumn.DataType });
                                            }
                                        }
                                        else
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname]), ValueType = singleResultColumn.DataType });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname]), ValueType = singleResultColumn.DataType });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Remaining types use the property's SystemType.
                                        string keyValueFoundValue;
                                        if (isPropertyContent && keyValue && keyValues.TryGetValue(fieldname, out keyValueFoundValue))
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[fieldname].Type).SystemType });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = keyValueFoundValue, ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[fieldname].Type).SystemType });
                                            }
                                        }
                                        else
                                        {
                                            parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname]), ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[fieldname].Type).SystemType });
                                            if (noneIdentityColumns.Any(c => c.Name == fieldname))
                                            {
                                                if (whereClauseKeys.Length > 0)
                                                    whereClauseKeys.Append("and ");
                                                whereClauseKeys.AppendFormat("{0}=@{0} ", fieldname);

                                                parameters.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (dataContainer[fieldname]), ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[fieldname].Type).SystemType });
                                            }
                                        }
                                    }

                                    // The column joins the INSERT lists with a named parameter;
                                    // the first one opens the parentheses, giving (Name, Ort) and
                                    // Values(@Name, @Ort).
                                    columnFields.Append(columnFields.Length == 0 ? "(" : ", ");

                                    columnValueFields.Append(columnValueFields.Length == 0 ? " Values(" : ", ");

                                    columnFields.AppendFormat("{0}", singleResultColumn.Name);
                                    columnValueFields.AppendFormat("@{0}", singleResultColumn.Name);
                                    // A consumed selector key is removed so the loop below does
                                    // not write it a second time.
                                    if (isPropertyContent && keyValue)
                                        keyValues.Remove(fieldname);
                                }
                            }

                            // Selector keys that no payload field consumed are written as extra
                            // columns if they are postable, non-key columns of this table.
                            if (isPropertyContent)
                            {
                                foreach (var customKeyValue in keyValues)
                                {
                                    var resultColumn =
                                        resultColumns.FirstOrDefault(c => c.Name.Equals(customKeyValue.Key));
                                    if (resultColumn == null || resourceDefinition.Properties[customKeyValue.Key].CanPost == false || resourceDefinition.Properties[customKeyValue.Key].IsUniqueKey != false)
                                        continue;

                                    object fieldValue = null;
                                    if (resourceDefinition.Properties[customKeyValue.Key].Type ==
                                        Sagede.Shared.SData.Schema.BasicType.BasicStringType)
                                    {
                                        if (resultColumn.DataType == typeof(Guid))
                                        {
                                            resultColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                        }

                                        if (customKeyValue.Value.Length > resultColumn.MaxLength)
                                            throw new Exception(string.Format(
                                                "The content of '{0}' is too long. Maxlength={1}",
                                                customKeyValue.Key, resultColumn.MaxLength));
                                        // Strings are inlined as SQL literals with single quotes
                                        // doubled, so O'Neil becomes 'O''Neil'.
                                        fieldValue = String.Format("'{0}'", customKeyValue.Value.Replace("'", "''"));
                                    }
                                    else if (resourceDefinition.Properties[customKeyValue.Key].Type ==
                                             Sagede.Shared.SData.Schema.BasicType.BasicDateTimeType)
                                    {
                                        var date = DateTime.Parse(customKeyValue.Value);
                                        // Dates are parsed with DateTime.Parse under the current
                                        // culture and inlined in the form
                                        // 'yyyy-MM-ddTHH:mm:ss.fff'.
                                        fieldValue = string.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", date);
                                    }
                                    else if (resourceDefinition.Properties[customKeyValue.Key].Type ==
                                             Sagede.Shared.SData.Schema.BasicType.BasicBooleanType)
                                    {
                                        // Booleans are inlined as -1 or 0.
                                        fieldValue =
                                            Convert.ToBoolean(customKeyValue.Value)
                                                ? -1
                                                : 0;
                                    }
                                    else if (resultColumn.DataType == typeof(byte) && resourceDefinition.Properties[customKeyValue.Key].Type == Sagede.Shared.SData.Schema.BasicType.BasicInt32Type)
                                    {
                                        // Byte-stored Int32 values are converted to byte and
                                        // inlined as a number.
                                        fieldValue = Convert.ToByte(customKeyValue.Value);
                                    }
                                    else
                                    {
                                        // Other types go through a parameter named after the
                                        // column.
                                        parameterList.Add(new ParameterFieldValueTypeItem { ParameterName = resultColumn.Name, Value = customKeyValue.Value, ValueType = ((Sagede.Shared.SData.Schema.BasicType)resourceDefinition.Properties[customKeyValue.Key].Type).SystemType });
                                        fieldValue = "@" + resultColumn.Name;
                                    }

                                    if (columnFields.Length > 0)
                                        columnFields.Append(", ");

                                    if (columnValueFields.Length > 0)
                                        columnValueFields.Append(", ");

                                    columnFields.AppendFormat("{0}", resultColumn.Name);
                                    columnValueFields.AppendFormat("{0}", fieldValue ?? "NULL");
                                }
                            }

                            // The lists are closed here on the generic path; the KHKKontokorrent
                            // parts are used as the controller returns them.
                            columnFields.Append(")");
                            columnValueFields.Append(")");
                        }

                        // Example: INSERT INTO T (Mandant, Name)  Values( 1, @Name).
                        query.AppendFormat("INSERT INTO {0} {1} {2}", baseGroup.Key, columnFields, columnValueFields);

                        // For the identity table, SCOPE_IDENTITY() is read into @NewAutoID in the
                        // same batch, returning the identity value created in this INSERT's scope.
                        if (isIdentityGroup)
                        {
                            query.AppendLine();
                            query.Append(" SELECT @NewAutoID = SCOPE_IDENTITY() ");
                        }

                        try
                        {

                            var commandInsertAutoNumberValues = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                            commandInsertAutoNumberValues.Behaviour = GenericCommandBehaviour.SequentialAccess;
                            commandInsertAutoNumberValues.UseEnhancedTimeout = true;
                            commandInsertAutoNumberValues.CommandText = query.ToString();
                            commandInsertAutoNumberValues.AppendInParameterWithParameterValues(parameterList);
                            if (isIdentityGroup)
                            {
                                // NewAutoID is declared as an Int32 output parameter.
                                commandInsertAutoNumberValues.AppendOutParameter("NewAutoID", typeof(Int32));
                            }

                            ((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
                            // Each INSERT gets its own transaction, begun and committed around the
                            // single statement, so an earlier table's insert is already committed
                            // when a later one fails.
                            commandInsertAutoNumberValues.ExecuteNonQuery();
                            ((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
                            if (isIdentityGroup)
                            {
                                // The output value is read after the commit and becomes
                                // newAutoNumberValue.
                                newAutoNumberValue =
                                    Convert.ToInt32(commandInsertAutoNumberValues.GetParameterValue("NewAutoID"));
                            }
                        }
                        catch (Exception)
                        {
                            ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                            throw;
                        }

                    }

                    //Build select statement
                    var sqlStatementGetResult = string.Format("Select Top(1) * from ({0}) as Datasource Where {1}",
                        resDefinition.ResourceDataSourceQueryOrTable, whereClauseKeys.ToString().Replace("@NewAutoID", newAutoNumberValue.ToString()));

                    // In the WHERE text built just above, @NewAutoID is replaced textually by the
                    // new identity number, so ID=@NewAutoID becomes ID=42 and the read-back query
                    // needs no such parameter; Top(1) keeps the response to one row.
                    var command = ((GenericDevice)ServiceContext.Current.Mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                    command.CommandText = sqlStatementGetResult;

                    // Carries the Mandant, Tan and key parameters collected for the read-back
                    // WHERE.
                    command.AppendInParameterWithParameterValues(parameters);

                    var resultSelect = new GenericRowSet();
                    rowSetAdapter.Fill(resultSelect, command);

                    resultDataSet = resultSelect.ToDataContainerSet(resourceDefinition);
                }
                catch (Exception)
                {
                    throw;
                }


                var response = CreateContainerSetResponse(resultDataSet, true);

                // Successful creation is answered with 201 Created.
                response.ResponseContext.StatusCode = HttpStatusCode.Created;

                return response;
            }
            catch (Exception ex)
            {
                DevInternalLogger.LogError(ex.ToString());
                return SDataResponse.CreateErrorResponse(ex);
            }

        }

        protected override SDataResponse Delete(SDataRequest request)
        {
            // Delete is not handled here; the base handler's behaviour applies.
            return base.Delete(request);
        }


        /// <summary>
        /// Returns an unsaved record for a collection: its fields come from the data source's
        /// columns filled with defaults, and its KeyValue lists the unique keys with their default
        /// values. With include=$children one template entry per child list is attached.
        /// </summary>
        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            Mandant mandant = ServiceContext.Current.Mandant;
            var resultTable = new GenericRowSet();
            var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            var resourceDefinitions = Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
            var resourceDefinition = resourceDefinitions.TryGetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
            var resourceDefinitionName = resourceDefinition.Name;

            var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(resourceDefinitionName);
            if (resDefinition == null)
                return new SDataErrorResponse(new Exception("No datasource definition found!"));

            if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

            try
            {
                // Top(0) supplies only the columns and their base tables, which the default
                // lookups need.
                var sqlStatementGetResult = string.Format("Select Top(0) * from ({0}) as Datasource", resDefinition.ResourceDataSourceQueryOrTable);
                rowSetAdapter.Fill(resultTable, sqlStatementGetResult);

                var dataContainer = new DataContainer();

                // Only columns that are also non-read-only resource properties enter the template.
                for (var c = 0; c < resultTable.Columns.Count; c++)
                {
                    var column = resultTable.Columns[c];
                    var columnProperty = resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name);
                    if (columnProperty != null)
                    {
                        if (columnProperty.IsReadOnly == false)
                        {
                            // Unique-key columns are also recorded in KeyValue: for keys Mandant
                            // and Nr it reads Mandant:=<Id>;Nr:=<default>; with a semicolon after
                            // each key.
                            if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                            {
                                object value = null;
                                // mandant takes the current Mandant's Id; other keys take the SQL
                                // default of their base table column, parsed to the column's type.
                                if (column.Name.ToLower() == "mandant")
                                    value = mandant.Id;
                                else
                                    value = OlDataTableHelper.GetSqlDefaultValueParsed(mandant, column.BaseTableName, column.Name, column.DataType);

                                dataContainer.KeyValue += column.Name + ":=" + Convert.ToString(value) + ";";
                            }

                            // Field values prefer the property's DefaultValue and fall back to the
                            // SQL default; the Mandant column always takes the current Id.
                            if (column.Name.ToLower() == "mandant")
                                dataContainer[column.Name] = mandant.Id;
                            else
                                dataContainer[column.Name] = columnProperty.DefaultValue ?? OlDataTableHelper.GetSqlDefaultValueParsed(mandant, column.BaseTableName, column.Name, column.DataType);
                        }
                    }
                }

                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (var childPropDef in resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list")))
                    {
                        var childrenMap = resDefinition.ChildResourcesParentToChildFields[childPropDef.Name];
                        var parentToChildKeyValues = childrenMap.ToDictionary(parentKey => parentKey, parentKey => dataContainer.GetValue<object>(parentKey));
                        var childName = childPropDef.Name.Replace("--list", "");
                        // Each child list gets one empty template record from
                        // ResolveChildTemplate.
                        dataContainer.FillChild(childName, ResolveChildTemplate(childName, resourceDefinitions));
                    }
                }


                // A fresh Guid per call gives each template its own version stamp.
                dataContainer.VersionStamp = Guid.NewGuid().ToString();

                // Answered as a single container with status 200.
                var response = CreateContainerResponse(dataContainer, true);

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
        /// Chooses serialization settings for reading the payload: for property URLs the resource
        /// behind the first property segment, otherwise the handler's resource kind, both with
        /// schema references in links.
        /// </summary>
        private SerializationSettings GetSettings()
        {
            var urlType = this.Request.RequestContext.ParsedUri.UrlType;
            if (urlType == SDataUrlType.Property)
            {
                var resourceCollectionName = this.Request.RequestContext.ParsedUri.PropertySegments[0].Text;
                var propertyResourceDefinition = this.ContractDefinition.ResourceDefinitions.TryGetByPluralName(resourceCollectionName);
                return new SerializationSettings(this.ContractDefinition, propertyResourceDefinition, this.Request.RequestContext.ParsedUri, SerializationOptions.IncludeSchemaInLinks);
            }
            return new SerializationSettings(this.ContractDefinition, this.ResourceKindDefinition, this.Request.RequestContext.ParsedUri, SerializationOptions.IncludeSchemaInLinks);
        }


        /// <summary>
        /// Builds one template record for a child resource, named by its plural name, in the same
        /// way GetTemplate does for the parent, and returns it as a one-element set; it does not
        /// descend into the child's own lists.
        /// </summary>
        public DataContainerSet ResolveChildTemplate(string childResourceName, ResourceDefinitionCollection resourceDefinitions)
        {
            Mandant mandant = ServiceContext.Current.Mandant;

            var resultTable = new GenericRowSet();

            var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            var resourceDefinition = resourceDefinitions.TryGetByPluralName(childResourceName);

            var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (resDefinition == null)
                throw new Exception("No datasource definition found!");

            if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // Zero-row query on the child's data source to learn its columns.
            var sqlStatementGetResult = string.Format("Select Top(0) * from ({0}) as Datasource", resDefinition.ResourceDataSourceQueryOrTable);
            rowSetAdapter.Fill(resultTable, sqlStatementGetResult);

            var dataContainer = new DataContainer();

            for (var c = 0; c < resultTable.Columns.Count; c++)
            {
                var column = resultTable.Columns[c];
                var columnProperty = resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name);
                if (columnProperty != null)
                {
                    if (columnProperty.IsReadOnly == false)
                    {
                        if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                        {
                            object value = null;
                            if (column.Name.ToLower() == "mandant")
                                value = mandant.Id;
                            else
                                value = OlDataTableHelper.GetSqlDefaultValueParsed(mandant, column.BaseTableName, column.Name, column.DataType);

                            // KeyValue collects Name:=value; pairs for the child's unique keys, as
                            // in GetTemplate.
                            dataContainer.KeyValue += column.Name + ":=" + Convert.ToString(value) + ";";
                        }

                        if (column.Name.ToLower() == "mandant")
                            dataContainer[column.Name] = mandant.Id;
                        else
                            dataContainer[column.Name] = columnProperty.DefaultValue ?? OlDataTableHelper.GetSqlDefaultValueParsed(mandant, column.BaseTableName, column.Name, column.DataType);
                    }
                }
            }

            // The set holds exactly one template container.
            return new DataContainerSet() { dataContainer };
        }



        /// <summary>
        /// Reads the rows of a child resource whose fields equal the parent's values. Each entry of
        /// parentToChildKeyValue becomes one equality on a child column of the same name. Errors
        /// are thrown rather than turned into responses, so the calling read method's catch reports
        /// them.
        /// </summary>
        public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            Mandant mandant = ServiceContext.Current.Mandant;

            var resultTable = new GenericRowSet();

            var rowSetAdapter = new GenericRowSetAdapter((IGenericDevice)mandant.MainDevice);

            var sqlStatementBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect(), null);
            var selectStatementChild = new SqlSelectStatement();

            // Child queries select every column; the parent request's $select does not apply.
            selectStatementChild.SelectAll();

            var resourceDefinition = resourceDefinitions.TryGetByPluralName(childResourceName);

            var resDefinition = SingletonBase<GenericResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (resDefinition == null)
                throw new Exception("No datasource definition found!");

            if (string.IsNullOrEmpty(resDefinition.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // Same space-count rule as the read methods for choosing sub-select or table.
            if (resDefinition.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                selectStatementChild.FromFragment = FromFragment.SubSelectQuery(resDefinition.ResourceDataSourceQueryOrTable, "q");
            else
                selectStatementChild.FromFragment = FromFragment.Table(resDefinition.ResourceDataSourceQueryOrTable);

            var whereFragmentChild = new RestrictionCriteria(true);

            // Example: Kto 1000 and Mandant 1 give two equalities, Kto equal to 1000 and Mandant
            // equal to 1; the child query gets no Mandant restriction beyond what the map
            // contains.
            foreach (var prop in parentToChildKeyValue)
            {
                whereFragmentChild.Add(new FieldExpression(prop.Key).Eq(new LiteralExpression(prop.Value)));
            }

            selectStatementChild.WhereFragment = whereFragmentChild;


            var sqlString = sqlStatementBuilder.GetSqlString(selectStatementChild);

            rowSetAdapter.Fill(resultTable, sqlString);

            // Rows are shaped by the child's resource definition.
            return resultTable.ToDataContainerSet(resourceDefinition);

        }
    }
}
