/*
 * Serves SData reads and writes for resources whose rows come from a configurable table name or
 * SQL query, which the GenericCustomResourceFactory singleton stores per resource. The four read
 * methods build a SqlSelectStatement over that source with a Mandant condition and request
 * filters. They check the where expression with the MsSql2005 validator, add sort and paging, fill
 * a GenericRowSet and optionally attach child sets through ResolveChild. Update and Create read
 * column metadata from the source, write one UPDATE or INSERT per base table on the current
 * Mandant's connection, then re-read the row.
 */
namespace VelbeRo.OL.SData.CyneVo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;

    using VelbeRo.OL.SData.CyneVo.Helper;
    using VelbeRo.OL.SData.CyneVo.Helper.Extensions;
    using VelbeRo.OL.SData.CyneVo.Helper.Factories;
    using VelbeRo.OL.SData.CyneVo.Helper.Validator;

    using Sagede.ApplicationServer.OfficeLine;
    using Sagede.Core.Data;
    using Sagede.Core.Expressions;
    using Sagede.Core.Tools;
    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Data.Entities.Main;
    using Sagede.OfficeLine.Data.Schema;
    using Sagede.OfficeLine.Engine;
    using Sagede.Shared.Data.Expressions;
    using Sagede.Shared.Data.Provider;
    using Sagede.Shared.Data.Provider.MsSql;
    using Sagede.Shared.ServiceModel;
    using Sagede.Shared.SData;
    using Sagede.Shared.SData.Schema;
    using Sagede.Shared.SData.Serialization;
    using Sagede.Shared.SData.Url;

    /// <summary>
    /// The daltetec generic CRUD OL sdata handler.
    /// </summary>
    public class VelbeRoSDataGenericCustomResourceHandler : SDataResourceHandler
    {
        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            // Reads the rows of one resource chosen by the key list in the URL selector. The
            // resource definition comes from the URL's plural collection name, and its data source
            // from the factory under the definition's Name. The statement collects a Mandant
            // condition, the selector conditions, optional sort and paging, and is validated
            // before it runs. No count query is made here, so the response carries no paging
            // totals. Any exception not handled by the nested blocks ends in the outer catch, is
            // logged and becomes an SData error response.
            try
            {
                // The current Mandant supplies both the Id used in the Mandant filter and the main
                // device whose connection runs the query.
                var mandant = ServiceContext.Current.Mandant;
                var grs = new GenericRowSet();
                var fill = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);
                // The string builder renders the finished statement in MsSql2005 syntax, so the
                // generated SQL, including the paging clause, is SQL Server syntax.
                var sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var stmt = new SqlSelectStatement();
                // Fields from the request's select parameter become the column list; when none are
                // requested, every column of the source is read.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                    stmt.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                else
                    stmt.SelectAll();
                // The contract and dataset named in the URL pick the resource definitions; the
                // whole collection is kept because child resolution further down looks up child
                // resources in it.
                var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                // The collection segment of the URL is matched against plural names; if nothing
                // matches, reading Name on the next line throws and the outer catch reports it.
                var resourcedefinition = resourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var resourceName = resourcedefinition.Name;
                // The factory holds one data source definition per resource: the table name or
                // query text, plus the parent fields that link each child list property to its
                // child rows.
                var genericElementSource = SingletonBase<GenericCustomResourceFactory>
                    .Instance.ResourceDataSource(resourceName);
                // Without a definition, or with empty table or query text, no SQL can be built, so
                // an error response is returned before the database is touched.
                if (genericElementSource == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // avoid query e.g. select * from Table1,Table2 - in this case sqlserver databse raise an exception for database/table naming in eventID columns
                // possible commands
                // select * from Table1
                // select * from Table1 t
                // select * from (select t1.A, t1.B from Table1 t1, Table 2) as q
                if (genericElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    stmt.FromFragment = FromFragment.SubSelectQuery(genericElementSource.ResourceDataSourceQueryOrTable, "q");
                else
                    stmt.FromFragment = FromFragment.Table(genericElementSource.ResourceDataSourceQueryOrTable);
                // Every condition collected below is added to this RestrictionCriteria, which
                // becomes the statement's WHERE fragment.
                var crits = new RestrictionCriteria(true);
                // Failures while building conditions, such as an unparsable selector entry, are
                // logged and answered from this inner catch before any validation or database
                // work.
                try
                {
                    // Add Mandant
                    if (resourcedefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        // The Mandant condition is ANDed with the URL's where expression, so a
                        // caller's filter can only narrow the rows of the current Mandant.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            // Example: Mandant Id 1 and a where filter on Name give one AND
                            // expression, Mandant = 1 together with the Name condition.
                            var expression = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            crits.Add(expression);
                        }
                        else
                            crits.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                    }

                    // parse uniqueKey=value;anotherKey=value from url
                    // e.g.: Tbtrc1--entry('Bezeichnung:=Production;FormNamePrint:=CalloffFormPrintProduction')
                    var filterContent = request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'"))
                        .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    // Each selector entry is either Key:=Value or a free expression. Example: the
                    // selector 'Nummer:=7;Aktiv:=1' loses its outer quotes and splits on ';' into
                    // two entries. These yield Nummer and Aktiv equality conditions, each holding
                    // the text after := as its literal value.
                    foreach (var keyvalues in filterContent)
                    {
                        if (string.IsNullOrEmpty(keyvalues))
                            continue;
                        if (keyvalues.Contains(":="))
                        {
                            // Splitting on ':=' puts the key in [0] and the value in [1]. An entry
                            // with nothing after ':=' leaves a single part, and reading [1]
                            // throws, which the inner catch turns into an error response.
                            var keyvalue = keyvalues.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                            // Keys that name no property of the resource are skipped rather than
                            // rejected, so an unknown selector key never becomes a column
                            // reference in the SQL.
                            if (resourcedefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                            crits.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                        }
                        else
                        {
                            // Entries without ':=' are parsed by ExpressionTreeBuilder as a whole
                            // expression and added wrapped in an AND; a parse error lands in the
                            // inner catch.
                            IExpression condition = new ExpressionTreeBuilder().Build(keyvalues);
                            var expression = new LogicalAndExpression(condition);
                            crits.Add(expression);
                        }
                    }

                    // The fragment is set only after all conditions are in crits, because the
                    // validator below reads it back through stmt.WhereFragment.Expression.
                    stmt.WhereFragment = crits;
                }
                catch (Exception exc)
                {
                    // The full exception text goes to the log, and the exception itself becomes
                    // the error response.
                    DevInternalLogger.LogError(exc.ToString());
                    return SDataResponse.CreateErrorResponse(exc);
                }

                // validate query via mssql parser
                // Note: this is only a workaround - for all other databases we must provide a validator too!
                try
                {
                    // Only the where expression is checked here, against the MsSql2005 dialect and
                    // before any SQL runs; the data source text, the sort and the paging are not
                    // part of this check.
                    SqlDialect sqlDialect = new MsSql2005Dialect();
                    SQLValidatorResult validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(stmt.WhereFragment.Expression, sqlDialect, null);
                    // On failure, the validator's message, the SQL it produced and its inner
                    // exception are logged together, and the error response is built from that
                    // inner exception.
                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError(
                              validationResult.ErrorMessage
                            + " \r\n The validated sql expresssion: \r\n"
                            + validationResult.SqlResult
                            + "\r\n"
                            + validationResult.InternalException);

                        SDataErrorResponse items = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        // With diagnoses present, the first one gets the generated SQL appended so
                        // the caller sees which condition text failed; without diagnoses, the
                        // response is returned unchanged.
                        if (!items.Diagnoses.Items.Any()) return items;
                        var diag = items.Diagnoses.Items.FirstOrDefault();
                        if (diag != null) diag.Message = diag.Message + "\r\n Current result: " + validationResult.SqlResult;
                        return items;
                    }
                }
                catch (Exception exc)
                {
                    // An exception thrown by the validator itself is handled like a failed
                    // validation: logged and answered with an error response.
                    DevInternalLogger.LogError(exc.ToString());
                    SDataErrorResponse items = SDataResponse.CreateErrorResponse(exc);
                    return items;
                }

                // OrderBy is a comma-separated list whose parts may end in ' asc' or ' desc' in
                // any case. Example: 'Name desc, Nummer' gives Name descending, then Nummer
                // ascending, because a part without a suffix is sorted ascending.
                if (string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy) == false)
                {
                    var criteria = new SortCriteria();
                    foreach (var sortfield in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        // isSorting codes: 0 means no suffix, 1 means asc and 2 means desc; 0 and
                        // 1 both end in AddAscending.
                        short isSorting = 0;
                        string fieldname;
                        // at sdata only 'desc' is supported, but default ascending is OK beside we need to check for xxx asc
                        if (sortfield.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The field name is everything before the final ' asc'; leading blanks
                            // left by the comma split are removed by Trim below.
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" asc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 1;
                        }
                        else if (sortfield.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Same cut for ' desc': 'Name desc' leaves 'Name' and selects a
                            // descending sort.
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" desc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 2;
                        }
                        else
                            fieldname = sortfield;
                        // Trim removes the blank after each comma, so ' Nummer' becomes Nummer.
                        var field = new FieldExpression(fieldname.Trim());
                        if ((isSorting < 1) || (isSorting > 2))
                            criteria.AddAscending(field); // default ascending
                        else if (isSorting == 1)
                            criteria.AddAscending(field);
                        else if (isSorting == 2)
                            criteria.AddDescending(field);
                    }
                    // Sorting is attached after validation, so the sort field names never pass
                    // through the validator.
                    stmt.OrderBy(criteria);
                }

                // Paging applies only when StartIndex is not negative and Count is given; the
                // nullable Count is cast to int. Example: StartIndex 10 and Count 5 pass 10 and 5
                // to Limit, which the dialect renders.
                if ((request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0) &&
                    request.RequestContext.ParsedUri.SDataQueryParameters.Count != null)
                    stmt.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                // The SQL text is produced here from all fragments; later changes to stmt no
                // longer reach the query.
                var sql = sqlBuilder.GetSqlString(stmt);
                // Fill runs the SQL on the Mandant's main device and loads both the rows and the
                // column information into grs.
                fill.Fill(grs, sql);
                // The rows are mapped into a DataContainerSet shaped by the resource definition's
                // properties.
                var dataContainers = grs.ToDataContainerSet(resourcedefinition);

                // Child lists are attached only when include is exactly '$children'; any other
                // value, including another casing, leaves the containers without children.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dataContainer in dataContainers)
                    {
                        // Child list properties are recognised by '--list' in their type name; the
                        // same set is found for every row.
                        var childResourceListProperties = resourcedefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                        foreach (var childResourceListProperty in childResourceListProperties)
                        {
                            // The data source definition lists, for each child list property by
                            // its full name, the parent fields whose values select the child rows.
                            var parentToChildFields = genericElementSource.ChildResourcesParentToChildFields[childResourceListProperty.Name];
                            // Each parent field name maps to this row's value, for example Nummer
                            // to 7; ResolveChild turns every pair into an equality on the child
                            // column of the same name.
                            var parentToChildKeyValues = parentToChildFields.ToDictionary(parentKey => parentKey, parentKey => dataContainer.GetValue<object>(parentKey));

                            // The child resource name is the property name without '--list', so
                            // 'Positionen--list' becomes 'Positionen'. ResolveChild uses it both
                            // as a plural name and as a data source key.
                            string childResourceName = childResourceListProperty.Name.Replace("--list", "");
                            // Each child set runs its own query, so N rows with M child list
                            // properties cause N times M additional queries.
                            dataContainer.AddChild(childResourceName, this.ResolveChild(childResourceName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                var settings = new SerializationSettings(
                                                         this.ContractDefinition,
                                                         this.ResourceKindDefinition,
                                                         request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeDefaultValues, true);

                settings.SetOption(SerializationOptions.Default);
                settings.SetOption(SerializationOptions.IncludePayload);
                // The container set is serialised with this handler's ResourceKindDefinition.
                var response = this.CreateContainerSetResponse(dataContainers, this.ResourceKindDefinition, true);
                return response;
            }
            catch (Exception exc)
            {
                // Catches everything the nested blocks leave, such as a missing resource
                // definition or a database error during Fill, logs it and returns it as an error
                // response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Gets the feed of the specified resource.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <returns>The response object.</returns>
        protected override SDataResponse GetList(SDataRequest request)
        {
            // Builds a feed of a resource collection with the same data source lookup and Mandant
            // handling as GetItem, but without selector keys. Resources without a Mandant property
            // still get the URL's where expression. A count over the filtered query fills the
            // paging totals. The response is created directly from the serialization settings
            // built near the end.
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var grs = new GenericRowSet();
                var fill = new GenericRowSetAdapter(mandant.MainDevice);
                var sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var stmt = new SqlSelectStatement();
                // totalRecords stays 0 when the count query returns no row; paging info is then
                // written only if Count was requested.
                long totalRecords = 0;

                // The where text from the URL is URL-decoded, turning escapes such as %20 back
                // into spaces, and the decoded text replaces Where in the parsed URL.
                string patch = HttpUtility.UrlDecode(request.RequestContext.ParsedUri.SDataQueryParameters.Where);
                request.RequestContext.ParsedUri.SDataQueryParameters.Where = patch;

                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                    stmt.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                else
                    stmt.SelectAll(); // (Select * from)

                var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourcedefinition = resourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var resourceName = resourcedefinition.Name;
                // Looked up by the definition's Name, as in GetItem.
                var genericElementSource = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName);

                if (genericElementSource == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // avoid query e.g. select * from Table1,Table2 - in this case sqlserver databse raise an exception for database/table naming in eventID columns
                // possible commands
                // select * from Table1
                // select * from Table1 t
                // select * from (select t1.A, t1.B from Table1 t1, Table 2) as q
                if (genericElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    stmt.FromFragment = FromFragment.SubSelectQuery(genericElementSource.ResourceDataSourceQueryOrTable, "q");
                else
                    stmt.FromFragment = FromFragment.Table(genericElementSource.ResourceDataSourceQueryOrTable);

                // Collects the Mandant and where conditions that become the WHERE fragment.
                var crits = new RestrictionCriteria(true);
                try
                {
                    // Add Mandant 
                    if (resourcedefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        // With a Mandant property, the where expression is ANDed to the Mandant
                        // filter; without one, it is added on its own, so the caller's where is
                        // then the only filter.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            var expression = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            crits.Add(expression);
                        }
                        else
                            crits.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                    }
                    else
                    {
                        // If there is no where expression either, nothing is added to crits for
                        // this resource.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                            crits.Add(new LogicalAndExpression(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression));
                    }
                }
                catch (Exception exc)
                {
                    DevInternalLogger.LogError(exc.ToString());
                    return SDataResponse.CreateErrorResponse(exc);
                }

                // Assigning the WHERE fragment and validating it share one try, so an error in
                // either is logged and returned as an error response.
                try
                {
                    stmt.WhereFragment = crits;

                    // validate query via mssql parser
                    // Note: this is only a workaround - for all other databases we must provide a validator too!
                    SqlDialect sqlDialect = new MsSql2005Dialect();
                    // Same where-only validation as in GetItem; an invalid result returns before
                    // the count or data query is built.
                    SQLValidatorResult validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(stmt.WhereFragment.Expression, sqlDialect, null);

                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError(
                              validationResult.ErrorMessage
                            + " \r\n The validated sql expresssion: \r\n"
                            + validationResult.SqlResult
                            + "\r\n"
                            + validationResult.InternalException);

                        SDataErrorResponse items = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        // Without diagnoses, the error response is returned as created; otherwise
                        // the first diagnosis gets the generated SQL appended.
                        if (!items.Diagnoses.Items.Any()) return items;

                        var diag = items.Diagnoses.Items.FirstOrDefault();
                        if (diag != null) diag.Message = diag.Message + "\r\n Current result: " + validationResult.SqlResult;
                        return items;
                    }
                }
                catch (Exception exc)
                {
                    DevInternalLogger.LogError(exc.ToString());
                    SDataErrorResponse items = SDataResponse.CreateErrorResponse(exc);
                    return items;
                }

                // The count wraps the statement as built so far, with its WHERE but before ORDER
                // BY and Limit are added. This means it counts all matching rows, not just one
                // page, and it keeps ORDER BY out of the derived table, which SQL Server rejects
                // there without TOP or OFFSET. Example: 120 matching rows with Count 20 still give
                // Counter 120.
                var sqlforCount = "Select Count(*) as Counter from (" + sqlBuilder.GetSqlString(stmt) + " ) t";

                if (string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy) == false)
                {
                    var criteria = new SortCriteria();
                    // Same sort parsing as in GetItem: ' asc' and ' desc' suffixes in any case,
                    // with ascending as the default.
                    foreach (var sortfield in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        short isSorting = 0;
                        string fieldname;
                        // at sdata only 'desc' is supported, but default ascending is OK beside we need to check for xxx asc
                        if (sortfield.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" asc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 1;
                        }
                        else if (sortfield.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" desc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 2;
                        }
                        else
                            fieldname = sortfield;
                        // The trimmed text becomes the sort field, so ' Nummer desc' sorts on
                        // Nummer.
                        var field = new FieldExpression(fieldname.Trim());
                        if ((isSorting < 1) || (isSorting > 2))
                            criteria.AddAscending(field); //default ascending
                        else if (isSorting == 1)
                            criteria.AddAscending(field);
                        else if (isSorting == 2)
                            criteria.AddDescending(field);
                    }
                    stmt.OrderBy(criteria);
                }

                // Limit is applied after sqlforCount was built, so paging affects only the data
                // query, never the total.
                if ((request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0) && (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null))
                    stmt.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                var sql = sqlBuilder.GetSqlString(stmt);
                fill.Fill(grs, sql);
                // The rows are mapped onto the collection's resource definition before children
                // are attached.
                var dataContainers = grs.ToDataContainerSet(resourcedefinition);

                // Children are resolved per row exactly as in GetItem, only for include
                // '$children'.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dataContainer in dataContainers)
                    {
                        // Get all child resource list entry properties.
                        var childResourceListProperties = resourcedefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                        foreach (var childResourceListProperty in childResourceListProperties)
                        {
                            // get child parent keys. this is returned due resourceDataSource, which contains a list of child node fo the resource DataSource definition
                            var parentToChildFields = genericElementSource.ChildResourcesParentToChildFields[childResourceListProperty.Name];
                            // Maps each parent field to this row's value, which becomes an
                            // equality condition in ResolveChild.
                            var parentToChildKeyValues = parentToChildFields.ToDictionary(parentKey => parentKey, parentKey => dataContainer.GetValue<object>(parentKey));

                            // Removing '--list' yields the name used for both the child definition
                            // and its data source.
                            var childResourceName = childResourceListProperty.Name.Replace("--list", "");

                            // add child DataContainerSet
                            dataContainer.AddChild(childResourceName, this.ResolveChild(childResourceName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                // Get the total number of records.
                using (var command = ((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(sqlforCount, true))
                {
                    // The main device is cast to GenericDevice to reach its connection; a device
                    // of another type makes the cast throw, and the outer catch reports it.
                    if (command.Read())
                    {
                        // The total feeds the paging info set just below, which is written when
                        // Count was requested or the total is above zero; without Count, a page
                        // size of 0 is passed. Example: StartIndex 1, no Count and 57 rows give
                        // paging info 1, 0, 57.
                        totalRecords = Convert.ToInt64(command.GetValue("Counter"));
                    }
                }

                // Set the total number of records and the start index.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null || totalRecords > 0)
                    dataContainers.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, request.RequestContext.ParsedUri.SDataQueryParameters.Count == null ? 0 : (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value, totalRecords);

                // Return the data container set.
                var settings = new SerializationSettings(
                                                         this.ContractDefinition,
                                                         this.ResourceKindDefinition,
                                                         request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeDefaultValues, true);

                settings.SetOption(SerializationOptions.Default);
                settings.SetOption(SerializationOptions.IncludePayload);

                SDataResourceContainerSetResponse response = null;

                // Unlike the other read methods, the response is built from the settings above
                // rather than through CreateContainerSetResponse, so the options set on settings
                // are passed along with the containers.
                response = new SDataResourceContainerSetResponse(dataContainers, settings);
                return response;
            }
            catch (Exception exc)
            {
                // Any other failure, including the count query, is logged and returned as an error
                // response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="resourceDefinition">The resourceDefinition.</param>
        /// <returns>The response.</returns>
        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            // Serves a property URL that addresses rows of a child resource under a parent key.
            // The framework passes the property's resource definition, which drives the data
            // source lookup and every property check here. Conditions come from the Mandant filter
            // or the where expression, the parent selector, and each property segment's parameter.
            // A count query fills the paging totals. Failures are logged and answered with an
            // error response.
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var grs = new GenericRowSet();
                var fill = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);
                var sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var stmt = new SqlSelectStatement();
                // Fields from the select parameter limit the columns; with none given, all columns
                // are read.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                    stmt.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                else
                    stmt.SelectAll();
                // The full definition collection is still loaded by contract and dataset, because
                // child resolution needs it; the resource itself comes from the parameter.
                var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourcedefinition = resourceDefinition;
                var resourceName = resourcedefinition.Name;
                var genericElementSource = SingletonBase<GenericCustomResourceFactory>
                    .Instance.ResourceDataSource(resourceName);
                // A resource without a data source entry, or with empty text, is refused before
                // any SQL is built.
                if (genericElementSource == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // avoid query e.g. select * from Table1,Table2 - in this case sqlserver databse raise an exception for database/table naming in eventID columns
                // possible commands
                // select * from Table1
                // select * from Table1 t
                // select * from (select t1.A, t1.B from Table1 t1, Table 2) as q
                if (genericElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    stmt.FromFragment = FromFragment.SubSelectQuery(genericElementSource.ResourceDataSourceQueryOrTable, "q");
                else
                    stmt.FromFragment = FromFragment.Table(genericElementSource.ResourceDataSourceQueryOrTable);
                // Receives the Mandant or where condition, the selector conditions and the
                // property segment conditions, in that order.
                var crits = new RestrictionCriteria(true);
                try
                {
                    // Add Mandant
                    if (resourcedefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        // With a Mandant property, the caller's where is ANDed to the Mandant
                        // filter; otherwise, it is added alone.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            var expression = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            crits.Add(expression);
                        }
                        else
                            crits.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                    }
                    else
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                            crits.Add(new LogicalAndExpression(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression));
                    }

                    // parse uniqueKey=value;anotherKey=value optional from url (where condition)
                    var filterContent = request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'"))
                        .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    // As in GetItem, Key:=Value entries become equality filters and other entries
                    // are parsed as expressions.
                    foreach (var keyvalues in filterContent)
                    {
                        var currentCondition = keyvalues;
                        if (string.IsNullOrEmpty(currentCondition))
                            continue;
                        if (currentCondition.Contains(":="))
                        {
                            var keyvalue = currentCondition.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                            // The selector belongs to the parent segment of the URL but is checked
                            // against this property's definition, so only parent keys that also
                            // exist as properties here become filters.
                            if (resourcedefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                            crits.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                        }
                        else
                        {
                            // A selector entry without ':=' is parsed as an expression and ANDed
                            // in; parse errors reach the inner catch.
                            IExpression condition = new ExpressionTreeBuilder().Build(keyvalues);
                            var expression = new LogicalAndExpression(condition);
                            crits.Add(expression);
                        }
                    }

                    // get the parameter from ...Resource(param)/PropertyName(param)
                    foreach (var childSegment in request.RequestContext.ParsedUri.PropertySegments)
                    {
                        // parse uniqueKey=value;anotherKey=value from property url (row condition)            
                        var condFilter = childSegment.Parameter.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                        // Every property segment contributes its parameter with the same quote
                        // stripping, ';' split and property check as the selector. Example:
                        // Property('Pos:=2') adds a Pos equality with value '2'.
                        foreach (var keyvalues in condFilter)
                        {
                            var currentCondition = keyvalues;
                            if (string.IsNullOrEmpty(currentCondition))
                                continue;
                            if (currentCondition.Contains(":="))
                            {
                                var keyvalue = currentCondition.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                                // A segment key that names no property of this definition adds no
                                // filter.
                                if (resourcedefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                                crits.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                            }
                            else
                            {
                                // Non-key segment text is parsed as an expression and added
                                // wrapped in an AND.
                                IExpression condition = new ExpressionTreeBuilder().Build(keyvalues);
                                var expression = new LogicalAndExpression(condition);
                                crits.Add(expression);
                            }
                        }
                    }

                    // Assigned after all three sources of conditions are collected, so the
                    // validator sees every one of them.
                    stmt.WhereFragment = crits;
                }
                catch (Exception exc)
                {
                    // A failure while collecting conditions is logged and returned before
                    // validation.
                    DevInternalLogger.LogError(exc.ToString());
                    return SDataResponse.CreateErrorResponse(exc);
                }

                // validate query via mssql parser
                // Note: this is only a workaround - for all other databases we must provide a validator too!
                try
                {
                    SqlDialect sqlDialect = new MsSql2005Dialect();
                    // Same where-only validation as in GetItem; an invalid expression returns with
                    // the generated SQL appended to the first diagnosis.
                    SQLValidatorResult validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(stmt.WhereFragment.Expression, sqlDialect, null);
                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError(
                              validationResult.ErrorMessage
                            + " \r\n The validated sql expresssion: \r\n"
                            + validationResult.SqlResult
                            + "\r\n"
                            + validationResult.InternalException);

                        SDataErrorResponse items = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        if (!items.Diagnoses.Items.Any()) return items;
                        var diag = items.Diagnoses.Items.FirstOrDefault();
                        if (diag != null) diag.Message = diag.Message + "\r\n Current result: " + validationResult.SqlResult;
                        return items;
                    }
                }
                catch (Exception exc)
                {
                    // An exception thrown by the validator is logged and returned as an error
                    // response.
                    DevInternalLogger.LogError(exc.ToString());
                    SDataErrorResponse items = SDataResponse.CreateErrorResponse(exc);
                    return items;
                }

                // As in GetList, the count is built before sort and Limit are applied, so it
                // covers all matching rows.
                var sqlforCount = "Select Count(*) as Counter from (" + sqlBuilder.GetSqlString(stmt) + " ) t";

                // Sort parsing matches GetItem: optional ' asc' or ' desc' suffix, with ascending
                // by default.
                if (string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy) == false)
                {
                    var criteria = new SortCriteria();
                    foreach (var sortfield in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        short isSorting = 0;
                        string fieldname;
                        // at sdata only 'desc' is supported, but default ascending is OK beside we need to check for xxx asc
                        if (sortfield.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" asc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 1;
                        }
                        else if (sortfield.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" desc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 2;
                        }
                        else
                            fieldname = sortfield;
                        var field = new FieldExpression(fieldname.Trim());
                        if ((isSorting < 1) || (isSorting > 2))
                            criteria.AddAscending(field); // default ascending
                        else if (isSorting == 1)
                            criteria.AddAscending(field);
                        else if (isSorting == 2)
                            criteria.AddDescending(field);
                    }
                    stmt.OrderBy(criteria);
                }

                // Paging needs both a non-negative StartIndex and a Count; it is added after the
                // count SQL exists.
                if ((request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0) && (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null))
                    stmt.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                var sql = sqlBuilder.GetSqlString(stmt);
                fill.Fill(grs, sql);
                // Rows are mapped onto the property's resource definition, not onto the handler's
                // own kind.
                var dataContainers = grs.ToDataContainerSet(resourcedefinition);

                // Nested children of the property rows are resolved only for include '$children'.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dataContainer in dataContainers)
                    {
                        // get all child resource list entry properties.
                        var childResourceListProperties = resourcedefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                        foreach (var childResourceListProperty in childResourceListProperties)
                        {
                            // get child parent keys. this is returned due resourceDataSource, which contains a list of child node fo the resource DataSource definition
                            var parentToChildFields = genericElementSource.ChildResourcesParentToChildFields[childResourceListProperty.Name];

                            // Each parent field maps to the value of this row, feeding the
                            // equality filters in ResolveChild.
                            var parentToChildKeyValues = parentToChildFields.ToDictionary(parentKey => parentKey, parentKey => dataContainer.GetValue<object>(parentKey));

                            var childResourceName = childResourceListProperty.Name.Replace("--list", "");

                            // add child DataContainerSet
                            dataContainer.AddChild(childResourceName, this.ResolveChild(childResourceName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                // Get the total number of records.
                long totalRecords = 0;

                // Reads the total from the Counter column of the count query's first row.
                using (var command = ((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(sqlforCount, true))
                {
                    if (command.Read())
                    {
                        // COUNT(*) yields an int, which Convert.ToInt64 widens to the long total.
                        totalRecords = Convert.ToInt64(command.GetValue("Counter"));
                    }
                }

                // Set the total number of records and the start index.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null || totalRecords > 0)
                    dataContainers.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, request.RequestContext.ParsedUri.SDataQueryParameters.Count == null ? 0 : (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value, totalRecords);

                var settings = new SerializationSettings(
                                                         this.ContractDefinition,
                                                         resourceDefinition,
                                                         request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeDefaultValues, true);

                settings.SetOption(SerializationOptions.Default);
                settings.SetOption(SerializationOptions.IncludePayload);

                SDataResourceContainerSetResponse response = null;
                // The container set is serialised with the property's resource definition rather
                // than the handler's ResourceKindDefinition.
                response = this.CreateContainerSetResponse(dataContainers, resourceDefinition, true);

                return response;
            }
            catch (Exception exc)
            {
                // Any remaining failure is logged and returned as an error response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Gets the feed of the specified resource.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="resourceDefinition">The resourceDefinition.</param>
        /// <returns>The response object.</returns>
        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            // Same flow as GetPropertyItem, except that property segment parameters are not read.
            // Filters come from the Mandant condition or where expression and the parent selector,
            // checked against the passed property definition. A count query fills the paging info,
            // and results are serialised with that definition.
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                var grs = new GenericRowSet();
                var fill = new GenericRowSetAdapter(mandant.MainDevice);
                var sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var stmt = new SqlSelectStatement();
                // Selected fields narrow the column list; otherwise, all columns are read.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                    stmt.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                else
                    stmt.SelectAll();
                // Loaded for child resolution; the resource itself is the passed definition.
                var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
                var resourcedefinition = resourceDefinition;
                var resourceName = resourcedefinition.Name;
                var genericElementSource = SingletonBase<GenericCustomResourceFactory>
                    .Instance.ResourceDataSource(resourceName);
                // Missing or empty data source entries end the request with an error response.
                if (genericElementSource == null)
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable))
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // avoid query e.g. select * from Table1,Table2 - in this case sqlserver databse raise an exception for database/table naming in eventID columns
                // possible commands
                // select * from Table1
                // select * from Table1 t
                // select * from (select t1.A, t1.B from Table1 t1, Table 2) as q
                if (genericElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                    stmt.FromFragment = FromFragment.SubSelectQuery(genericElementSource.ResourceDataSourceQueryOrTable, "q");
                else
                    stmt.FromFragment = FromFragment.Table(genericElementSource.ResourceDataSourceQueryOrTable);
                // Collects the Mandant or where condition and then the selector conditions.
                var crits = new RestrictionCriteria(true);
                try
                {
                    // Add Mandant
                    if (resourcedefinition.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        // The where expression is ANDed to the Mandant filter when the resource
                        // has a Mandant property, and added alone otherwise.
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            var expression = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)),
                                request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            crits.Add(expression);
                        }
                        else
                            crits.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                    }
                    else
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                            crits.Add(new LogicalAndExpression(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression));
                    }

                    // The parent selector's keys filter the child list; keys not defined on this
                    // resource are skipped below.
                    var filterContent = request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'"))
                        .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                    // parse uniqueKey=value;anotherKey=value from url
                    foreach (var keyvalues in filterContent)
                    {
                        if (string.IsNullOrEmpty(keyvalues))
                            continue;
                        if (keyvalues.Contains(":="))
                        {
                            var keyvalue = keyvalues.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                            // Unknown keys are ignored, so a parent key missing from the child
                            // definition does not restrict the list.
                            if (resourcedefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                            // Known keys become equality conditions with the text after ':=' as
                            // the literal value.
                            crits.Add(new FieldExpression(keyvalue[0]).Eq(new LiteralExpression(keyvalue[1])));
                        }
                        else
                        {
                            // Entries without ':=' are parsed as expressions and ANDed in.
                            IExpression condition = new ExpressionTreeBuilder().Build(keyvalues);
                            var expression = new LogicalAndExpression(condition);
                            crits.Add(expression);
                        }
                    }

                    // The WHERE fragment is complete here and is read back by the validator.
                    stmt.WhereFragment = crits;
                }
                catch (Exception exc)
                {
                    DevInternalLogger.LogError(exc.ToString());
                    return SDataResponse.CreateErrorResponse(exc);
                }

                // validate query via mssql parser
                // Note: this is only a workaround - for all other databases we must provide a validator too!
                try
                {
                    SqlDialect sqlDialect = new MsSql2005Dialect();
                    // Validates only the where expression against the MsSql2005 dialect before any
                    // SQL runs.
                    SQLValidatorResult validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(stmt.WhereFragment.Expression, sqlDialect, null);
                    if (validationResult.IsValid == false)
                    {
                        DevInternalLogger.LogError(
                              validationResult.ErrorMessage
                            + " \r\n The validated sql expresssion: \r\n"
                            + validationResult.SqlResult
                            + "\r\n"
                            + validationResult.InternalException);

                        SDataErrorResponse items = SDataResponse.CreateErrorResponse(validationResult.InternalException);
                        // An error response without diagnoses is returned as it is; otherwise, the
                        // generated SQL is appended to the first message.
                        if (!items.Diagnoses.Items.Any()) return items;
                        var diag = items.Diagnoses.Items.FirstOrDefault();
                        if (diag != null) diag.Message = diag.Message + "\r\n Current result: " + validationResult.SqlResult;
                        return items;
                    }
                }
                catch (Exception exc)
                {
                    DevInternalLogger.LogError(exc.ToString());
                    SDataErrorResponse items = SDataResponse.CreateErrorResponse(exc);
                    return items;
                }

                // The count covers all matching rows because sort and Limit are added only
                // afterwards.
                var sqlforCount = "Select Count(*) as Counter from (" + sqlBuilder.GetSqlString(stmt) + " ) t";


                // Same sort parsing as in GetItem, ascending unless a part ends in ' desc'.
                if (string.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy) == false)
                {
                    var criteria = new SortCriteria();
                    foreach (var sortfield in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(','))
                    {
                        short isSorting = 0;
                        string fieldname;
                        // at sdata only 'desc' is supported, but default ascending is OK beside we need to check for xxx asc
                        if (sortfield.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" asc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 1;
                        }
                        else if (sortfield.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldname = sortfield.Substring(0, sortfield.LastIndexOf(" desc", StringComparison.OrdinalIgnoreCase));
                            isSorting = 2;
                        }
                        else
                            fieldname = sortfield;
                        var field = new FieldExpression(fieldname.Trim());
                        if ((isSorting < 1) || (isSorting > 2))
                            criteria.AddAscending(field); // default ascending
                        else if (isSorting == 1)
                            criteria.AddAscending(field);
                        else if (isSorting == 2)
                            criteria.AddDescending(field);
                    }
                    stmt.OrderBy(criteria);
                }

                // Limit is applied to the data query only; the count above stays unaffected.
                if ((request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0) && (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null))
                    stmt.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                var sql = sqlBuilder.GetSqlString(stmt);
                fill.Fill(grs, sql);
                // Rows are mapped onto the passed property definition.
                var dataContainers = grs.ToDataContainerSet(resourcedefinition);

                // Child lists of the returned rows are attached only for include '$children'.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dataContainer in dataContainers)
                    {
                        // get all child resource list entry properties.
                        var childResourceListProperties = resourcedefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                        foreach (var childResourceListProperty in childResourceListProperties)
                        {
                            // get child parent keys. this is returned due resourceDataSource, which contains a list of child node fo the resource DataSource definition
                            var parentToChildFields = genericElementSource.ChildResourcesParentToChildFields[childResourceListProperty.Name];

                            // The values of the parent fields in this row select the child rows in
                            // ResolveChild.
                            var parentToChildKeyValues = parentToChildFields.ToDictionary(parentKey => parentKey, parentKey => dataContainer.GetValue<object>(parentKey));

                            var childResourceName = childResourceListProperty.Name.Replace("--list", "");

                            // add child DataContainerSet
                            dataContainer.AddChild(childResourceName, this.ResolveChild(childResourceName, parentToChildKeyValues, resourceDefinitions));
                        }
                    }
                }

                // Get the total number of records.
                long totalRecords = 0;

                // The count runs on the same main device connection, cast to GenericDevice.
                using (var command = ((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(sqlforCount, true))
                {
                    if (command.Read())
                    {
                        // The Counter column carries the total of all rows that match the filter.
                        totalRecords = Convert.ToInt64(command.GetValue("Counter"));
                    }
                }

                // Set the total number of records and the start index.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count != null || totalRecords > 0)
                    dataContainers.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex, request.RequestContext.ParsedUri.SDataQueryParameters.Count == null ? 0 : (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value, totalRecords);
                // Create the serialization settings.
                var settings = new SerializationSettings(
                                                         this.ContractDefinition,
                                                         resourceDefinition,
                                                         request.RequestContext.ParsedUri);
                settings.SetOption(SerializationOptions.IncludeDefaultValues, true);
                settings.SetOption(SerializationOptions.Default);
                settings.SetOption(SerializationOptions.IncludePayload);

                SDataResourceContainerSetResponse response = null;

                // Serialised with the property's definition, matching the definition used for the
                // rows.
                response = this.CreateContainerSetResponse(dataContainers, resourceDefinition, true);
                return response;
            }
            catch (Exception exc)
            {
                // Any remaining failure is logged and returned as an error response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Updates the specified resource.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        protected override SDataResponse Update(SDataRequest request)
        {
            // Updates a resource or property item by writing the payload's writable fields into
            // each base table behind the data source. The rows are selected by unique key values
            // from the URL or the payload, and all tables are written inside one transaction on
            // the Mandant's connection. For a resource URL, child lists in the payload are then
            // updated row by row through UpdateChild. The row is re-read and returned; any failure
            // is logged and returned as an error response.
            var mandant = ServiceContext.Current.Mandant;
            var grs = new GenericRowSet();
            var fill = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // A resource named InvalidateSchema is never written; it only produces the schema
                // invalidation response.
                if (StringHelper.AreEqual(this.ResourceKindDefinition.Name, "InvalidateSchema"))
                    return SDataHelpers.CreateSchemaInvalidateResponse();

                ContractDefinition contractDefinition = this.ContractDefinition;
                var url = request.RequestContext.ParsedUri;
                // Only property, single resource and resource collection URLs are accepted; other
                // URL types are refused before the body is read.
                if ((url.UrlType != SDataUrlType.Property) && (url.UrlType != SDataUrlType.Resource) && (url.UrlType != SDataUrlType.ResourceCollection))
                    return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supporting: property, resource, resourcecollection "));

                // For a property URL, the body and the resource definition belong to the first
                // property segment, looked up by its text as plural name.
                bool isSDataPropertyRequest = url.UrlType == SDataUrlType.Property;

                // up to now this is only supported for daltetecGenericCustomSourceHandler
                // If the url type is 'Property', then we need to fetch the body of the patch as a 'DataContainerProperty',
                // otherwise, we fetch it as a 'DataContainer'.
                DataContainer dataContainer = isSDataPropertyRequest
                                                  ? request.GetContentAsDataContainerProperty(this.GetSettings())
                                                  : request.GetContentAsDataContainer<DataContainer>(this.GetSettings());

                // Get the respective resource definition.
                var propertyName = isSDataPropertyRequest
                                       ? this.Request.RequestContext.ParsedUri.PropertySegments[0].Text
                                       : string.Empty;
                // CanPut on the chosen definition decides whether the update may proceed at all.
                var resourceDefinition = isSDataPropertyRequest
                                             ? this.ContractDefinition.ResourceDefinitions.GetByPluralName(propertyName)
                                             : this.ResourceKindDefinition;
                // Try to update the resource.
                if (!resourceDefinition.CanPut)
                {
                    return isSDataPropertyRequest
                               ? new SDataErrorResponse(new Exception("Property is not updateable!"))
                               : new SDataErrorResponse(new Exception("Resource is not updateable!"));
                }

                // Try to get the existing element.
                var genericElementSource = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceDefinition.PluralName);
                // Writes look the data source up by PluralName while the read methods use Name, so
                // a resource whose Name and PluralName differ needs an entry under each for both
                // to work.
                if (genericElementSource == null) return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable)) return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

                // Filled by the re-read after the commit and returned to the caller.
                DataContainerSet dataresultSet = null;
                // Maps unique key names to their string values and drives both the UPDATE's WHERE
                // and the re-read. Dictionary.Add throws on a duplicate key, so the same key given
                // twice ends in an error response.
                var pairs = new Dictionary<string, string>();
                // parse uniqueKey=value;anotherKey=value optional from url
                var filterContent = request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'"))
                    .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                // Every selector entry is split on ':=' with no expression fallback. An entry
                // without ':=' stays whole as a key and is skipped unless it exactly names a
                // property; if it does, reading [1] throws.
                foreach (var keyvalues in filterContent)
                {
                    var currentCondition = keyvalues;
                    if (string.IsNullOrEmpty(currentCondition))
                        continue;
                    var keyvalue = currentCondition.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                    pairs.Add(keyvalue[0], keyvalue[1]);
                }

                // For a property URL, the first segment's parameter adds further keys, so
                // Property('Pos:=2') puts Pos with value 2 into pairs.
                if (isSDataPropertyRequest)
                {
                    // get the parameter from ...Resource(param)/PropertyName(param)
                    if (request.RequestContext.ParsedUri.PropertySegments[0].HasParameter)
                    {
                        var childSegment = request.RequestContext.ParsedUri.PropertySegments[0].Parameter;

                        // parse uniqueKey=value;anotherKey=value from property url 
                        var pairsKeyValue = childSegment.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'")).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var keyvalues in pairsKeyValue)
                        {
                            var currentKeyvalue = keyvalues;
                            if (string.IsNullOrEmpty(currentKeyvalue))
                                continue;
                            var keyvalue = currentKeyvalue.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                            // Checked against the property's definition; a key already taken from
                            // the selector makes Add throw.
                            if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                            pairs.Add(keyvalue[0], keyvalue[1]);
                        }
                    }
                }

                // Tells the outer catch whether a rollback is still owed; the inner catch clears
                // it before rolling back, so the transaction is not rolled back twice.
                var inTransaction = false;
                try
                {
                    // Every unique key of the definition needs a value. Keys missing from the URL
                    // are taken from the payload, except Mandant in any casing, which is filled
                    // with the current Mandant Id under the name 'Mandant'. Example: with keys
                    // Mandant and Nummer and the selector 'Nummer:=7', only Mandant is added, and
                    // Nummer is not read from the payload.
                    var deterMandatoryFields = resourceDefinition.Properties.Where(p => p.IsUniqueKey).Select(p => p.Name).ToList();
                    var missingMandatoryFields = deterMandatoryFields.Except(pairs.Keys);
                    foreach (var missingMandatoryField in missingMandatoryFields)
                    {
                        if (missingMandatoryField.ToLower() == "mandant")
                            pairs.Add("Mandant", mandant.Id.ToString());
                        else
                        {
                            // A key absent from the payload, or present but blank after ToString,
                            // stops the update with DataMissingPrimaryKeyException.
                            if (!dataContainer.ContainsField(missingMandatoryField))
                                throw new DataMissingPrimaryKeyException(String.Format("Mandatory unique field '{0}' not found in payload!", missingMandatoryField));

                            var fieldValue = dataContainer.GetValue<object>(missingMandatoryField).ToString();
                            if (String.IsNullOrWhiteSpace(fieldValue))
                            {
                                throw new DataMissingPrimaryKeyException(String.Format("Mandatory unique field '{0}' not found!", missingMandatoryField));
                            }
                            pairs.Add(missingMandatoryField, fieldValue);
                        }
                    }

                    // Two WHERE texts are built from pairs: wherePart with inline literals for the
                    // SELECTs against the data source, and whereConditionParameter with @Key
                    // parameters for the UPDATE. Example: Mandant 1 as int and Nummer A'1 as
                    // string give "Mandant = '1' And Nummer = 'A''1' " and "Mandant = @KeyMandant
                    // And Nummer = @KeyNummer ".
                    var wherePart = new StringBuilder();
                    var whereParameter = new List<ParameterFieldValueTypeItem>();
                    var whereConditionParameter = new StringBuilder(); // simple condition for query
                    foreach (var item in pairs)
                    {
                        if (wherePart.Length > 0)
                            wherePart.Append("And ");
                        if (whereConditionParameter.Length > 0)
                            whereConditionParameter.Append("And ");
                        // Dynamic because strings get quoted text while booleans get an int.
                        dynamic value = null;
                        if (resourceDefinition.Properties[item.Key].Type == BasicType.BasicStringType)
                        {
                            // Single quotes are doubled, so the value stays one literal inside the
                            // quotes.
                            value = String.Format("'{0}'", item.Value.Replace("'", "''"));
                            whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = typeof(string) });
                        }
                        else if (resourceDefinition.Properties[item.Key].Type == BasicType.BasicBooleanType)
                        {
                            // Booleans are stored as -1 for true and 0 for false, passed as short;
                            // Convert.ToBoolean accepts 'true' or 'false' in any case and throws
                            // on other text.
                            value = Convert.ToBoolean(item.Value) ? -1 : 0;
                            whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = value, ValueType = typeof(short) });
                        }
                        else
                        {
                            // Other key types are quoted like strings in wherePart, while the
                            // parameter carries the property's SystemType.
                            value = String.Format("'{0}'", item.Value.Replace("'", "''"));
                            whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = ((BasicType)resourceDefinition.Properties[item.Key].Type).SystemType });
                        }
                        wherePart.AppendFormat("{0} = {1} ", item.Key, value);
                        // Parameter names get a 'Key' prefix, so @KeyNummer never clashes with a
                        // set parameter named after a field.
                        whereConditionParameter.AppendFormat("{0} = @Key{1} ", item.Key, item.Key);
                    }

                    // handles fields with tablename.fieldname > because a group over tablename i necessary
                    string sqlForTargetFields = String.Format("Select Top(1) * from ({0}) as Datasource Where {1}",
                        genericElementSource.ResourceDataSourceQueryOrTable, wherePart.ToString()
                        );

                    // Top(1) with the literal key filter reads one matching row mainly for its
                    // column metadata, which says which base table each column comes from.
                    fill.Fill(grs, sqlForTargetFields);
                    // Columns without a base table, such as computed expressions, are dropped; the
                    // rest are grouped so that each source table gets its own UPDATE.
                    var groupedDataBases = grs.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName);
                    ((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
                    // The transaction begins after the metadata read, so that SELECT runs outside
                    // it.
                    inTransaction = true;
                    // One UPDATE per base table; a table with no writable payload field is
                    // skipped.
                    foreach (var baseTableNames in groupedDataBases)
                    {
                        var tableoldColumnsInformation = baseTableNames.ToList();
                        var setPart = new StringBuilder();

                        // checking properties which belong to table via grs
                        foreach (var fieldname in dataContainer.FieldNames)
                        {
                            // A payload field is written only if this table has a column of
                            // exactly that name, the property allows PUT, and it is not a unique
                            // key, so key values are never changed by an update.
                            var tempDataBaseInfo = tableoldColumnsInformation.FirstOrDefault(c => c.Name.Equals(fieldname));
                            if (tempDataBaseInfo == null || !resourceDefinition.Properties[fieldname].CanPut || resourceDefinition.Properties[fieldname].IsUniqueKey)
                                continue;
                            // fill the parameters for update
                            if (resourceDefinition.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                // A Guid column exposed as a string gets length 36, the length of
                                // a Guid in its default text form, so the length check below has a
                                // limit.
                                if (tempDataBaseInfo.DataType == typeof(Guid)) tempDataBaseInfo.MaxLength = Guid.NewGuid().ToString().Length;
                                if (dataContainer[fieldname] != null)
                                {
                                    // Text longer than the column's MaxLength is rejected before
                                    // the UPDATE. Example: 12 characters for a column of MaxLength
                                    // 10 throw here, and the outer catch rolls back the updates
                                    // already made to other tables.
                                    if (dataContainer[fieldname].ToString().Length > tempDataBaseInfo.MaxLength)
                                    {
                                        // the database can raise an exception, which cannot be catched, because this is called too deeply by database-stack
                                        throw new Exception(String.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, tempDataBaseInfo.MaxLength));
                                    }
                                }
                                // Set parameters are named after the field itself, matching the
                                // @Field references in setPart.
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(string) });
                            }
                            else if (resourceDefinition.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(DateTime) });
                            else if (resourceDefinition.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                // Null booleans stay null; other values become -1 or 0, as for key
                                // booleans.
                                if (dataContainer[fieldname] != null)
                                {
                                    whereParameter.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = Convert.ToBoolean(dataContainer[fieldname]) ? -1 : 0,
                                        ValueType = typeof(short)
                                    });

                                }
                                else
                                    whereParameter.Add(new ParameterFieldValueTypeItem
                                    {
                                        ParameterName = fieldname,
                                        Value = dataContainer[fieldname], 
                                        ValueType = typeof(short)
                                    });

                            }
                            else if ((tempDataBaseInfo.DataType == typeof(byte)) && (resourceDefinition.Properties[fieldname].Type == BasicType.BasicInt32Type))
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = tempDataBaseInfo.DataType });
                            else
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = tempDataBaseInfo.DataType });
                            // setPart joins 'Column = @Column' pairs with commas. Example: Name
                            // and Preis give 'Name = @Name , Preis = @Preis '.
                            if (setPart.Length > 0)
                            {
                                setPart.Append(", ");
                            }
                            setPart.AppendFormat("{0} = @{1} ", tempDataBaseInfo.Name, tempDataBaseInfo.Name);
                        }

                        // A table none of whose columns receive a payload value gets no statement.
                        if (setPart.Length == 0)
                            continue;
                        var query = new StringBuilder();
                        // Example: "UPDATE Table1 set Name = @Name , Preis = @Preis  Where Mandant
                        // = @KeyMandant And Nummer = @KeyNummer ".
                        query.AppendFormat("UPDATE {0} set {1} ", baseTableNames.Key, setPart.ToString());
                        query.AppendFormat("Where {0} ", whereConditionParameter.ToString());

                        // start updating
                        try
                        {
                            var command = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                            command.Behaviour = GenericCommandBehaviour.SequentialAccess;
                            command.UseEnhancedTimeout = true;
                            command.CommandText = query.ToString();
                            // The list passed in holds the key parameters plus every set parameter
                            // added so far, including those from earlier tables.
                            command.AppendInParameterWithParameterValues(whereParameter);
                            // The affected row count is not evaluated, so an UPDATE that matches
                            // no row raises no error here.
                            var recordsAffected = command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // Cleared before rolling back, so the outer catch does not roll back a
                            // second time; the exception is then rethrown.
                            inTransaction = false;
                            ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                            throw;
                        }
                    }
                    ((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
                    // Committed once every table's UPDATE has run, so all base tables change
                    // together or not at all.
                    inTransaction = false;

                    //last command is to read the updated value
                    // handles fields with tablename.fieldname > because a group over tablename i necessary
                    string sql = String.Format("Select * from ({0}) as Datasource Where {1}",
                        genericElementSource.ResourceDataSourceQueryOrTable, wherePart.ToString()
                        );
                    GenericRowSet generics = new GenericRowSet();
                    // The row is re-read through the data source with the literal key filter, so
                    // joined or computed columns come back as they are after the update.
                    fill.Fill(generics, sql);
                    dataresultSet = generics.ToDataContainerSet(resourceDefinition);
                    // Child lists are handled only for resource URLs and only after the parent
                    // commit; each UpdateChild call uses its own transactions, so a child failure
                    // does not undo the committed parent.
                    if (!isSDataPropertyRequest)
                    {
                        //// handle children of the master - delete and insert action
                        //// this part is only supporting update, insert
                        //// unsupported delete action because we have no force deleting flag in sdata update directive

                        var resourceListProperties = resourceDefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                        // Materialised once, so the nested loops do not re-run the filter for
                        // every row.
                        var resourceproperties = resourceListProperties as PropertyDefinition[] ?? resourceListProperties.ToArray();

                        foreach (var dataResult in dataresultSet)
                        {
                            foreach (var childResourceListProperty in resourceproperties)
                            {
                                // Child lists that do not allow PUT stay untouched even when the
                                // payload contains them.
                                if (!childResourceListProperty.CanPut)
                                    continue;

                                // get child parent keys. this is returned due resourceDataSource, which contains a list of child node fo the resource DataSource definition
                                var parentToChildFields = genericElementSource.ChildResourcesParentToChildFields[childResourceListProperty.Name];
                                // Parent key values are turned into strings for UpdateChild's
                                // string dictionary; a null parent value makes ToString throw.
                                var parentToChildKeyValues = parentToChildFields.ToDictionary(parentKey => parentKey, parentKey => dataResult.GetValue<object>(parentKey).ToString());
                                string childResourceName = childResourceListProperty.Name.Replace("--list", "");
                                // Only child sets present in the payload under the child resource
                                // name are updated, and the returned set is attached to the
                                // re-read parent.
                                var updatedChildDataSet = dataContainer.GetChild<DataContainerSet>(childResourceName);
                                if (updatedChildDataSet != null)
                                {
                                    dataResult.AddChild(childResourceName, UpdateChild(childResourceName, parentToChildKeyValues, contractDefinition.ResourceDefinitions, updatedChildDataSet));
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rolls back only if the inner catch has not already done so.
                    if (inTransaction)
                        ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                    throw;
                }

                // Return the updated data container.
                var response = this.CreateContainerSetResponse(dataresultSet, true);
                return response;
            }
            catch (Exception exc)
            {
                // Logs any failure, including key or length errors, and returns it as an error
                // response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Updates the child.
        /// </summary>
        /// <param name="childResourceName">Name of the child resource.</param>
        /// <param name="parentToChildKeyValues">The parent to child key values.</param>
        /// <param name="resourceDefinitions">The resource definitions.</param>
        /// <param name="dataChildSet">The child data set.</param>
        /// <returns>
        /// DataContainerSet.
        /// </returns>
        /// <exception cref="System.Exception">Datasource definition is empty!
        /// or
        /// No datasource definition found!</exception>
        private static DataContainerSet UpdateChild(string childResourceName,
            Dictionary<string, string> parentToChildKeyValues,
            ResourceDefinitionCollection resourceDefinitions,
            DataContainerSet dataChildSet)
        {
            // Updates each child container of the payload set, one transaction per child, and
            // returns the re-read children. A child's key is the parent-to-child values plus any
            // child unique keys not among them, taken from the child payload or, for Mandant, from
            // the current Id. The same dictionary serves every child, so each child overwrites the
            // previous child's key values. Throws when no data source is defined or a key is
            // missing.
            var mandant = ServiceContext.Current.Mandant;
            var grs = new GenericRowSet();
            var fill = new GenericRowSetAdapter(mandant.MainDevice);
            DataContainerSet dataresultSet = new DataContainerSet();
            // The child definition and the data source are both looked up by the child resource
            // name, as ResolveChild does.
            ResourceDefinition childResourceDefinition = resourceDefinitions.GetByPluralName(childResourceName);
            var genericChildElementSource =
                SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (genericChildElementSource == null)
                throw new Exception("No datasource definition found!");
            if (string.IsNullOrEmpty(genericChildElementSource.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // build the update statement
            var deterMandatoryFields = childResourceDefinition.Properties.Where(p => p.IsUniqueKey).Select(p => p.Name).ToList();
            // Computed once: the child's unique keys that the parent values do not cover.
            var missingMandatoryFields = deterMandatoryFields.Except(parentToChildKeyValues.Keys).ToList();
            for (int k = 0; k < dataChildSet.Count; k++)
            {
                var dataChild = dataChildSet.GetItem(k);
                // The loop walks a copy because the Mandant branch removes entries from
                // missingMandatoryFields while it runs.
                var missingMandatoryFieldsCopy = missingMandatoryFields.ToList();
                foreach (var missingMandatoryField in missingMandatoryFieldsCopy)
                {
                    if (missingMandatoryField.ToLower() == "mandant")
                    {
                        // Mandant is added once to the shared dictionary and removed from the
                        // list, so later children do not Add it again, which would throw on the
                        // duplicate key.
                        parentToChildKeyValues.Add("Mandant", mandant.Id.ToString());
                        missingMandatoryFields.Remove(missingMandatoryField);
                    }
                    else
                    {
                        if (!dataChild.ContainsField(missingMandatoryField))
                            throw new DataMissingPrimaryKeyException(String.Format("Childrenpayload: Mandatory unique field '{0}' not found in payload!", missingMandatoryField));

                        var fieldValue = dataChild.GetValue<object>(missingMandatoryField).ToString();
                        if (String.IsNullOrWhiteSpace(fieldValue))
                        {
                            throw new DataMissingPrimaryKeyException(String.Format("Mandatory unique field '{0}' not found!", missingMandatoryField));
                        }

                        // Other missing keys are overwritten per child: child 1 with Pos 1 and
                        // child 2 with Pos 2 each get their own Pos in the WHERE.
                        if (parentToChildKeyValues.ContainsKey(missingMandatoryField))
                        {
                            parentToChildKeyValues[missingMandatoryField] = fieldValue;
                        }
                        else
                        {
                            parentToChildKeyValues.Add(missingMandatoryField, fieldValue);
                        }

                    }
                }

                // Same role as in Update, scoped to this child's transaction.
                var inTransaction = false;
                try
                {
                    // Same two WHERE texts as in Update: literals for the SELECTs and @Key
                    // parameters for the UPDATE.
                    var wherePart = new StringBuilder();
                    var whereParameter = new List<ParameterFieldValueTypeItem>();
                    // prepare the parameter for update and insert
                    var wherePartID = new StringBuilder();
                    foreach (var item in parentToChildKeyValues)
                    {
                        if (wherePart.Length > 0)
                            wherePart.Append("And ");
                        if (wherePartID.Length > 0)
                            wherePartID.Append("And ");
                        dynamic value = null;
                        if (childResourceDefinition.Properties[item.Key].Type == BasicType.BasicStringType)
                        {
                            value = String.Format("'{0}'", item.Value.Replace("'", "''"));
                            whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = typeof(string) });
                        }
                        else if (childResourceDefinition.Properties[item.Key].Type == BasicType.BasicBooleanType)
                        {
                            // Boolean keys become -1 or 0, stored as short.
                            value = Convert.ToBoolean(item.Value) ? -1 : 0;
                            whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = value, ValueType = typeof(short) });
                        }
                        else
                        {
                            value = String.Format("'{0}'", item.Value.Replace("'", "''"));
                            whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = "Key" + item.Key, Value = item.Value, ValueType = ((BasicType)childResourceDefinition.Properties[item.Key].Type).SystemType });
                        }
                        wherePart.AppendFormat("{0} = {1} ", item.Key, value);
                        wherePartID.AppendFormat("{0} = @Key{1} ", item.Key, item.Key);
                    }

                    // handles fields with tablename.fieldname > because a group over tablename i necessary
                    string sqlForTargetFields = String.Format("Select Top(1) * from ({0}) as Datasource Where {1}",
                        genericChildElementSource.ResourceDataSourceQueryOrTable, wherePart.ToString()
                        );

                    // Column metadata from one matching child row decide the base tables, as in
                    // Update.
                    fill.Fill(grs, sqlForTargetFields);
                    var groupedDataBases = grs.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName);
                    ((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
                    // A new transaction for each child, begun after the metadata read.
                    inTransaction = true;
                    foreach (var baseTableNames in groupedDataBases)
                    {
                        var tableoldColumnsInformation = baseTableNames.ToList();

                        var query = new StringBuilder();
                        var setPart = new StringBuilder();

                        // checking properties which belong to table via grs
                        foreach (var fieldname in dataChild.FieldNames)
                        {
                            var tempDataBaseInfo = tableoldColumnsInformation.FirstOrDefault(c => c.Name.Equals(fieldname));
                            // Same write rules as for the parent: an existing column, PUT allowed,
                            // and not a unique key.
                            if (tempDataBaseInfo == null || !childResourceDefinition.Properties[fieldname].CanPut || childResourceDefinition.Properties[fieldname].IsUniqueKey)
                                continue;
                            // build the parameter for sql update - only changed columns will include in update command
                            // fill the parameters for update
                            if (childResourceDefinition.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                // Guid columns read as strings get the 36-character Guid text
                                // length as their limit.
                                if (tempDataBaseInfo.DataType == typeof(Guid)) tempDataBaseInfo.MaxLength = Guid.NewGuid().ToString().Length;
                                if (dataChild[fieldname] != null)
                                {
                                    // Text longer than MaxLength is rejected before any UPDATE for
                                    // this child runs.
                                    if (dataChild[fieldname].ToString().Length > tempDataBaseInfo.MaxLength)
                                    {
                                        // the database can raise an exception, which cannot be catched, because this is called too deeply by database-stack
                                        throw new Exception(String.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, tempDataBaseInfo.MaxLength));
                                    }
                                }
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataChild[fieldname], ValueType = typeof(string) });
                            }
                            else if (childResourceDefinition.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataChild[fieldname], ValueType = typeof(DateTime) });
                            else if (childResourceDefinition.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {if (dataChild[fieldname] != null)
                                whereParameter.Add(new ParameterFieldValueTypeItem
                                {
                                    ParameterName = fieldname,
                                    Value = Convert.ToBoolean(dataChild[fieldname]) ? -1 : 0,
                                    ValueType = typeof(short)
                                });
                            else
                                whereParameter.Add(new ParameterFieldValueTypeItem
                                {
                                    ParameterName = fieldname,
                                    Value = dataChild[fieldname],
                                    ValueType = typeof(short)
                                });
                            }
                            else if ((tempDataBaseInfo.DataType == typeof(byte)) && (childResourceDefinition.Properties[fieldname].Type == BasicType.BasicInt32Type))
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataChild[fieldname], ValueType = tempDataBaseInfo.DataType });
                            else
                                whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataChild[fieldname], ValueType = tempDataBaseInfo.DataType });
                            if (setPart.Length > 0)
                            {
                                setPart.Append(", ");
                            }
                            // Each written column is referenced as @Column, matching the parameter
                            // added just above.
                            setPart.AppendFormat("{0} = @{1} ", tempDataBaseInfo.Name, tempDataBaseInfo.Name);
                        }

                        if (setPart.Length == 0)
                            continue;
                        // Example: "UPDATE Table1 set Menge = @Menge  Where Mandant = @KeyMandant
                        // And Pos = @KeyPos ".
                        query.AppendFormat("UPDATE {0} set {1} ", baseTableNames.Key, setPart.ToString());
                        query.AppendFormat("Where {0} ", wherePartID.ToString());

                        // start updating
                        try
                        {
                            var command = ((GenericDevice)mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                            command.Behaviour = GenericCommandBehaviour.SequentialAccess;
                            command.UseEnhancedTimeout = true;
                            command.CommandText = query.ToString();
                            // Receives key parameters and all set parameters collected for this
                            // child so far.
                            command.AppendInParameterWithParameterValues(whereParameter);
                            var recordsAffected = command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // Cleared first so the outer catch skips its rollback; the exception
                            // is then rethrown.
                            inTransaction = false;
                            ((GenericDevice)ServiceContext.Current.Mandant.MainDevice).GenericConnection.RollbackTransaction();
                            throw;
                        }
                    }
                    ((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
                    // Each child commits on its own, so children updated before a failing one stay
                    // committed.
                    inTransaction = false;

                    // handles fields with tablename.fieldname > because a group over tablename i necessary
                    string sql = String.Format("Select * from ({0}) as Datasource Where {1}",
                        genericChildElementSource.ResourceDataSourceQueryOrTable, wherePart.ToString()
                        );

                    GenericRowSet generics = new GenericRowSet();
                    fill.Fill(generics, sql);

                    // A single container holding this child's re-read row is added to the result
                    // set.
                    dataresultSet.Add(generics.ToDataContainer(childResourceDefinition));
                }
                catch (Exception)
                {
                    if (inTransaction)
                        ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                    throw;
                }
            }
            // Reached only when every child succeeded; the first failure leaves the method through
            // the rethrow.
            return dataresultSet;
        }

        /// <summary>
        /// Creates the specified resource.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        protected override SDataResponse Create(SDataRequest request)
        {
            // Inserts a resource or property item. For each base table behind the data source it
            // builds one INSERT from required key columns, the Mandant and TAN columns known from
            // the table info, and the payload's postable fields, then runs it in its own short
            // transaction. An identity value from SCOPE_IDENTITY helps re-read the new row, which
            // is returned with status 201 Created.
            var mandant = ServiceContext.Current.Mandant;
            var grs = new GenericRowSet();
            var fill = new GenericRowSetAdapter(mandant.MainDevice);
            try
            {
                // A resource named InvalidateSchema only produces the schema invalidation
                // response.
                if (StringHelper.AreEqual(this.ResourceKindDefinition.Name, "InvalidateSchema"))
                    return SDataHelpers.CreateSchemaInvalidateResponse();
                var url = request.RequestContext.ParsedUri;
                if ((url.UrlType != SDataUrlType.Property) && (url.UrlType != SDataUrlType.Resource) && (url.UrlType != SDataUrlType.ResourceCollection))
                    return new SDataErrorResponse(new Exception("Wrong SData url type. Currently only supporting: property, resource, resourcecollection "));
                // For a property URL, the body and the definition belong to the first property
                // segment.
                bool isSDataPropertyRequest = url.UrlType == SDataUrlType.Property;
                // up to now this is only supported for daltetecGenericCustomSourceHandler
                // If the url type is 'Property', then we need to fetch the body of the patch as a 'DataContainerProperty',otherwise, we fetch it as a 'DataContainer'.
                DataContainer dataContainer = isSDataPropertyRequest
                                                  ? request.GetContentAsDataContainerProperty(this.GetSettings())
                                                  : request.GetContentAsDataContainer<DataContainer>(this.GetSettings());

                // Get the respective resource definition.
                var propertyName = isSDataPropertyRequest
                                       ? this.Request.RequestContext.ParsedUri.PropertySegments[0].Text
                                       : string.Empty;
                var resourceDefinition = isSDataPropertyRequest
                                             ? this.ContractDefinition.ResourceDefinitions.GetByPluralName(propertyName)
                                             : this.ResourceKindDefinition;

                // Try to update the resource.
                if (!resourceDefinition.CanPost)
                {
                    return isSDataPropertyRequest
                               ? new SDataErrorResponse(new Exception("Property is not createable!"))
                               : new SDataErrorResponse(new Exception("Resource is not createable!"));
                }

                // Looked up by PluralName, as in Update.
                var genericElementSource = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceDefinition.PluralName);
                if (genericElementSource == null) return new SDataErrorResponse(new Exception("No datasource definition found!"));
                if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable)) return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                DataContainerSet dataresultSet = null;
                // On a property URL, holds the selector's Key:=Value pairs, which supply column
                // values for the new row.
                var pairs = new Dictionary<string, string>();

                // parse uniqueKey=value;anotherKey=value from url - all unique keys must provided in sdata-url
                #region checking unique keys
                if (isSDataPropertyRequest)
                {
                    // this solution only suits for CRM-Portal, because the child element must not be unique
                    var filterContent = request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'")).TrimEnd(Convert.ToChar("'"))
                        .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    // Only property URLs read the selector; a resource URL relies on the payload
                    // alone.
                    foreach (var keyvalues in filterContent)
                    {
                        var currentCondition = keyvalues;
                        if (string.IsNullOrEmpty(currentCondition))
                            continue;
                        var keyvalue = currentCondition.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                        // Keys that name no property of the definition are dropped; a duplicate
                        // key makes Add throw.
                        if (resourceDefinition.Properties.FirstOrDefault(r => r.Name == keyvalue[0]) == null) continue;
                        pairs.Add(keyvalue[0], keyvalue[1]);
                    }
                }
                #endregion

                // primary key value will be determined via settings after inserting because only the table knowns wich autoincrement fieldname it has

                try
                {
                    // Set by the first autoincrement column met in the payload. It is declared
                    // outside the table loop, so it stays true for every later base table too.
                    var wasAutoIncrementSet = false;
                    // Receives the SCOPE_IDENTITY result and replaces @NewAutoID in the final
                    // re-read; it stays 0 when no identity column was met.
                    var primaryKeyValue = 0;
                    // condition for reading the inserted row
                    var wherePart = new StringBuilder();
                    // string.Format needs to define at least '{0}'
                    string sqlForAllColumns = String.Format("Select Top(1) * from ({0}) as Datasource Where 1=0",
                         genericElementSource.ResourceDataSourceQueryOrTable
                        );
                    // 'Where 1=0' returns no rows but still the column metadata, which is all that
                    // is needed to find base tables and column properties.
                    fill.Fill(grs, sqlForAllColumns);

                    // Columns are grouped by base table so each table gets its own INSERT; columns
                    // without a base table are dropped.
                    var groupedDataBases = grs.Columns.Where(tablefilter => !String.IsNullOrWhiteSpace(tablefilter.BaseTableName)).GroupBy(col => col.BaseTableName);
                    foreach (var baseTableNames in groupedDataBases)
                    {
                        var queryStringColumns = new StringBuilder();
                        var queryStringValues = new StringBuilder();
                        // Filled from the table lookups below; only when both know the table is
                        // the table-info branch used.
                        ITableInfo cachedDataTable = null;
                        ITableInfo productiveTable = null;
                        List<ColumnInfo> genericDataTableColumnInformation = null;
                        // transaction parameter information
                        var whereParameter = new List<ParameterFieldValueTypeItem>();

                        try
                        {
                            // main issue is that we have the information about autoincrementfields only on table side
                            productiveTable = MainEntityTableInfo.Instance.GetTableInfo(baseTableNames.Key);
                            // A KeyNotFoundException from either lookup is swallowed, leaving the
                            // variable null, so the generic column branch takes over.
                            cachedDataTable = ((ITableInfoProvider)((GenericDevice)mandant.MainDevice).SchemaInfoProvider).GetTableInfo(baseTableNames.Key);
                        }
                        catch (KeyNotFoundException) { };

                        // Generic branch: columns come from the result metadata, and only
                        // non-autoincrement primary key columns are added here; the rest come from
                        // the payload loop below.
                        if ((cachedDataTable == null) || (productiveTable == null))
                        {
                            //sql command for insert
                            genericDataTableColumnInformation = baseTableNames.ToList();
                            foreach (var col in genericDataTableColumnInformation)
                            {
                                // database can't assign autoincrementfields; further on this field should NOT be set via userinput
                                if (!col.IsPrimaryKey || col.IsAutoIncrement) continue;

                                // The first column opens the lists with '(' and ' Values(', and
                                // later ones add ', '. Example: Mandant then Nummer give
                                // '(Mandant, Nummer' and ' Values(@Mandant, @Nummer'; the closing
                                // brackets follow after all columns.
                                queryStringColumns.Append(queryStringColumns.Length == 0 ? "(" : ", ");
                                queryStringValues.Append(queryStringValues.Length == 0 ? " Values(" : ", ");
                                if (wherePart.Length > 0)
                                {
                                    wherePart.Append("and ");
                                }

                                // A Mandant key column always takes the current Mandant Id,
                                // ignoring payload and URL; the same value goes into wherePart so
                                // the re-read finds the new row.
                                if (col.Name.ToLower().Equals("mandant"))
                                {
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = col.Name, Value = mandant.Id, ValueType = ((BasicType)resourceDefinition.Properties[col.Name].Type).SystemType });
                                    queryStringColumns.AppendFormat("{0}", col.Name);
                                    queryStringValues.AppendFormat("@{0}", col.Name);
                                    wherePart.AppendFormat("{0}={1} ", col.Name, mandant.Id);
                                }
                                else
                                {
                                    // in this case insert primary keys - in this case providation of primary keys is mandatory
                                    if (isSDataPropertyRequest && pairs.ContainsKey(col.Name))
                                    {
                                        string temppropertyvalue;
                                        if (!pairs.TryGetValue(col.Name, out temppropertyvalue))
                                        {
                                            throw new Exception("Getting property key value failed.");
                                        }

                                        whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = col.Name, Value = temppropertyvalue, ValueType = ((BasicType)resourceDefinition.Properties[col.Name].Type).SystemType });
                                        queryStringColumns.AppendFormat("{0}", col.Name);
                                        queryStringValues.AppendFormat("@{0}", col.Name);
                                        wherePart.AppendFormat("{0}='{1}' ", col.Name, temppropertyvalue.Replace("'", "''"));
                                    }
                                    else
                                    {
                                        // Otherwise, the key comes from the payload;
                                        // Convert.ToString with the invariant culture keeps
                                        // numbers culture-neutral in wherePart, so 1.5 stays
                                        // '1.5'.
                                        whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = col.Name, Value = dataContainer[col.Name], ValueType = ((BasicType)resourceDefinition.Properties[col.Name].Type).SystemType });
                                        queryStringColumns.AppendFormat("{0}", col.Name);
                                        queryStringValues.AppendFormat("@{0}", col.Name);
                                        wherePart.AppendFormat("{0}='{1}' ", col.Name, Convert.ToString(dataContainer[col.Name], CultureInfo.InvariantCulture).Replace("'", "''"));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // handle the special setting of the OfficeLine properties
                            genericDataTableColumnInformation = cachedDataTable.Columns.ToList();
                            // Table-info branch: columns come from the cached schema, and the
                            // Mandant and TAN values are written as literals in the VALUES list
                            // rather than as parameters.
                            if (productiveTable.SupportsMandantColumn)
                            {
                                // Mandant comes first, so no comma is needed before it; later
                                // columns see a non-empty list and prepend ', '.
                                if (queryStringColumns.Length == 0)
                                    queryStringColumns.Append("(");
                                queryStringColumns.Append("Mandant");
                                if (queryStringValues.Length == 0)
                                    queryStringValues.Append(" Values(");
                                queryStringValues.AppendFormat(" {0}", mandant.Id);
                                if (wherePart.Length > 0)
                                {
                                    wherePart.Append("and ");
                                }
                                // The same Id goes into wherePart so the re-read can find the
                                // inserted row.
                                wherePart.AppendFormat("Mandant={0} ", mandant.Id);
                            }

                            //nice to have - not ready for all databases
                            if (productiveTable.SupportsTanColumn)
                            {
                                // A TAN column gets the value from mandant.GetTan for this table,
                                // quoted when the column is a string, and is also added to
                                // wherePart to target the new row.
                                if (productiveTable.TanColumn != null)
                                {
                                    queryStringColumns.Append(queryStringColumns.Length == 0 ? "(" : ", ");
                                    queryStringValues.Append(queryStringValues.Length == 0 ? " Values(" : ", ");
                                    queryStringColumns.AppendFormat("{0}", productiveTable.TanColumn.Name);
                                    var tanvalue = mandant.GetTan(productiveTable.Name);
                                    string tanstringvalue = (productiveTable.TanColumn.DataType == typeof(String)) ? String.Format("'{0}'", tanvalue) : tanvalue.ToString();
                                    queryStringValues.AppendFormat("{0}", tanstringvalue);
                                    if (wherePart.Length > 0)
                                    {
                                        wherePart.Append("and ");
                                    }
                                    wherePart.AppendFormat("{0}={1} ", productiveTable.TanColumn.Name, tanstringvalue);
                                }
                            }
                        }

                        // Payload fields that match a column name exactly are added. Autoincrement
                        // columns are only noted for the re-read, and unique keys and non-postable
                        // properties are skipped, so key values come only from the branches above.
                        foreach (var fieldname in dataContainer.FieldNames)
                        {
                           var currentColumn = genericDataTableColumnInformation.FirstOrDefault(c => c.Name.Equals(fieldname));
                            if (currentColumn == null)
                                continue;
                            // Only the first autoincrement column adds 'Column=@NewAutoID' to
                            // wherePart; the placeholder is replaced by the identity value before
                            // the re-read. Example: ID with new identity 42 becomes 'ID=42'.
                            if (currentColumn.IsAutoIncrement && !wasAutoIncrementSet)
                            {
                                wasAutoIncrementSet = true;
                                if (wherePart.Length > 0)
                                {
                                    wherePart.Append("and ");
                                }
                                wherePart.AppendFormat("{0}=@{1} ", currentColumn.Name, "NewAutoID");
                            }

                            // check also for property access right - Readonly / Unique (keyfield)
                            if (!resourceDefinition.Properties[fieldname].CanPost || resourceDefinition.Properties[fieldname].IsUniqueKey)
                                continue;

                            // check for isolated property update request (sdata url)
                            var isExisting = false;
                            // Marks a field also given in the URL selector; on a property URL,
                            // that selector value wins over the payload.
                            isExisting = pairs.ContainsKey(fieldname);

                            // fill the parameters for insert
                            if (resourceDefinition.Properties[fieldname].Type == BasicType.BasicStringType)
                            {
                                // Guid columns read as strings get the 36-character Guid text
                                // length as their limit.
                                if (currentColumn.DataType == typeof(Guid)) currentColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                string tempValue;
                                if ((isSDataPropertyRequest) && (isExisting) && (pairs.TryGetValue(fieldname, out tempValue)))
                                {
                                    // A selector value longer than the column's MaxLength is
                                    // rejected before any INSERT for this table.
                                    if (tempValue.Length > currentColumn.MaxLength)
                                    {
                                        // the database can raise an exception, which cannot be catched, because this is called too deeply by database-stack
                                        throw new Exception(String.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, currentColumn.MaxLength));
                                    }
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = tempValue, ValueType = typeof(string) });
                                }
                                else
                                {
                                    if (dataContainer[fieldname] != null)
                                    {
                                        // The same length check for the payload value; null values
                                        // skip it and are passed as null.
                                        if (dataContainer[fieldname].ToString().Length > currentColumn.MaxLength)
                                        {
                                            // the database can raise an exception, which cannot be catched, because this is called too deeply by database-stack
                                            throw new Exception(String.Format("The content of '{0}' is too long. Maxlength={1}", fieldname, currentColumn.MaxLength));
                                        }
                                    }
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(string) });
                                }
                            }
                            else if (resourceDefinition.Properties[fieldname].Type == BasicType.BasicDateTimeType)
                            {
                                // Selector values for dates and the types below are passed as the
                                // raw URL text, with the matching ValueType.
                                if ((isSDataPropertyRequest) && (isExisting) && (pairs.ContainsKey(fieldname)))
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = pairs.First(temp => temp.Key.Equals(fieldname)).Value, ValueType = typeof(DateTime) });
                                else
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(DateTime) });
                            }
                            else if (resourceDefinition.Properties[fieldname].Type == BasicType.BasicBooleanType)
                            {
                                // Booleans from the selector or payload become -1 or 0 as short; a
                                // null payload value stays null.
                                if ((isSDataPropertyRequest) && (isExisting) && (pairs.ContainsKey(fieldname)))
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (Convert.ToBoolean(pairs.First(temp => temp.Key.Equals(fieldname)).Value)) ? -1 : 0, ValueType = typeof(short) });
                                else
                                {
                                    whereParameter.Add((dataContainer[fieldname] != null) ? new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = (Convert.ToBoolean(dataContainer[fieldname])) ? -1 : 0, ValueType = typeof(short) }
                                        : new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = typeof(short) });
                                }
                            }
                            else if ((currentColumn.DataType == typeof(byte)) && (resourceDefinition.Properties[fieldname].Type == BasicType.BasicInt32Type))
                            {
                                // An Int32 property on a byte (tinyint) column is passed with the
                                // column's byte type.
                                if ((isSDataPropertyRequest) && (isExisting) && (pairs.ContainsKey(fieldname)))
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = pairs.First(temp => temp.Key.Equals(fieldname)).Value, ValueType = currentColumn.DataType });
                                else
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = currentColumn.DataType });
                            }
                            else
                            {
                                if ((isSDataPropertyRequest) && (isExisting) && (pairs.ContainsKey(fieldname)))
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = pairs.First(temp => temp.Key.Equals(fieldname)).Value, ValueType = ((BasicType)resourceDefinition.Properties[fieldname].Type).SystemType });
                                else
                                    whereParameter.Add(new ParameterFieldValueTypeItem { ParameterName = fieldname, Value = dataContainer[fieldname], ValueType = ((BasicType)resourceDefinition.Properties[fieldname].Type).SystemType });
                            }
                            // Each field adds its column name and a parameter of the same name to
                            // the two lists.
                            queryStringColumns.Append(queryStringColumns.Length == 0 ? "(" : ", ");
                            queryStringValues.Append(queryStringValues.Length == 0 ? " Values(" : ", ");
                            queryStringColumns.AppendFormat("{0}", currentColumn.Name);
                            queryStringValues.AppendFormat("@{0}", currentColumn.Name);

                            // Used selector values are removed from pairs, so the leftover loop
                            // below only handles selector keys that had no payload field.
                            if (isSDataPropertyRequest && isExisting)
                            {
                                pairs.Remove(fieldname);
                            }
                        }
                        // Leftover selector keys for postable, non-key columns are written as
                        // inline literals, not as parameters. Strings are quoted with doubled
                        // quotes, dates use 'yyyy-MM-ddTHH:mm:ss.fff', booleans become -1 or 0,
                        // bytes go through Convert.ToByte, and everything else is quoted.
                        if (isSDataPropertyRequest && (pairs != null))
                            foreach (var column in pairs)
                            {
                                var tempDataColumn = genericDataTableColumnInformation.FirstOrDefault(c => c.Name.Equals(column.Key));
                                if ((tempDataColumn == null)
                                    || !resourceDefinition.Properties[column.Key].CanPost
                                    || resourceDefinition.Properties[column.Key].IsUniqueKey)
                                    continue;

                                dynamic value = null;
                                if (resourceDefinition.Properties[column.Key].Type == BasicType.BasicStringType)
                                {
                                    if (tempDataColumn.DataType == typeof(Guid)) tempDataColumn.MaxLength = Guid.NewGuid().ToString().Length;
                                    // Overlong selector text is rejected with the column's limit
                                    // in the message.
                                    if (column.Value.Length > tempDataColumn.MaxLength)
                                    {
                                        throw new Exception(String.Format("The content of '{0}' is too long. Maxlength={1}", column.Key, tempDataColumn.MaxLength));
                                    }
                                    // escape single quote representation
                                    value = String.Format("'{0}'", column.Value.Replace("'", "''"));
                                }
                                else if (resourceDefinition.Properties[column.Key].Type == BasicType.BasicDateTimeType)
                                {
                                    // DateTime.Parse reads the URL text in the current culture
                                    // before it is formatted as an ISO-like literal.
                                    value = String.Format("'{0:yyyy-MM-dd}T{0:HH:mm:ss.fff}'", DateTime.Parse(column.Value));
                                }
                                else if (resourceDefinition.Properties[column.Key].Type == BasicType.BasicBooleanType)
                                {
                                    value = Convert.ToBoolean(column.Value) ? -1 : 0;
                                }
                                else if ((tempDataColumn.DataType == typeof(byte)) && (resourceDefinition.Properties[column.Key].Type == BasicType.BasicInt32Type))
                                {
                                    value = Convert.ToByte(column.Value);
                                }
                                else
                                {
                                    value = String.Format("'{0}'", column.Value.Replace("'", "''"));
                                }

                                queryStringColumns.Append(queryStringColumns.Length == 0 ? "(" : ", ");
                                queryStringValues.Append(queryStringValues.Length == 0 ? " Values(" : ", ");
                                queryStringColumns.AppendFormat("{0}", tempDataColumn.Name);
                                queryStringValues.AppendFormat("{0}", value ?? "NULL");
                            }

                        // Both lists are closed here. Example: "INSERT INTO Table1 (Mandant, Name)
                        // Values(@Mandant, @Name)".
                        queryStringColumns.Append(")");
                        queryStringValues.Append(")");
                        var query = new StringBuilder();
                        query.AppendFormat("INSERT INTO {0} {1} {2}", baseTableNames.Key, queryStringColumns.ToString(), queryStringValues.ToString());
                        // Identity tables append SELECT @NewAutoID = SCOPE_IDENTITY(), which
                        // returns the identity created by this INSERT in the same scope through
                        // the output parameter.
                        if (wasAutoIncrementSet)
                        {
                            // read database behaviour
                            // for autoincrement tables the identity must by used
                            query.AppendLine();
                            query.Append(" SELECT @NewAutoID = SCOPE_IDENTITY() ");
                        }
                        try
                        {
                            // insert with parameters
                            var command = ((GenericDevice)ServiceContext.Current.Mandant.MainDevice).GenericConnection.CreateSqlStringCommand();
                            command.Behaviour = GenericCommandBehaviour.SequentialAccess;
                            command.UseEnhancedTimeout = true;
                            command.CommandText = query.ToString();
                            // Receives the parameters gathered for this table only, since
                            // whereParameter is created anew per table.
                            command.AppendInParameterWithParameterValues(whereParameter);
                            // The output parameter is declared as int and read back with
                            // Convert.ToInt32.
                            if (wasAutoIncrementSet)
                            {
                                // continues the incremental index
                                command.AppendOutParameter("NewAutoID", typeof(int));
                            }
                            ((GenericDevice)mandant.MainDevice).GenericConnection.BeginTransaction();
                            // The transaction spans only this one INSERT; each base table commits
                            // on its own, so a failure on a later table leaves earlier tables'
                            // rows in place.
                            var recordsAffected = command.ExecuteNonQuery();
                            ((GenericDevice)mandant.MainDevice).GenericConnection.CommitTransaction();
                            if (wasAutoIncrementSet)
                            {
                                // The identity of the latest INSERT that requested it is what the
                                // re-read uses.
                                primaryKeyValue = Convert.ToInt32(command.GetParameterValue("NewAutoID"));
                            }
                        }
                        catch (Exception)
                        {
                            ((GenericDevice)mandant.MainDevice).GenericConnection.RollbackTransaction();
                            throw;
                        }
                    }

                    //last command is to read the updated value
                    string sql = String.Format("Select Top(1) * from ({0}) as Datasource Where {1}",
                         genericElementSource.ResourceDataSourceQueryOrTable,
                         wherePart.ToString().Replace("@NewAutoID", primaryKeyValue.ToString()) // try to reading the inserted autoincrement value                    
                        );
                    // The re-read uses wherePart with @NewAutoID replaced, for example 'Mandant=1
                    // and ID=42 '; Top(1) returns the first match.
                    GenericRowSet generics = new GenericRowSet();
                    fill.Fill(generics, sql);
                    // The inserted row is mapped onto the definition used for the insert.
                    dataresultSet = generics.ToDataContainerSet(resourceDefinition);
                }
                catch (Exception)
                {
                    throw;
                }

                var response = this.CreateContainerSetResponse(dataresultSet, true);
                // The created row is returned with status 201 Created.
                response.ResponseContext.StatusCode = HttpStatusCode.Created;
                return response;
            }
            catch (Exception exc)
            {
                // Any failure, including a partly inserted set of tables, is logged and returned
                // as an error response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Deletes the specified resource.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        protected override SDataResponse Delete(SDataRequest request)
        {
            // Deletion is passed on unchanged to the base handler.
            return base.Delete(request);
        }

        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            // Builds a template container for a new resource. Each writable column of the source
            // gets its property default, the current Mandant Id, or a value from the database
            // default helper, and unique keys are also collected into KeyValue. Child list
            // templates are attached when include is '$children'. The container gets a fresh GUID
            // as its ETag and is returned with status 200.
            var mandant = ServiceContext.Current.Mandant;
            var grs = new GenericRowSet();
            var fill = new GenericRowSetAdapter(mandant.MainDevice);
            var resourceDefinitions = this.Scope.Schema.GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;
            var resourcedefinition = resourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
            var resourceName = resourcedefinition.Name;
            // Looked up by Name, as in the read methods.
            var genericElementSource = SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(resourceName);
            if (genericElementSource == null)
                return new SDataErrorResponse(new Exception("No datasource definition found!"));
            if (string.IsNullOrEmpty(genericElementSource.ResourceDataSourceQueryOrTable))
                return new SDataErrorResponse(new Exception("Datasource definition is empty!"));

            try
            {
                // A source that the CharOccurence check treats as a query is wrapped in brackets
                // as a derived table; a plain table name is selected directly. Both get the alias
                // Datasource and are read with Top(1) for their column metadata.
                string sqlQueryString = genericElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3
                    ? String.Format("Select Top(1) * from ({0}) as Datasource", genericElementSource.ResourceDataSourceQueryOrTable)
                    : String.Format("Select Top(1) * from {0} as Datasource", genericElementSource.ResourceDataSourceQueryOrTable);
                fill.Fill(grs, sqlQueryString);

                var dataContainer = new DataContainer();
                // append virtual (e.g. $) and database fields
                for (int i = 0; i < grs.Columns.Count; i++)
                {
                    var columnInfo = grs.Columns[i];
                    var matchingPropertyFilter = resourcedefinition.Properties.FirstOrDefault(r => r.Name == columnInfo.Name);
                    // Columns with no matching property, or with a read-only property, are left
                    // out of the template.
                    if ((matchingPropertyFilter == null) || (matchingPropertyFilter.IsReadOnly)) continue;
                    // set default and mandatory columns as keyvalue paging
                    if (resourcedefinition.Properties.FirstOrDefault(r => r.Name == columnInfo.Name && r.IsUniqueKey) != null)
                    {
                        Object defaultDBvalue;
                        // Other key columns get their value from
                        // OLDataTableHelper.GetSqlDefaultValueParsed with the base table, column
                        // name and data type.
                        defaultDBvalue = (columnInfo.Name.ToLower() == "mandant") ?
                            (object)mandant.Id : OLDataTableHelper.GetSqlDefaultValueParsed(mandant, columnInfo.BaseTableName, columnInfo.Name, columnInfo.DataType);
                        dataContainer.KeyValue = dataContainer.KeyValue + columnInfo.Name + ":=" + Convert.ToString(defaultDBvalue) + ";";
                    }

                    // late setting of empty defaultvalues
                    if (columnInfo.Name.ToLower() == "mandant")
                        dataContainer[columnInfo.Name] = mandant.Id;
                    else
                        dataContainer[columnInfo.Name] = (matchingPropertyFilter.DefaultValue == null) ? OLDataTableHelper.GetSqlDefaultValueParsed(mandant, columnInfo.BaseTableName, columnInfo.Name, columnInfo.DataType) : matchingPropertyFilter.DefaultValue;
                }

                // Child templates are added only for include '$children', one per child list
                // property.
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    // Get all child resource list entry properties.
                    var childResourceListProperties = resourcedefinition.Properties.Where(p => p.Type.Name.Contains("--list"));
                    foreach (var childResourceListProperty in childResourceListProperties )
                    {
                        // get child parent keys. this is returned due resourceDataSource, which contains a list of child node fo the resource DataSource definition
                        var parentToChildFields = genericElementSource.ChildResourcesParentToChildFields[childResourceListProperty.Name];

                        // The parent field values come from this template's own values.
                        var parentToChildKeyValues = parentToChildFields.ToDictionary(parentKey => parentKey, parentKey => dataContainer.GetValue<object>(parentKey));

                        var childResourceName = childResourceListProperty.Name.Replace("--list", "");
                        // add child DataContainerSet
                        dataContainer.AddChild(childResourceName, this.ResolveChildTemplate(childResourceName, parentToChildKeyValues, resourceDefinitions));
                    }
                }


                // A new GUID serves as the ETag, so two calls to GetTemplate never return the same
                // ETag.
                dataContainer.SetSDataETag(Guid.NewGuid().ToString());
                var response = this.CreateContainerResponse(dataContainer, true);
                response.ResponseContext.StatusCode = HttpStatusCode.OK;
                return response;
            }
            catch (Exception exc)
            {
                // Query or helper failures are logged and returned as an error response.
                DevInternalLogger.LogError(exc.ToString());
                return SDataResponse.CreateErrorResponse(exc);
            }
        }

        /// <summary>
        /// Gets the serialization settings.
        /// </summary>
        /// <returns>The serialization settings.</returns>
        private SerializationSettings GetSettings()
        {
            // Picks the resource definition used to deserialise the request body from the URL
            // type. A property URL uses the definition named by its first segment as plural name,
            // while a collection and every other type use ResourceKindDefinition. Every branch
            // passes SerializationOptions.Default.
            switch (this.Request.RequestContext.ParsedUri.UrlType)
            {
                case SDataUrlType.ResourceCollection:
                    return new SerializationSettings(
                        this.ContractDefinition,
                        this.ResourceKindDefinition,
                        this.Request.RequestContext.ParsedUri,
                        SerializationOptions.Default);
                case SDataUrlType.Property:
                    // The first property segment's text is treated as a plural resource name.
                    var propertyName = this.Request.RequestContext.ParsedUri.PropertySegments[0].Text;
                    var propertyDefinition = this.ContractDefinition.ResourceDefinitions.GetByPluralName(propertyName);
                    return new SerializationSettings(
                        this.ContractDefinition,
                        propertyDefinition,
                        this.Request.RequestContext.ParsedUri,
                        SerializationOptions.Default);
            }

            return new SerializationSettings(
                this.ContractDefinition,
                this.ResourceKindDefinition,
                this.Request.RequestContext.ParsedUri,
                SerializationOptions.Default);
        }

        /// <summary>
        /// Returns a set with one template container for a child resource, built the same way as
        /// GetTemplate's container but from the child's data source and definition.
        /// </summary>
        public DataContainerSet ResolveChildTemplate(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            var mandant = ServiceContext.Current.Mandant;
            var grs = new GenericRowSet();
            var fill = new GenericRowSetAdapter(mandant.MainDevice);
            // The child definition and the data source are both looked up by the child resource
            // name.
            var childResourceDefinition = resourceDefinitions.GetByPluralName(childResourceName);
            var genericChildElementSource =
                SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName);
            if (genericChildElementSource == null)
                throw new Exception("No datasource definition found!");
            if (string.IsNullOrEmpty(genericChildElementSource.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // Same query shape choice as in GetTemplate: a bracketed derived table for a query and
            // the plain name otherwise, each read with Top(1) for its columns.
            var sqlQueryString = genericChildElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3
                ? "Select Top(1) * from (" + genericChildElementSource.ResourceDataSourceQueryOrTable + ") as Datasource"
                : "Select Top(1) * from " + genericChildElementSource.ResourceDataSourceQueryOrTable + " as Datasource";
            fill.Fill(grs, sqlQueryString);
            var dataContainer = new DataContainer();
            for (int i = 0; i < grs.Columns.Count; i++)
            {
                var matchingPropertyFilter = childResourceDefinition.Properties.FirstOrDefault(r => r.Name == grs.Columns[i].Name);
                // Columns without a writable property are skipped.
                if ((matchingPropertyFilter == null) || (matchingPropertyFilter.IsReadOnly)) continue;
                // Unique key columns add a 'Name:=value;' pair to KeyValue, with the current
                // Mandant Id used for Mandant.
                if (childResourceDefinition.Properties.FirstOrDefault(r => r.Name == grs.Columns[i].Name && r.IsUniqueKey) != null)
                {
                    Object defaultDBvalue;
                    defaultDBvalue = (grs.Columns[i].Name.ToLower() == "mandant") ?
                        (object)mandant.Id : OLDataTableHelper.GetSqlDefaultValueParsed(mandant, grs.Columns[i].BaseTableName, grs.Columns[i].Name, grs.Columns[i].DataType);
                    dataContainer.KeyValue = dataContainer.KeyValue + grs.Columns[i].Name + ":=" + Convert.ToString(defaultDBvalue) + ";";
                }

                // late setting of empty defaultvalues
                if (grs.Columns[i].Name.ToLower() == "mandant")
                    dataContainer[grs.Columns[i].Name] = mandant.Id;
                else
                    dataContainer[grs.Columns[i].Name] = (matchingPropertyFilter.DefaultValue == null) ? OLDataTableHelper.GetSqlDefaultValueParsed(mandant, grs.Columns[i].BaseTableName, grs.Columns[i].Name, grs.Columns[i].DataType) : matchingPropertyFilter.DefaultValue;
            }

            // Wraps the single template container in a set, so a child list holds exactly one
            // template row.
            var dataset = new DataContainerSet { dataContainer };
            return dataset;
        }


        /// <summary>
        /// Reads all rows of a child resource that match the parent's key values. The child's data
        /// source becomes the FROM fragment, and each dictionary entry becomes an equality on the
        /// column of the same name. No Mandant filter, validation, sort or paging is added. Errors
        /// propagate to the calling read method, which reports them.
        /// </summary>
        public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            var mandant = ServiceContext.Current.Mandant;
            var grs = new GenericRowSet();
            var fill = new GenericRowSetAdapter(mandant.MainDevice);
            var sqlBuilder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
            var stmt = new SqlSelectStatement();
            // All columns of the child source are read.
            stmt.SelectAll();
            var childResourceDefinition = resourceDefinitions.GetByPluralName(childResourceName);
            var genericChildElementSource =
                SingletonBase<GenericCustomResourceFactory>.Instance.ResourceDataSource(childResourceName);
            // A child resource without a data source entry, or with empty text, throws instead of
            // returning an empty set.
            if (genericChildElementSource == null)
                throw new Exception("No datasource definition found!");
            if (string.IsNullOrEmpty(genericChildElementSource.ResourceDataSourceQueryOrTable))
                throw new Exception("Datasource definition is empty!");

            // avoid query e.g. select * from Table1,Table2 - in this case sqlserver databse raise an exception for database/table naming in eventID columns
            // possible commands
            // select * from Table1
            // select * from Table1 t
            // select * from (select t1.A, t1.B from Table1 t1, Table 2) as q
            if (genericChildElementSource.ResourceDataSourceQueryOrTable.CharOccurence(' ', 3) >= 3)
                stmt.FromFragment = FromFragment.SubSelectQuery(genericChildElementSource.ResourceDataSourceQueryOrTable, "q");
            else
                stmt.FromFragment = FromFragment.Table(genericChildElementSource.ResourceDataSourceQueryOrTable);

            var crits = new RestrictionCriteria(true);

            // Example: Nummer 7 and Mandant 1 give two equality conditions; the values keep the
            // type they had in the parent row.
            foreach (var item in parentToChildKeyValue)
            {
                crits.Add(new FieldExpression(item.Key).Eq(new LiteralExpression(item.Value)));
            }
            stmt.WhereFragment = crits;
            // Rendered with the MsSql2005 dialect like the parent queries.
            string sql = sqlBuilder.GetSqlString(stmt);
            fill.Fill(grs, sql);
            // Child rows are mapped onto the child's definition, found by plural name.
            DataContainerSet dataset = grs.ToDataContainerSet(childResourceDefinition);
            return dataset;
        }
    }
}
