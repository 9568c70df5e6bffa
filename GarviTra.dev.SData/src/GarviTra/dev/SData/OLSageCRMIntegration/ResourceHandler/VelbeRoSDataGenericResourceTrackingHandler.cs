/*
 * Answers read-only SData requests for tracking resources by building MS SQL SELECT statements
 * over a per-resource data source, either a table name or a subquery text, taken from the
 * GenericResourceTrackingFactory singleton under the resource's singular name. GetItem and GetList
 * follow the same path: choose columns from the requested fields, choose a table or subquery FROM,
 * restrict rows by the current Mandant id and the request filters, validate the WHERE expression
 * with SqlQueryExpressionValidator, add ordering and paging, then fill a GenericRowSet and map it
 * to a DataContainerSet. When Include is "$children", each row is given child sets by
 * ResolveChild, matched on the data source's parent-to-child field lists. GetTemplate builds a row
 * of column defaults the same way, with ResolveChildTemplate for its children. Exceptions are
 * logged through DevInternalLogger and returned as SData error responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sagede.Shared.SData;
using Sagede.OfficeLine.Engine;
using System.Xml.Serialization;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using Sagede.Shared.ServiceModel;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.Core.Expressions;
using Sagede.OfficeLine.Data.Devices.Main;
using Sagede.Shared.Data.Expressions;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Shared.Data.Provider.MsSql;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Validator;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Factories;
using garvitra.dev.SData.OLSageCRMIntegration.Resource.Definitions;
using garvitra.dev.SData.OLSageCRMIntegration.Helper.Extensions;

namespace garvitra.dev.SData.OLSageCRMIntegration.ResourceHandler
{
    /// <summary>
    /// Declares no fields. Everything the handler uses comes from the request,
    /// ServiceContext.Current and the base class members Scope, ContractDefinition,
    /// ResourceKindDefinition and Request.
    /// </summary>
    public class VelbeRoSDataGenericResourceTrackingHandler : SDataResourceHandler
    {
        /// <summary>
        /// Serves a request addressed by a resource selector. The selector is parsed into equality
        /// conditions, free expressions and an optional sync version, and the result is a container
        /// set, so a selector that matches several rows returns several entries. The outer catch
        /// turns every exception into a logged error response, including the "Unknown field in
        /// orderBy!" throw and database failures.
        /// </summary>
        protected override SDataResponse GetItem(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;
                // Rows are read through the main device of the current Mandant. GetList and
                // ResolveChild use the same device.
                var genericRowSetAdapter = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);
                var genericRowSet = new GenericRowSet();

                var builder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var select = new SqlSelectStatement();

                // Holds the number from a LAST_SYNCHRONIZATION_VERSION key segment and stays 0
                // without one. After the SQL text is built, it replaces the
                // $[LAST_SYNCHRONIZATION_VERSION] placeholder. For example, the selector
                // 'LAST_SYNCHRONIZATION_VERSION:=42' makes it 42.
                var last_sync_ver = 0L;

                // we need to build the items only if there are any
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    // The requested names go straight into the column list. They are only checked
                    // against the resource properties further down, and one unknown name ends the
                    // request with an error before any SQL is run.
                    select.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    // all fields
                    select.SelectAll();
                }

                // get metadata
                var resourceDefinitions = Scope.Schema
                    .GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;

                // The URL names the collection in plural form. The singular Name of the matching
                // definition is the key for the data source lookup.
                var currentResource = resourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var name = currentResource.Name;

                var res = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(name);

                // A resource with no registered data source, or with an empty source text, ends
                // here with an error response. No SQL is built for it.
                if (res == null)
                {
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                }

                if (String.IsNullOrEmpty(res.ResourceDataSourceQueryOrTable))
                {
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                }

                // if the Sql source string contains (at least 3) spaces, then is atachable as a sql subquery and not only a table name
                if (res.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                {
                    // Three or more spaces mark the source text as a query, which is wrapped as a
                    // subquery with the alias "q". For example, "SELECT a FROM t" has exactly
                    // three spaces and becomes a subquery.
                    select.FromFragment = FromFragment.SubSelectQuery(res.ResourceDataSourceQueryOrTable, "q");
                }
                else
                {
                    // Fewer than three spaces means the text is used as a table name. For example,
                    // "[Order Details]" has one space and is used as a table.
                    select.FromFragment = FromFragment.Table(res.ResourceDataSourceQueryOrTable);
                }

                foreach (var selectedField in request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields)
                {
                    // IsResourceProperty trims the name and compares it without regard to case. An
                    // empty or null field name therefore fails the check.
                    if (!IsResourceProperty(currentResource, Convert.ToString(selectedField)))
                    {
                        return new SDataErrorResponse(new Exception("Unknown field in select!"));
                    }
                }

                // Gathers every condition for this request: the Mandant filter, the client's where
                // expression and the conditions taken from the selector. It becomes
                // select.WhereFragment once the selector has been parsed.
                var restrictionCriteria = new RestrictionCriteria(true);

                IRestrictionExpression secondaryExpr;

                try
                {
                    // The Mandant filter is added only when the resource has a property named
                    // exactly "Mandant". When a client where expression is present, it is joined
                    // to the Mandant equality with a LogicalAndExpression, so rows must satisfy
                    // both.
                    if (currentResource.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            secondaryExpr = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            restrictionCriteria.Add(secondaryExpr);
                        }
                        else
                        {
                            restrictionCriteria.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }

                    // Leading and trailing single quotes are stripped from the selector, then the
                    // text is split on ";" with empty parts dropped. For example,
                    // 'Id:=5;LAST_SYNCHRONIZATION_VERSION:=42' yields "Id:=5" and
                    // "LAST_SYNCHRONIZATION_VERSION:=42".
                    var key = request.RequestContext.ParsedUri.ResourceSelector.TrimStart(Convert.ToChar("'"));
                    key = key.TrimEnd(Convert.ToChar("'"));

                    var keys = key.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var keyvalue in keys)
                    {
                        if (String.IsNullOrEmpty(keyvalue))
                            continue;

                        // A segment containing ":=" is a name/value pair. It counts only when the
                        // name matches a property name exactly, including case, and a pair with an
                        // unknown name is dropped without an error. A segment without ":=" is
                        // handed to ExpressionTreeBuilder as an expression.
                        if (keyvalue.Contains(":="))
                        {
                            // in the case when has ':=', then is only key segmentation
                            var kv = keyvalue.Split(new[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                            // if first key value exist in found resource definition, only the we can continue search
                            if (currentResource.Properties.FirstOrDefault(r => r.Name == kv[0]) != null)
                            {
                                // if its synchrotizing last version, then
                                if (kv[0].ToUpper() == "LAST_SYNCHRONIZATION_VERSION")
                                {
                                    // A value that is not a number makes Convert.ToInt64 throw. A
                                    // pair with nothing after ":=" leaves only one part after the
                                    // split, so kv[1] throws. Either exception reaches the inner
                                    // catch and comes back as an error response.
                                    last_sync_ver = Convert.ToInt64(kv[1]);
                                }
                                else
                                {
                                    // The value is passed on as the string from the URL and is not
                                    // converted to the column's type.
                                    restrictionCriteria.Add(new FieldExpression(kv[0]).Eq(new LiteralExpression(kv[1])));
                                }
                            }
                        }
                        else
                        {
                            var exprBuilder = new ExpressionTreeBuilder();
                            // Parsing errors in a free expression segment are caught below. In
                            // that case no SQL is built.
                            var expr = exprBuilder.Build(keyvalue);

                            // The parsed expression is wrapped as the single operand of a
                            // LogicalAndExpression before it joins the other conditions.
                            var exprdata = new LogicalAndExpression(expr);

                            restrictionCriteria.Add(exprdata);
                        }
                    }
                    // The WHERE fragment must be set at this point, because the validator below
                    // reads select.WhereFragment.Expression.
                    select.WhereFragment = restrictionCriteria;
                }
                catch (Exception e)
                {
                    DevInternalLogger.LogError(e.ToString());

                    // Any failure while building the restriction returns the error before the
                    // database is touched.
                    return SDataResponse.CreateErrorResponse(e);
                }

                var dialect = new MsSql2005Dialect();

                // firstly validate the incoming and resulted SQL statement
                // to be human readable, without commmands and command injection
                // it is not so important to validate this result because no data changed
                // but --> validation is BIGGGGGGGG MUST <--
                // but if statement is invalid, then create Error response!
                try
                {
                    // Only the WHERE expression is validated; the column list, FROM text and ORDER
                    // BY are not. The validator renders the expression with the MS SQL 2005
                    // dialect and reports validity, a message, the rendered SQL and any inner
                    // exception.
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(select.WhereFragment.Expression, dialect);
                    if (!validationResult.IsValid)
                    {
                        DevInternalLogger.LogError(validationResult.ErrorMessage
                        + " \r\n The validated sql expresssion: \r\n" + validationResult.SqlResult
                        + "\r\n" + validationResult.InternalException);

                        // The error response is built from the validator's inner exception. The
                        // rendered SQL is then appended to the first diagnosis message, so the
                        // caller sees the text that failed.
                        var errorResult = SDataResponse.CreateErrorResponse(validationResult.InternalException);

                        if (errorResult.Diagnoses.Items.Any())
                        {
                            var diag = errorResult.Diagnoses.Items.FirstOrDefault();
                            if (diag != null)
                            {
                                diag.Message += "\r\n Current result: " + validationResult.SqlResult;
                            }
                        }

                        return errorResult;
                    }
                }
                catch (Exception vEx)
                {
                    // An exception thrown by the validator itself is also logged and returned as
                    // an error response instead of running the query.
                    DevInternalLogger.LogError(vEx.ToString());

                    var errorResult = SDataResponse.CreateErrorResponse(vEx);

                    return errorResult;
                }

                if (!String.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy)) // order by present in the query
                {
                    var sortCriteria = new SortCriteria();

                    // OrderBy is split on commas. For example, "Name desc, Id" gives "Name desc",
                    // sorted descending on Name, and " Id", which has no suffix and becomes Id
                    // after trimming.
                    foreach (var orderitem in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(new[] { ',' }))
                    {
                        String orderItemName;
                        // Sort codes: 0 means no suffix, 1 means " asc", 2 means " desc".
                        int sort = 0; // no sort
                        if (orderitem.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The suffix match ignores case and needs a leading space. For
                            // example, "Name ASC" gives LastIndexOf 4 and Substring(0, 4) =
                            // "Name", while "NameAsc" stays whole and then fails the property
                            // check.
                            orderItemName = orderitem.Substring(0, orderitem.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
                            sort = 1;
                        }
                        else if (orderitem.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            orderItemName = orderitem.Substring(0, orderitem.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
                            sort = 2;
                        }
                        else
                        {
                            orderItemName = orderitem;
                        }

                        // Throwing here, rather than returning, sends the unknown field to the
                        // outer catch. That catch logs it and returns an error response.
                        if (!IsResourceProperty(currentResource, orderItemName.Trim()))
                        {
                            throw new Exception("Unknown field in orderBy!");
                        }

                        var expr = new FieldExpression(orderItemName.Trim());
                        // A field without a suffix is sorted ascending, the same as an explicit "
                        // asc".
                        if (sort < 1 || sort > 2) // no sort
                        {
                            sortCriteria.AddAscending(expr);
                        }
                        else if (sort == 1)
                        {
                            sortCriteria.AddAscending(expr);
                        }
                        else if (sort == 2)
                        {
                            sortCriteria.AddDescending(expr);
                        }
                    }
                    select.OrderBy(sortCriteria);
                }

                // if start index is defined, then apply paging
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    // Paging applies only when StartIndex is not negative and a Count was given.
                    // Count is cast to int for Limit.
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
                    {
                        select.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                            (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                    }
                }

                // getting proper select query
                String queryString = builder.GetSqlString(select);

                // The placeholder is replaced in the final SQL text, after the statement builder
                // has run. When the selector gave no version, the number used is 0.
                if (queryString.Contains("$[LAST_SYNCHRONIZATION_VERSION]"))
                {
                    queryString = queryString.Replace("$[LAST_SYNCHRONIZATION_VERSION]", last_sync_ver.ToString());
                }

                genericRowSetAdapter.Fill(genericRowSet, queryString);

                // Rows are mapped to containers shaped by the resource definition. The child sets
                // below are attached to these containers.
                var dataContainerSet = genericRowSet.ToDataContainerSet(currentResource);

                // in the case when enlisted childs to current row
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        // Child collections are the properties whose type name contains "--list".
                        // For each one, the data source's ChildResourcesParentToChildFields, keyed
                        // by the property name, lists the parent fields whose values the child
                        // rows must match.
                        var childProperties = currentResource.Properties.Where(p => p.Type.Name.Contains("--list"));

                        foreach (var childProperty in childProperties)
                        {
                            // Each listed field becomes a dictionary key mapped to this row's
                            // value. A field listed twice makes ToDictionary throw.
                            var parentResourceTemplate = res.ChildResourcesParentToChildFields[childProperty.Name];

                            // needs to extract values from parent to child
                            var parentKeyValue = parentResourceTemplate.ToDictionary(parentKey => parentKey,
                                    parentKey => dc.GetValue<object>(parentKey));

                            // condering list type is postfixed by collection word
                            var childName = childProperty.Name.Replace("--list", "");

                            // The child name has "--list" removed and must be both the child's
                            // plural resource name and its data-source key. For example, a row
                            // with OrderId 7 and the field list ["OrderId"] gets children where
                            // OrderId equals 7.
                            dc.AddChild(childName,
                                        ResolveChild(childName, parentKeyValue, resourceDefinitions));
                        }
                    }
                }

                var setting = new SerializationSettings(ContractDefinition, ResourceKindDefinition, request.RequestContext.ParsedUri);
                setting.SetOption(SerializationOptions.AddAtomLinkSelfElement, true);
                setting.SetOption(SerializationOptions.IncludeSDataResultEntryElement, true);
                setting.SetOption(SerializationOptions.IncludeSDataNamespaces, true);

                // The base class serializes the whole set against ResourceKindDefinition.
                return CreateContainerSetResponse(dataContainerSet, ResourceKindDefinition, true);
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());

                return SDataResponse.CreateErrorResponse(e);
            }
        }

        /// <summary>
        /// Builds the same filtered, validated, ordered and paged SELECT as GetItem, but without a
        /// resource selector. The filter is the Mandant equality and/or the client's where
        /// expression. The method also counts every matching row to fill the SData paging
        /// information, and serializes with explicit settings.
        /// </summary>
        protected override SDataResponse GetList(SDataRequest request)
        {
            try
            {
                var mandant = ServiceContext.Current.Mandant;

                var genericRowSet = new GenericRowSet();
                var genericRowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);

                var builder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
                var select = new SqlSelectStatement();

                // Total number of matching rows. It stays 0 when the count query returns no row.
                var totalRes = 0L;

                // we need to build the items only if there are any
                if (request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.Count > 0)
                {
                    select.Select(request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields.ToArray());
                }
                else
                {
                    // all fields
                    select.SelectAll();
                }

                // get metadata
                var resourceDefinitions = Scope.Schema
                    .GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;

                var currentResource = resourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
                var name = currentResource.Name;

                var res = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(name);

                if (res == null)
                {
                    return new SDataErrorResponse(new Exception("No datasource definition found!"));
                }

                if (String.IsNullOrEmpty(res.ResourceDataSourceQueryOrTable))
                {
                    return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
                }

                // if the Sql source string contains (at least 3) spaces, then is atachable as a sql subquery and not only a table name
                if (res.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
                {
                    select.FromFragment = FromFragment.SubSelectQuery(res.ResourceDataSourceQueryOrTable, "q");
                }
                else
                {
                    select.FromFragment = FromFragment.Table(res.ResourceDataSourceQueryOrTable);
                }

                foreach (var selectedField in request.RequestContext.ParsedUri.SDataQueryParameters.SelectedFields)
                {
                    if (!IsResourceProperty(currentResource, Convert.ToString(selectedField)))
                    {
                        return new SDataErrorResponse(new Exception("Unknown field in select!"));
                    }
                }

                var restrictionCriteria = new RestrictionCriteria(true);

                try
                {
                    if (currentResource.Properties.Any(prop => prop.Name == "Mandant"))
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            // The Mandant equality and the client filter are joined with AND, so a
                            // client filter cannot widen the result to other Mandant ids.
                            var secondaryExpr = new LogicalAndExpression(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)), request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression);
                            restrictionCriteria.Add(secondaryExpr);
                        }
                        else
                        {
                            restrictionCriteria.Add(new FieldExpression("Mandant").Eq(new LiteralExpression(mandant.Id)));
                        }
                    }
                    else
                    {
                        if (request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression != null)
                        {
                            // Without a Mandant property, the client's where expression, wrapped
                            // as a single AND operand, is the only restriction.
                            restrictionCriteria.Add(new LogicalAndExpression(request.RequestContext.ParsedUri.SDataQueryParameters.WhereExpression));
                        }
                    }
                }
                catch (Exception e)
                {
                    DevInternalLogger.LogError(e.ToString());

                    return SDataResponse.CreateErrorResponse(e);
                }

                // When there is neither a Mandant property nor a where expression, the criteria
                // stay empty.
                select.WhereFragment = restrictionCriteria;

                var dialect = new MsSql2005Dialect();

                // firstly validate the incoming and resulted SQL statement
                // to be human readable, without commmands and command injection
                // it is not so important to validate this result because no data changed
                // but --> validation is BIGGGGGGGG MUST <--
                // but if statement is invalid, then create Error response!
                try
                {
                    // As in GetItem, only the WHERE expression is checked. An invalid result
                    // returns an error with the rendered SQL appended to the first diagnosis.
                    var validationResult = SqlQueryExpressionValidator.ValidateAndGetSqlString(select.WhereFragment.Expression, dialect);
                    if (!validationResult.IsValid)
                    {
                        DevInternalLogger.LogError(validationResult.ErrorMessage
                        + " \r\n The validated sql expresssion: \r\n" + validationResult.SqlResult
                        + "\r\n" + validationResult.InternalException);

                        var errorResult = SDataResponse.CreateErrorResponse(validationResult.InternalException);

                        if (errorResult.Diagnoses.Items.Any())
                        {
                            var diag = errorResult.Diagnoses.Items.FirstOrDefault();
                            if (diag != null)
                            {
                                diag.Message += "\r\n Current result: " + validationResult.SqlResult;
                            }
                        }

                        return errorResult;
                    }
                }
                catch (Exception vEx)
                {
                    DevInternalLogger.LogError(vEx.ToString());

                    var errorResult = SDataResponse.CreateErrorResponse(vEx);

                    return errorResult;
                }

                // The count query is captured before ORDER BY and Limit are added, so it counts
                // every filtered row rather than only one page. This order also keeps ORDER BY out
                // of the derived table, which SQL Server rejects there without TOP. For example,
                // 250 matching rows with Count 100 return at most 100 rows and a Counter of 250.
                string countQs = "Select Count(*) as Counter from (" + builder.GetSqlString(select) + " ) t";

                if (!String.IsNullOrEmpty(request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy)) // order by present in the query
                {
                    var sortCriteria = new SortCriteria();

                    foreach (var orderitem in request.RequestContext.ParsedUri.SDataQueryParameters.OrderBy.Split(new[] { ',' }))
                    {
                        String orderItemName;
                        int sort = 0; // no sort
                        if (orderitem.EndsWith(" asc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            orderItemName = orderitem.Substring(0, orderitem.LastIndexOf(" asc", StringComparison.InvariantCultureIgnoreCase));
                            sort = 1;
                        }
                        else if (orderitem.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            orderItemName = orderitem.Substring(0, orderitem.LastIndexOf(" desc", StringComparison.InvariantCultureIgnoreCase));
                            sort = 2;
                        }
                        else
                        {
                            orderItemName = orderitem;
                        }

                        // An unknown sort field throws, and the outer catch turns it into an error
                        // response.
                        if (!IsResourceProperty(currentResource, orderItemName.Trim()))
                        {
                            throw new Exception("Unknown field in orderBy!");
                        }

                        var expr = new FieldExpression(orderItemName.Trim());
                        if (sort < 1 || sort > 2) // no sort
                        {
                            sortCriteria.AddAscending(expr);
                        }
                        else if (sort == 1)
                        {
                            sortCriteria.AddAscending(expr);
                        }
                        else if (sort == 2)
                        {
                            sortCriteria.AddDescending(expr);
                        }
                    }
                    select.OrderBy(sortCriteria);
                }

                // if start index is defined, then apply paging
                if (request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex >= 0)
                {
                    if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue)
                    {
                        select.Limit(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                            (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value);
                    }
                }

                // getting proper select query
                String queryString = builder.GetSqlString(select);

                // The paged query runs first. The count query runs after the children have been
                // resolved.
                genericRowSetAdapter.Fill(genericRowSet, queryString);

                var dataContainerSet = genericRowSet.ToDataContainerSet(currentResource);

                // in the case when enlisted childs to current row
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    foreach (DataContainer dc in dataContainerSet)
                    {
                        var childProperties = currentResource.Properties.Where(p => p.Type.Name.Contains("--list"));

                        foreach (var childProperty in childProperties)
                        {
                            var parentResourceTemplate = res.ChildResourcesParentToChildFields[childProperty.Name];

                            // needs to extract values from parent to child
                            var parentKeyValue = parentResourceTemplate.ToDictionary(parentKey => parentKey,
                                    parentKey => dc.GetValue<object>(parentKey));

                            // condering list type is postfixed by collection word
                            var childName = childProperty.Name.Replace("--list", "");

                            dc.AddChild(childName,
                                        ResolveChild(childName, parentKeyValue, resourceDefinitions));
                        }
                    }
                }

                // The count query goes through the GenericConnection of the main device, which
                // must be a GenericDevice; any other type makes the cast throw into the outer
                // catch. The reader is disposed when the block ends.
                using (var gr = ((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(countQs, true))
                {
                    if (gr.Read())
                    {
                        totalRes = Convert.ToInt64(gr.GetValue("Counter"));
                    }
                }

                // counter value informative
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue || totalRes > 0)
                {
                    // Paging information is set when the client asked for a Count or at least one
                    // row matched. Items per page is 0 when no Count was given. For example, no
                    // Count and 250 rows give (StartIndex, 0, 250).
                    dataContainerSet.SetSDataPagingInfo(request.RequestContext.ParsedUri.SDataQueryParameters.StartIndex,
                                           (!request.RequestContext.ParsedUri.SDataQueryParameters.Count.HasValue ? 0 :
                                            (int)request.RequestContext.ParsedUri.SDataQueryParameters.Count.Value), totalRes);
                }

                // The settings ask for atom self links, SData result entry elements and SData
                // namespaces in the serialized list.
                var setting = new SerializationSettings(ContractDefinition, ResourceKindDefinition, request.RequestContext.ParsedUri);
                setting.SetOption(SerializationOptions.AddAtomLinkSelfElement, true);
                setting.SetOption(SerializationOptions.IncludeSDataResultEntryElement, true);
                setting.SetOption(SerializationOptions.IncludeSDataNamespaces, true);

                SDataResourceContainerSetResponse requestlist = null;
                requestlist = new SDataResourceContainerSetResponse(dataContainerSet, setting);

                return requestlist;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());

                return SDataResponse.CreateErrorResponse(e);
            }
        }

        protected override SDataResponse GetPropertyItem(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            return base.GetPropertyItem(request, resourceDefinition);
        }

        protected override SDataResponse GetPropertyList(SDataRequest request, ResourceDefinition resourceDefinition)
        {
            return base.GetPropertyList(request, resourceDefinition);
        }

        /// <summary>
        /// The only update accepted is on the resource kind named "InvalidateSchema", which returns
        /// the schema invalidation response. Every other resource gets an error.
        /// </summary>
        protected override SDataResponse Update(SDataRequest request)
        {
            if (Sagede.Core.Tools.StringHelper.AreEqual(ResourceKindDefinition.Name, "InvalidateSchema"))
            {
                return SDataHelpers.CreateSchemaInvalidateResponse();
            }

            return new SDataErrorResponse(new Exception("The tracking resources do not support any update operations!"));
        }

        /// <summary>
        /// Mirrors Update. Only "InvalidateSchema" is answered, and every other create request
        /// returns an error.
        /// </summary>
        protected override SDataResponse Create(SDataRequest request)
        {
            if (Sagede.Core.Tools.StringHelper.AreEqual(ResourceKindDefinition.Name, "InvalidateSchema"))
            {
                return SDataHelpers.CreateSchemaInvalidateResponse();
            }

            return new SDataErrorResponse(new Exception("The tracking resources do not support any create operations!"));
        }

        /// <summary>
        /// Delete is not refused here, unlike Update and Create. It goes straight to the base
        /// handler.
        /// </summary>
        protected override SDataResponse Delete(SDataRequest request)
        {
            return base.Delete(request);
        }

        /// <summary>
        /// Returns one container whose fields hold the default value of each column in the data
        /// source. Columns come from a TOP(1) query, and unique-key columns also form the
        /// container's key string. Children are added from ResolveChildTemplate when Include is
        /// "$children". Each call gets a fresh GUID ETag.
        /// </summary>
        protected override SDataResponse GetTemplate(SDataRequest request)
        {
            // get metadata
            var resourceDefinitions = Scope.Schema
                .GetContractDefinition(request.RequestContext.ParsedUri.Contract, request.RequestContext.ParsedUri.Dataset).ResourceDefinitions;

            var currentResource = resourceDefinitions.GetByPluralName(request.RequestContext.ParsedUri.ResourceCollection);
            var name = currentResource.Name;

            var res = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(name);

            if (res == null)
            {
                return new SDataErrorResponse(new Exception("No datasource definition found!"));
            }

            if (String.IsNullOrEmpty(res.ResourceDataSourceQueryOrTable))
            {
                return new SDataErrorResponse(new Exception("Datasource definition is empty!"));
            }

            var returnDataResult = new GenericRowSet();
            var adapter = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);

            try
            {
                // A query source is wrapped in parentheses, and both forms get the alias
                // Datasource. For example, "SELECT a FROM t" becomes "Select Top(1) * from (SELECT
                // a FROM t) as Datasource".
                var sqlst = res.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3
                    ? String.Format("Select Top(1) * from ({0}) as Datasource", res.ResourceDataSourceQueryOrTable)
                    : String.Format("Select Top(1) * from {0} as Datasource", res.ResourceDataSourceQueryOrTable);

                // The filled row set is used for its column metadata: names, base table names and
                // data types. The row values are not read.
                adapter.Fill(returnDataResult, sqlst);

                var container = new DataContainer();

                // iterate through basic table and fill container
                for (var i = 0; i < returnDataResult.Columns.Count; i++)
                {
                    var column = returnDataResult.Columns[i];

                    // if the column is unique and resource definition contain it
                    if (currentResource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                    {
                        // set default values and append into keyvalue

                        Object defaultValue = null;

                        // seting up the current Mandant
                        if (column.Name.ToLower() == "mandant")
                        {
                            // The name check ignores case, so "MANDANT" also matches. The key
                            // takes the current Mandant id, while the field value set after this
                            // block comes from the column default for every column, this one
                            // included.
                            defaultValue = ServiceContext.Current.Mandant.Id;
                        }
                        else
                        {
                            defaultValue = OLDataTableHelper.GetSqlDefaultValueParsed(ServiceContext.Current.Mandant, column.BaseTableName, column.Name, column.DataType);
                        }

                        // Appends "Name:=value;", the same pair format GetItem splits its selector
                        // on. For example, a Mandant id of 1 and a default of 0 for Id give
                        // "Mandant:=1;Id:=0;". A null default adds "Id:=;", because
                        // Convert.ToString(object) turns null into an empty string.
                        container.KeyValue += column.Name + ":=" +
                            (Convert.ToString(defaultValue)) + ";"; // for future CUD action
                    }

                    // Every column, key or not, gets its parsed SQL default, looked up by base
                    // table, column name and data type.
                    container[column.Name] = OLDataTableHelper.GetSqlDefaultValueParsed(ServiceContext.Current.Mandant, column.BaseTableName, column.Name, column.DataType);
                }

                // in the case when enlisted childs to current row
                if (request.RequestContext.ParsedUri.SDataQueryParameters.Include == "$children")
                {
                    var childProperties = currentResource.Properties.Where(p => p.Type.Name.Contains("--list"));

                    foreach (var childProperty in childProperties)
                    {
                        // The parent values read here are the default values just placed in the
                        // container, not stored data.
                        var parentResourceTemplate = res.ChildResourcesParentToChildFields[childProperty.Name];

                        // needs to extract values from parent to child
                        var parentKeyValue = parentResourceTemplate.ToDictionary(parentKey => parentKey,
                                parentKey => container.GetValue<object>(parentKey));

                        // condering list type is postfixed by collection word
                        var childName = childProperty.Name.Replace("--list", "");

                        container.AddChild(childName,
                                    ResolveChildTemplate(childName, parentKeyValue, resourceDefinitions));
                    }
                }

                // A new GUID is set as the ETag on every call, so two template requests never
                // share an ETag.
                container.SetSDataETag(Guid.NewGuid().ToString());

                var response = CreateContainerResponse(container, true);

                response.ResponseContext.StatusCode = System.Net.HttpStatusCode.OK;

                return response;
            }
            catch (Exception e)
            {
                DevInternalLogger.LogError(e.ToString());

                return SDataResponse.CreateErrorResponse(e);
            }
        }

        private SerializationSettings GetSettings()
        {
            switch (Request.RequestContext.ParsedUri.UrlType)
            {
                case global::Sagede.Shared.SData.Url.SDataUrlType.PropertyItem:
                    var name = Request.RequestContext.ParsedUri.PropertySegments[0].Text;
                    var resource = ContractDefinition.ResourceDefinitions.GetByPluralName(name);

                    return new SerializationSettings(ContractDefinition, resource, Request.RequestContext.ParsedUri, SerializationOptions.IncludeSDataNamespaces);

                case global::Sagede.Shared.SData.Url.SDataUrlType.Service:
                    // Use base resources schema
                    // Must have the SDataNamespaces option set or no namespaces will get loaded
                    return new SerializationSettings(ContractDefinition, ResourceKindDefinition, Request.RequestContext.ParsedUri, SerializationOptions.IncludeSDataNamespaces);
            }

            return new SerializationSettings(ContractDefinition, ResourceKindDefinition, Request.RequestContext.ParsedUri, SerializationOptions.IncludeSDataNamespaces);
        }

        /// <summary>
        /// Trims the field name and matches it against the property names with an ordinal,
        /// case-insensitive comparison. For example, " name " matches a property called "Name". A
        /// null or empty name returns false without looking at the properties.
        /// </summary>
        private static bool IsResourceProperty(ResourceDefinition resource, string fieldName)
        {
            return !String.IsNullOrEmpty(fieldName)
                && resource.Properties.Any(p => String.Equals(p.Name, fieldName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds a one-container template for a child resource with the same column-default and
        /// key-string steps as GetTemplate. The child definition is found by plural name and the
        /// data source by the same string. A missing or empty data source throws, which
        /// GetTemplate's catch turns into an error response.
        /// </summary>
        public DataContainerSet ResolveChildTemplate(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            var genericRowSetResolver = new GenericRowSet();
            var genericRowSetAdapter = new GenericRowSetAdapter(ServiceContext.Current.Mandant.MainDevice);

            var currentResource = resourceDefinitions.GetByPluralName(childResourceName);

            // get metadata
            var res = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(childResourceName);

            if (res == null)
            {
                throw new Exception("No datasource definition found!");
            }

            if (String.IsNullOrEmpty(res.ResourceDataSourceQueryOrTable))
            {
                throw new Exception("Datasource definition is empty!");
            }

            // The source text is placed in the SQL in the same table-or-subquery form as in
            // GetTemplate.
            var sqlst = res.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3
                ? String.Format("Select Top(1) * from ({0}) as Datasource", res.ResourceDataSourceQueryOrTable)
                : String.Format("Select Top(1) * from {0} as Datasource", res.ResourceDataSourceQueryOrTable);

            genericRowSetAdapter.Fill(genericRowSetResolver, sqlst);

            var container = new DataContainer();

            // iterate through basic table and fill container
            for (var i = 0; i < genericRowSetResolver.Columns.Count; i++)
            {
                var column = genericRowSetResolver.Columns[i];

                // if the column is unique and resource definition contain it
                if (currentResource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                {
                    // set default values and append into keyvalue

                    Object defaultValue = null;

                    // seting up the current Mandant
                    if (column.Name.ToLower() == "mandant")
                    {
                        // As in GetTemplate, only the key string gets the current Mandant id. The
                        // container field below gets the column default.
                        defaultValue = ServiceContext.Current.Mandant.Id;
                    }
                    else
                    {
                        defaultValue = OLDataTableHelper.GetSqlDefaultValueParsed(ServiceContext.Current.Mandant, column.BaseTableName, column.Name, column.DataType);
                    }

                    container.KeyValue += column.Name + ":=" +
                        (Convert.ToString(defaultValue)) + ";"; // for future CUD action
                }

                container[column.Name] = OLDataTableHelper.GetSqlDefaultValueParsed(ServiceContext.Current.Mandant, column.BaseTableName, column.Name, column.DataType);
            }

            // The set always holds exactly one container.
            var dataContainerSet = new DataContainerSet { container };

            return dataContainerSet;
        }

        /// <summary>
        /// Loads every column of the child data source and restricts it with one equality per
        /// parent field, using the parent row's value as the literal. An empty dictionary adds no
        /// conditions. A missing or empty data source throws into the caller's outer catch.
        /// </summary>
        public DataContainerSet ResolveChild(string childResourceName, Dictionary<string, object> parentToChildKeyValue, ResourceDefinitionCollection resourceDefinitions)
        {
            var mandant = ServiceContext.Current.Mandant;

            var genericRowSet = new GenericRowSet();
            var genericRowSetAdapter = new GenericRowSetAdapter(mandant.MainDevice);

            var builder = new SqlStatementSqlStringBuilder(new MsSql2005Dialect());
            var select = new SqlSelectStatement();

            select.SelectAll();

            // The same childResourceName serves as the plural name for the definition lookup and
            // as the key for the data-source lookup. Both must match for a child property to
            // resolve.
            var currentResource = resourceDefinitions.GetByPluralName(childResourceName);

            // get metadata
            var res = SingletonBase<GenericResourceTrackingFactory>.Instance.ResourceDataSource(childResourceName);

            if (res == null)
            {
                throw new Exception("No datasource definition found!");
            }

            if (String.IsNullOrEmpty(res.ResourceDataSourceQueryOrTable))
            {
                throw new Exception("Datasource definition is empty!");
            }

            // A source text with three or more spaces is used as a subquery with the alias "q", as
            // in GetItem and GetList.
            if (res.ResourceDataSourceQueryOrTable.CharOccurence(' ') >= 3)
            {
                select.FromFragment = FromFragment.SubSelectQuery(res.ResourceDataSourceQueryOrTable, "q");
            }
            else
            {
                select.FromFragment = FromFragment.Table(res.ResourceDataSourceQueryOrTable);
            }

            var restrictionCriteria = new RestrictionCriteria(true);

            // try to fill current items as child of parent resource
            foreach (var parentResource in parentToChildKeyValue)
            {
                // Each entry adds Key = Value. For example, {OrderId: 7} restricts the child rows
                // to OrderId 7, and several entries all go into the same criteria.
                restrictionCriteria.Add(new FieldExpression(parentResource.Key).Eq(new LiteralExpression(parentResource.Value)));
            }

            select.WhereFragment = restrictionCriteria;

            String query = builder.GetSqlString(select);

            genericRowSetAdapter.Fill(genericRowSet, query);

            // Rows are shaped by the child's resource definition, so the child containers carry
            // that resource's properties.
            var dataContainerSet = genericRowSet.ToDataContainerSet(currentResource);

            return dataContainerSet;
        }
    }
}
