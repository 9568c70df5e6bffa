/*
 * Checks, through xUnit facts, how the grid's query string becomes KendoRequestParameters (paging,
 * sorts, groups, aggregates, nested filters), how those filters become a WHERE text and a JSON
 * echo under the four-column schema, how operator names and grid date strings parse, how
 * ReadFocusService nests rows into groups, and which sort parts it accepts. Request installs a
 * fresh HttpContext.Current before building the parameters, which the assertions expect to be read
 * from that request. Page injects the shared Columns list into a private field by reflection, and
 * the grouping and sort-check facts depend on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using ElreRix;
using ElreRix.Kendo;
using VELTEVIK.Types;
using Xunit;

namespace ElreRix.Tests
{
    /// <summary>The rules the grid pages rest on: the grid's request, its filters and groups, the sort check.</summary>
    public class KendoTests
    {
        /// <summary>
        /// One column of each type the filter text treats differently: strings quoted, numbers
        /// normalised, dates reduced to yyyyMMdd, booleans to Y, as the assertions below expect.
        /// </summary>
        static readonly List<SchemaColumn> Columns = new List<SchemaColumn>()
        {
            new SchemaColumn() { Name = "Name", ColumnType = ColumnTypes.String },
            new SchemaColumn() { Name = "Amount", ColumnType = ColumnTypes.Numeric },
            new SchemaColumn() { Name = "Due", ColumnType = ColumnTypes.Date },
            new SchemaColumn() { Name = "Active", ColumnType = ColumnTypes.Boolean },
        };

        /// <summary>The parameters of a request with this query string, as the grid sends it.</summary>
        static KendoRequestParameters Request(string query)
        {
            // Each call overwrites the static HttpContext.Current, so a parameters object has to
            // be built before the next Request call replaces the request it reads.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/ReadFocusService.aspx", query), new HttpResponse(new StringWriter()));
            return new KendoRequestParameters();
        }

        static ReadFocusService Page()
        {
            ReadFocusService page = new ReadFocusService();
            // A renamed field would make GetField return null and SetValue throw a
            // NullReferenceException, failing every fact that uses Page.
            typeof(ReadFocusService).GetField("Columns", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, Columns);
            return page;
        }

        [Fact]
        public void Grid_request_is_read_from_the_query_string()
        {
            // Paging is read as integers: take 25 and skip 50 with page 3 are the third page of 25
            // rows.
            KendoRequestParameters p = Request("take=25&skip=50&page=3&pageSize=25"
                + "&sort[0][field]=Name&sort[0][dir]=desc&sort[1][dir]=asc&sort[2][field]=Due&sort[2][dir]=asc&sort[4][field]=Amount&sort[4][dir]=asc"
                + "&group[0][field]=Active&group[0][dir]=asc&aggregate[0][field]=Amount&aggregate[0][aggregate]=sum"
                + "&filter[logic]=and&filter[filters][0][field]=Name&filter[filters][0][operator]=startswith&filter[filters][0][value]=Ro"
                + "&filter[filters][1][field]=Amount&filter[filters][1][value]=1"
                + "&filter[filters][2][logic]=or&filter[filters][2][filters][0][field]=Amount&filter[filters][2][filters][0][operator]=gte&filter[filters][2][filters][0][value]=5"
                + "&filter[filters][2][filters][1][field]=Due&filter[filters][2][filters][1][operator]=lt&filter[filters][2][filters][1][value]=2024-03-01");

            Assert.Equal(new[] { 25, 50, 3, 25 }, new[] { p.Take, p.Skip, p.Page, p.PageSize });
            // a sort without field is skipped, the gap at index 3 ends the series
            Assert.Equal(new[] { "Name desc", "Due asc" }, p.Sortings.ConvertAll(s => s.SortOn + " " + s.SortOrder));
            // The single group entry on Active is enough to set HasGrouping.
            Assert.True(p.HasGrouping);
            Assert.Equal("Amount sum", p.Aggregates[0].AggregateOn + " " + p.Aggregates[0].Aggregate);
            // the filter without operator adds nothing; the nested pair is one filter with its logic
            Assert.Equal(2, p.Filters.Count);
            // The grid's 'startswith' maps to STARTSWITH, and in the nested pair 'gte' and 'lt'
            // map to GREATEROREQUAL and LOWER.
            Assert.Equal(QueryFilterOperatorTypes.STARTSWITH, p.Filters[0].Operator1);
            FilterInfo pair = p.Filters[1];
            // The nested group keeps its own 'or', and its two children fill the 1 and 2 slots in
            // order; values stay the raw strings from the query.
            Assert.Equal("or", pair.Logic);
            Assert.Equal(new object[] { "Amount", QueryFilterOperatorTypes.GREATEROREQUAL, "5", "Due", QueryFilterOperatorTypes.LOWER, "2024-03-01" },
                new object[] { pair.Field1, pair.Operator1, pair.Value1, pair.Field2, pair.Operator2, pair.Value2 });

            // An empty query gives zero paging values and HasParams false.
            KendoRequestParameters empty = Request("");
            Assert.Equal(0, empty.Take);
            Assert.False(empty.HasParams);
        }

        [Fact]
        public void Two_filters_joined_by_or_become_one_pair()
        {
            KendoRequestParameters p = Request("filter[logic]=or&filter[filters][0][field]=Name&filter[filters][0][operator]=eq&filter[filters][0][value]=A"
                + "&filter[filters][1][field]=Name&filter[filters][1][operator]=contains&filter[filters][1][value]=B");

            FilterInfo pair = Assert.Single(p.Filters);
            string json;
            // With a top-level 'or', the two filters fold into one FilterInfo, so the statement is
            // parenthesised once, and 'contains' becomes LIKE '%B%'. The JSON keeps the grid's own
            // operator names in the logic/filters shape.
            Assert.Equal("(Name = 'A' OR Name LIKE '%B%')", p.GetFilterStatement(Columns, false, out json));
            Assert.Equal("{logic:'or', filters: [{field:'Name',operator:'eq',value:'A'},{field:'Name',operator:'contains',value:'B'}]}", json);
        }

        [Fact]
        public void Filter_statement_follows_the_column_types()
        {
            // Each filter tests one conversion: quote doubling, a comma decimal, an ISO timestamp,
            // a boolean, a number that does not parse, and an operator without a value.
            KendoRequestParameters p = Request("filter[filters][0][field]=name&filter[filters][0][operator]=neq&filter[filters][0][value]=O'Brien"
                + "&filter[filters][1][field]=Amount&filter[filters][1][operator]=gt&filter[filters][1][value]=1,5"
                + "&filter[filters][2][field]=Due&filter[filters][2][operator]=eq&filter[filters][2][value]=2024-03-05T10:00:00.000Z"
                + "&filter[filters][3][field]=Active&filter[filters][3][operator]=eq&filter[filters][3][value]=true"
                + "&filter[filters][4][field]=Amount&filter[filters][4][operator]=lte&filter[filters][4][value]=x"
                + "&filter[filters][5][field]=Amount&filter[filters][5][operator]=isnull");
            string json;
            string where = p.GetFilterStatement(Columns, false, out json);

            // Traced: O'Brien doubles its quote; 1,5 becomes 1.5; the UTC timestamp keeps only its
            // date, '20240305'; true becomes 'Y'; the unparseable x becomes NULL; isnull ignores
            // its empty value. With no filter logic given, the clauses are joined by AND.
            Assert.Equal("(Name != 'O''Brien') AND (Amount > 1.5) AND (Due = '20240305') AND (Active = 'Y') AND (Amount <= NULL) AND (Amount IS NULL)", where);
            Assert.StartsWith("[{field:'name',operator:'neq',value:'O\\u0027Brien'},", json);
            Assert.EndsWith("{field:'Amount',operator:'isnull',value:''}]", json);

            // a filter on an unknown column is left out of both
            p = Request("filter[filters][0][field]=Missing&filter[filters][0][operator]=eq&filter[filters][0][value]=1");
            Assert.Equal("", p.GetFilterStatement(Columns, false, out json));
            Assert.Equal("", json);
            p = Request("filter[filters][0][field]=Name&filter[filters][0][operator]=eq&filter[filters][0][value]=A"
                + "&filter[filters][1][field]=Missing&filter[filters][1][operator]=eq&filter[filters][1][value]=1");
            // Only the unknown filter is dropped, and the valid one keeps its parentheses.
            Assert.Equal("(Name = 'A')", p.GetFilterStatement(Columns, false, out json));
            Assert.Equal("[{field:'Name',operator:'eq',value:'A'}]", json);
        }

        [Fact]
        public void Operators_and_dates_of_the_grid()
        {
            // An unrecognised name falls back to CONTAINS instead of failing. The loop checks that
            // OperatorToString and ParseOperator round-trip for every enum value except NONE.
            Assert.Equal(QueryFilterOperatorTypes.NOTEQUAL, FilterInfo.ParseOperator("neq"));
            Assert.Equal(QueryFilterOperatorTypes.NOTCONTAINS, FilterInfo.ParseOperator("doesnotcontain"));
            Assert.Equal(QueryFilterOperatorTypes.CONTAINS, FilterInfo.ParseOperator("unknown"));
            foreach (QueryFilterOperatorTypes op in Enum.GetValues(typeof(QueryFilterOperatorTypes)))
                if (op != QueryFilterOperatorTypes.NONE)
                    Assert.Equal(op, FilterInfo.ParseOperator(FilterInfo.OperatorToString(op)));

            // The browser's Date.toString form and the ISO form both give the clock time as
            // written, with neither GMT+0100 nor Z applied. Text that is not a date gives
            // DateTime.MinValue.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 3, 0), FilterInfo.ParseValueAsDateTime("Tue Mar 5 2024 14:03:00 GMT+0100 (CET)"));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), FilterInfo.ParseValueAsDateTime("2024-03-05T10:00:00.000Z"));
            Assert.Equal(DateTime.MinValue, FilterInfo.ParseValueAsDateTime("no date"));
        }

        [Fact]
        public void Rows_are_grouped_by_the_grid_groups()
        {
            // Four rows with names B, A, B, B and amounts 1, 2, 2, 1, all due on Tuesday
            // 2024-03-05.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (string[] r in new[] { new[] { "B", "1" }, new[] { "A", "2" }, new[] { "B", "2" }, new[] { "B", "1" } })
                rows.Add(new Dictionary<string, object>() { { "Name", r[0] }, { "Amount", r[1] }, { "Due", new DateTime(2024, 3, 5) } });

            // Name desc puts B before A. Within B, Amount asc gives '1', which holds two rows, and
            // then '2'.
            List<Dictionary<string, object>> groups = Page().GetGrouping(new List<GroupingInfo>()
            {
                new GroupingInfo() { GroupOn = "Name", GroupOrder = "desc" },
                new GroupingInfo() { GroupOn = "Amount", GroupOrder = "asc" },
            }, rows);

            Assert.Equal(new object[] { "B", "A" }, groups.ConvertAll(g => g["value"]));
            // Only a group with a further level has hasSubgroups true. At the last level, items
            // holds the rows themselves.
            Assert.Equal(true, groups[0]["hasSubgroups"]);
            List<Dictionary<string, object>> sub = (List<Dictionary<string, object>>)groups[0]["items"];
            Assert.Equal(new object[] { "1", "2" }, sub.ConvertAll(g => g["value"]));
            Assert.Equal(2, ((List<Dictionary<string, object>>)sub[0]["items"]).Count);
            Assert.Equal(false, sub[0]["hasSubgroups"]);

            // a date column groups by calendar week; the group value is the Monday of that week
            Dictionary<string, object> week = Assert.Single(Page().GetGrouping(new List<GroupingInfo>() { new GroupingInfo() { GroupOn = "Due", GroupOrder = "asc" } }, rows));
            Assert.Equal(new DateTime(2024, 3, 4), week["value"]);
            Assert.Equal(4, ((List<Dictionary<string, object>>)week["items"]).Count);
        }

        [Fact]
        public void Only_known_columns_and_plain_directions_may_sort()
        {
            ReadFocusService page = Page();
            // IsValidOrderPart is private, so it is reached by reflection. Invoke wraps anything
            // it throws in a TargetInvocationException.
            MethodInfo isValid = typeof(ReadFocusService).GetMethod("IsValidOrderPart", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<string, string, bool> valid = (column, order) => (bool)isValid.Invoke(page, new object[] { column, order });

            // Column names match regardless of case, and an empty direction is allowed. An unknown
            // or empty column is rejected, as is a direction or column carrying an extra
            // statement, so neither can reach the ORDER BY text.
            Assert.True(valid("amount", "desc"));
            Assert.True(valid("Name", ""));
            Assert.False(valid("Missing", "asc"));
            Assert.False(valid("", "asc"));
            Assert.False(valid("Name", "asc; DROP TABLE ServiceData"));
            Assert.False(valid("Name;DELETE FROM DataService", "asc"));
        }
    }
}
