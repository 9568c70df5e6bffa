/*
 * Builds, on the server, the text of a script block that sets up a Kendo UI grid and its remote
 * kendo.data.DataSource from public settings and a list of SchemaColumn objects. DataSource writes
 * the data source declaration, and ToHtmlString embeds it in a CreateGrid{ControlName} function.
 * ToHtmlString can also add a document-ready call, browser sessionStorage persistence of the grid
 * state, and a reset function. Both members read and write the ASP.NET session under keys prefixed
 * with ControlName, so Session must be assigned before either is used. FilterInfo maps filter
 * operator spellings to and from QueryFilterOperatorTypes, parses date strings and renders one
 * filter as a JavaScript object literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTEVIK.Types;

namespace ElreRix.Kendo
{
    public class KendoGrid
    {
        /// <summary>
        /// Not set by the constructor; it must be assigned before DataSource or ToHtmlString runs,
        /// because both index into it and a null reference throws NullReferenceException.
        /// </summary>
        public System.Web.SessionState.HttpSessionState Session;

        /// <summary>
        /// Used as the element id, as the prefix of the generated JavaScript variable and function
        /// names, and as the prefix of every session key. For example, "Orders" yields
        /// OrdersDataSource, CreateGridOrders and the session key Orders_Filter.
        /// </summary>
        public string ControlName = "";

        public List<SchemaColumn> Columns = new List<SchemaColumn>();

        public bool PersistState = false;

        public bool Pageable = false;
        /// <summary>
        /// Inserted verbatim as the initial pageSize, and only when Pageable is true; it does not
        /// have to be one of the choices offered in the pager.
        /// </summary>
        public string PageSize = "25";

        /// <summary>
        /// Has an effect only when Pageable is false, because Pageable already turns on server
        /// sorting together with the other server operations.
        /// </summary>
        public bool ServerSorting = false;

        public bool Sortable = false;

        public bool ExportableXLSX = false;

        public bool Filterable = false;

        public bool ReSizeable = false;
        public bool ReOrderable = false;

        public bool Groupable = false;

        public bool Scrollable = false;

        public string ReadUrl = "";

        public string CommandsWidth = "";

        /// <summary>
        /// Emitted raw as the value of a toolbar template entry, so it must be a JavaScript
        /// expression, such as a quoted string, rather than bare markup.
        /// </summary>
        public string ToolbarTemplate = "";

        /// <summary>
        /// A value of zero or less leaves out the height option.
        /// </summary>
        public int Height = 0;

        public bool Selectable = false;

        /// <summary>
        /// OnDataBound is pasted as statements into the body of a dataBound handler, where e is the
        /// event argument; OnChange is pasted as the value of change, so it must be a function
        /// expression or a function name.
        /// </summary>
        public string OnDataBound = "";
        public string OnChange = "";

        /// <summary>
        /// Produces a statement that declares var {ControlName}DataSource reading JSON from
        /// ReadUrl. When Pageable is true, every paging, filtering, sorting, grouping and aggregate
        /// operation is delegated to the server, and the response is read through the data, total
        /// and aggregates fields.
        /// </summary>
        public string DataSource
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("");
                sb.AppendLine("var " + this.ControlName + "DataSource = new kendo.data.DataSource({");
                sb.AppendLine("    transport: {");
                sb.AppendLine("        read: {");
                sb.AppendLine("            url: '" + this.ReadUrl + "',");
                sb.AppendLine("            dataType: 'json'");
                sb.AppendLine("        }");
                sb.AppendLine("    },");

                // A non-empty session value under {ControlName}_Filter is inserted raw as the
                // initial filter, so it has to be a JavaScript filter literal, in the same shape
                // that FilterInfo.ToJsFilter produces.
                if (!String.IsNullOrEmpty(Session[this.ControlName + "_Filter"].ToVeltevikString()))
                {
                    sb.AppendLine("    filter: " + Session[this.ControlName + "_Filter"].ToVeltevikString() + ",");
                }

                if (this.Pageable)
                {
                    sb.AppendLine("    pageSize: " + this.PageSize + ",");
                    sb.AppendLine("    serverPaging: true,");
                    sb.AppendLine("    serverFiltering: true,");
                    sb.AppendLine("    serverSorting: true,");
                    sb.AppendLine("    serverGrouping: true,");
                    sb.AppendLine("    serverAggregates: true,");
                }
                else if (this.ServerSorting)
                {
                    sb.AppendLine("    serverSorting: true,");
                }

                sb.AppendLine("    schema: {");

                if (this.Pageable)
                {
                    sb.AppendLine("        data: \"data\",");
                    sb.AppendLine("        total: \"total\",");
                    sb.AppendLine("        aggregates: \"aggregates\",");
                }

                // Grouped results are read from a groups field only when paging is also on,
                // because grouping is delegated to the server only in that branch.
                if (this.Pageable && this.Groupable)
                {
                    sb.AppendLine("        groups: \"groups\",");
                }

                sb.AppendLine("        model: {");
                sb.AppendLine("            fields: {");

                string sortOn = "";
                string sortDirection = "";

                // Each column contributes its ToModel text, joined by commas with no comma after
                // the last one. Every DefaultSortBy column overwrites sortOn, so the last one
                // wins: with A (descending) and then B both marked, the initial sort is B asc.
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    if (this.Columns[i].DefaultSortBy)
                    {
                        sortOn = this.Columns[i].Name;
                        if (this.Columns[i].SortDescending)
                        {
                            sortDirection = "desc";
                        }
                        else
                        {
                            sortDirection = "asc";
                        }
                    }

                    sb.Append("                " + this.Columns[i].ToModel());
                    if (i < this.Columns.Count - 1)
                    {
                        sb.AppendLine(",");
                    }
                    else
                    {
                        sb.AppendLine("");
                    }
                }

                sb.AppendLine("            }");
                sb.AppendLine("        }");
                sb.AppendLine("    }");

                // Schema is closed without a trailing comma, so sort and aggregate each begin with
                // their own comma to continue the object literal.
                if (!String.IsNullOrEmpty(sortOn))
                {
                    sb.AppendLine(",    sort: { field: '" + sortOn + "', dir: '" + sortDirection + "' }");
                }

                // One aggregate entry is written per column whose Aggregate is non-empty, for
                // example { field: 'Total', aggregate: 'sum' }.
                List<SchemaColumn> agColumns = this.Columns.FindAll(c => !String.IsNullOrEmpty(c.Aggregate));

                if (agColumns.Count > 0)
                {
                    sb.AppendLine(",    aggregate: [");
                    for (int i = 0; i < agColumns.Count; i++)
                    {
                        sb.Append("         { field: '" + agColumns[i].Name + "', aggregate: '" + agColumns[i].Aggregate + "' }");
                        if (i < agColumns.Count - 1)
                        {
                            sb.AppendLine(",");
                        }
                        else
                        {
                            sb.AppendLine("");
                        }
                    }
                    sb.AppendLine("     ]");
                }

                sb.AppendLine("});");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns a whole script element. When AutoLoad is false, the page must call
        /// CreateGrid{ControlName}() itself. ResetLabel is the text of the reset button, which is
        /// added only when both AutoLoad and PersistState are true. Rendering also writes
        /// {ControlName}_Fieldlist and, with PersistState, {ControlName}_ResetGrid into the
        /// session.
        /// </summary>
        public string ToHtmlString(bool AutoLoad = true, string ResetLabel = "Liste zurücksetzen")
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<script>");

            sb.AppendLine(this.DataSource);
            sb.AppendLine("");

            sb.AppendLine("function CreateGrid" + this.ControlName + "() {");

            // _Fieldlist is stored only at the end of this method, so this check sees a value left
            // by an earlier render in the same session. On the first render, the generated code
            // drops any options saved in the browser before it builds the grid.
            if (this.PersistState && String.IsNullOrEmpty(Session[this.ControlName + "_Fieldlist"].ToVeltevikString()))
            {
                sb.AppendLine("sessionStorage.removeItem('" + this.ControlName + "Options');");
            }

            sb.AppendLine("$('#" + this.ControlName + "').kendoGrid({");
            sb.AppendLine("    dataSource: " + this.ControlName + "DataSource,");
            // With autoBind false, creating the grid issues no request; the single read happens at
            // the end of the create function, after any saved options have been applied.
            sb.AppendLine("    autoBind: false,");

            if (this.Pageable)
            {
                sb.AppendLine("    pageable: {");
                sb.AppendLine("        input: true,");
                sb.AppendLine("        refresh: true,");
                // Writes pageSizes: [5, 10, 25, 50, 100, "all"]. Each fixed size is followed by ",
                // " and the list is closed by the "all" entry.
                sb.Append("        pageSizes: [");

                List<String> pagesizes = new List<String>();
                pagesizes.Add("5");
                pagesizes.Add("10");
                pagesizes.Add("25");
                pagesizes.Add("50");
                pagesizes.Add("100");

                foreach (String s in pagesizes)
                {
                    sb.Append(s + ", ");
                }

                sb.AppendLine("\"all\"]");
                sb.AppendLine("    },");

                if (this.PersistState)
                {
                    // This handler, like the sort, filter, resize, reorder and group handlers
                    // below, saves kendo.stringify(getOptions()) into sessionStorage under
                    // {ControlName}Options. The save runs 100 ms after the event, so that the
                    // change has taken effect before the options are read.
                    sb.AppendLine("    page: function(e) { setTimeout(function() {sessionStorage[\"" + this.ControlName + "Options\"] = kendo.stringify($(\"#" + this.ControlName + "\").data(\"kendoGrid\").getOptions());}, 100); },");
                }
            }

            if (this.Sortable)
            {
                sb.AppendLine("    sortable: true,");

                if (this.PersistState)
                {
                    sb.AppendLine("    sort: function(e) { setTimeout(function() {sessionStorage[\"" + this.ControlName + "Options\"] = kendo.stringify($(\"#" + this.ControlName + "\").data(\"kendoGrid\").getOptions());}, 100); },");
                }
            }

            if (this.Filterable)
            {
                sb.AppendLine("    filterable: true,");

                if (this.PersistState)
                {
                    sb.AppendLine("    filter: function(e) { setTimeout(function() {sessionStorage[\"" + this.ControlName + "Options\"] = kendo.stringify($(\"#" + this.ControlName + "\").data(\"kendoGrid\").getOptions());}, 100); },");
                }
            }

            if (!String.IsNullOrEmpty(this.OnDataBound))
            {
                sb.AppendLine("    dataBound: function(e) {");

                if (!String.IsNullOrEmpty(this.OnDataBound))
                {
                    sb.AppendLine("        " + this.OnDataBound);
                }

                sb.AppendLine("    },");
            }

            if (!String.IsNullOrEmpty(this.OnChange))
            {
                sb.AppendLine("    change: " + this.OnChange + ",");
            }

            // Only false is written; when Scrollable is true the option is left out and the widget
            // default applies.
            if (!this.Scrollable)
            {
                sb.AppendLine("    scrollable: false,");
            }

            if (this.Selectable)
            {
                sb.AppendLine("    selectable: true,");
            }

            if (this.ReSizeable)
            {
                sb.AppendLine("    resizable: true,");

                if (this.PersistState)
                {
                    sb.AppendLine("    columnResize: function(e) { setTimeout(function() {sessionStorage[\"" + this.ControlName + "Options\"] = kendo.stringify($(\"#" + this.ControlName + "\").data(\"kendoGrid\").getOptions());}, 100); },");
                }
            }

            if (this.ReOrderable)
            {
                sb.AppendLine("    reorderable: true,");

                if (this.PersistState)
                {
                    sb.AppendLine("    columnReorder: function(e) { setTimeout(function() {sessionStorage[\"" + this.ControlName + "Options\"] = kendo.stringify($(\"#" + this.ControlName + "\").data(\"kendoGrid\").getOptions());}, 100); },");
                }
            }

            if (this.Groupable)
            {
                sb.AppendLine("    groupable: true,");

                if (this.PersistState)
                {
                    sb.AppendLine("    group: function(e) { setTimeout(function() {sessionStorage[\"" + this.ControlName + "Options\"] = kendo.stringify($(\"#" + this.ControlName + "\").data(\"kendoGrid\").getOptions());}, 100); },");
                }
            }

            // The excel command comes first, and the custom template follows. A separating comma
            // is written only when both are present.
            if (this.ExportableXLSX || !String.IsNullOrEmpty(this.ToolbarTemplate))
            {
                sb.AppendLine("    toolbar: [");
                if (this.ExportableXLSX)
                {
                    sb.AppendLine("        \"excel\"");
                }
                if (!String.IsNullOrEmpty(this.ToolbarTemplate))
                {
                    if (this.ExportableXLSX)
                    {
                        sb.AppendLine("        ,");
                    }
                    sb.AppendLine("        { template: " + this.ToolbarTemplate + " }");
                }
                sb.AppendLine("    ],");
            }

            // The export file is named {ControlName}.xlsx, and allPages makes the export include
            // every page rather than only the page on screen.
            if (this.ExportableXLSX)
            {
                sb.AppendLine("    excel: {");
                sb.AppendLine("        fileName: '" + this.ControlName + ".xlsx',");
                sb.AppendLine("        filterable: true,");
                sb.AppendLine("        allPages: true");
                sb.AppendLine("    },");
            }

            if (this.Height > 0)
            {
                sb.AppendLine("    height: " + this.Height.ToString() + ",");
            }

            // Each column's ToColumn text is joined by commas, with no comma after the last one.
            sb.AppendLine("    columns: [");
            for (int i = 0; i < this.Columns.Count; i++)
            {
                sb.Append("        " + this.Columns[i].ToColumn());
                if (i < this.Columns.Count - 1)
                {
                    sb.AppendLine(",");
                }

            }

            sb.AppendLine("    ]");
            sb.AppendLine("});");

            // Only the dataSource part of the saved options is applied, which restores paging,
            // sort, filter and group state. The column definitions from this render are kept.
            // setOptions runs before the read below, so the first request already uses the
            // restored state.
            if (this.PersistState)
            {
                sb.AppendLine("");
                sb.AppendLine("    var " + this.ControlName + "Options = sessionStorage[\"" + this.ControlName + "Options\"];");
                sb.AppendLine("    if (" + this.ControlName + "Options) { ");
                sb.AppendLine("        var " + this.ControlName + "OptionsObj = JSON.parse(" + this.ControlName + "Options);");
                sb.AppendLine("        var " + this.ControlName + "OptionsSourceOnly = { dataSource: " + this.ControlName + "OptionsObj.dataSource };");
                sb.AppendLine("        $(\"#" + this.ControlName + "\").data(\"kendoGrid\").setOptions(" + this.ControlName + "OptionsSourceOnly);");
                sb.AppendLine("    }");
            }

            sb.AppendLine("    $('#" + this.ControlName + "').data('kendoGrid').dataSource.read();");

            sb.AppendLine("}");

            sb.AppendLine("");

            // The reset button is appended inside the grid element after CreateGrid has run.
            if (AutoLoad)
            {
                sb.AppendLine("$(document).ready(function() {");
                sb.AppendLine("    CreateGrid" + this.ControlName + "();");

                if (this.PersistState)
                {
                    sb.Append("    $(\"#" + this.ControlName + "\").append(\"<div style='padding:5px;'><button class='k-button' type='button' onclick='Reset" + this.ControlName + "()'>" + ResetLabel + "</button>");
                    sb.AppendLine("</div>\");");
                }

                sb.AppendLine("});");
            }

            // The ticks value is fixed at render time and also stored in the session, so the reset
            // parameter on the reloaded URL matches {ControlName}_ResetGrid. Any earlier
            // &reset=digits is removed first: "Page.aspx?id=3&reset=111" becomes
            // "Page.aspx?id=3&reset=" followed by the new ticks.
            if (this.PersistState)
            {
                sb.AppendLine("");
                sb.AppendLine("function Reset" + this.ControlName + "() {");
                sb.AppendLine("    sessionStorage.removeItem(\"" + this.ControlName + "Options\");");
                string ticks = DateTime.Now.Ticks.ToString();
                Session[this.ControlName + "_ResetGrid"] = ticks;
                sb.AppendLine("    location.href = location.href.replace(/&reset=[0-9]*/g, '') + '&reset=" + ticks + "';");

                sb.AppendLine("}");
            }

            sb.AppendLine("</script>");

            // Stored after every render; the check near the start of the create function reads it
            // on the next render.
            Session[this.ControlName + "_Fieldlist"] = Util.GetXmlFieldList(this.Columns);

            return sb.ToString();
        }

        /// <summary>
        /// The default read endpoint is ReadFocusService.aspx?prefix={name}, so "Orders" reads from
        /// ReadFocusService.aspx?prefix=Orders. ReadUrl can be overwritten before rendering.
        /// </summary>
        public KendoGrid(string _GridName)
        {
            this.ControlName = _GridName;
            this.ReadUrl = "ReadFocusService.aspx?prefix=" + this.ControlName;
        }
    }

    /// <summary>
    /// Holds one filter condition, or two conditions joined by Logic. A non-empty Logic selects the
    /// two-condition form in ToJsFilter.
    /// </summary>
    public class FilterInfo
    {
        public string Field1 { get; set; }
        public QueryFilterOperatorTypes Operator1 { get; set; }
        public string StringOperator1 { get; set; }
        public string Value1 { get; set; }
        public string Field2 { get; set; }
        public QueryFilterOperatorTypes Operator2 { get; set; }
        public string StringOperator2 { get; set; }
        public string Value2 { get; set; }
        public string Logic { get; set; }

        /// <summary>
        /// Maps operator spellings to the enum. Matching is case-sensitive. Unknown or null input
        /// falls back to CONTAINS.
        /// </summary>
        static public QueryFilterOperatorTypes ParseOperator(string Operator)
        {
            switch (Operator)
            {
                case "eq":
                case "==":
                case "isequalto":
                case "equals":
                case "equalto":
                case "equal":
                    return QueryFilterOperatorTypes.EQUAL;

                case "neq":
                case "!=":
                case "isnotequalto":
                case "notequals":
                case "notequalto":
                case "notequal":
                case "ne":
                    return QueryFilterOperatorTypes.NOTEQUAL;

                case "gt":
                case ">":
                case "isgreaterthan":
                case "greaterthan":
                case "greater":
                    return QueryFilterOperatorTypes.GREATER;

                case "gte":
                case ">=":
                case "isgreaterthanorequalto":
                case "greaterthanequal":
                case "ge":
                    return QueryFilterOperatorTypes.GREATEROREQUAL;

                case "lt":
                case "<":
                case "islessthan":
                case "lessthan":
                case "less":
                    return QueryFilterOperatorTypes.LOWER;

                case "lte":
                case "<=":
                case "islessthanorequalto":
                case "lessthanequal":
                case "le":
                    return QueryFilterOperatorTypes.LOWEROREQUAL;

                case "startswith":
                    return QueryFilterOperatorTypes.STARTSWITH;

                case "endswith":
                    return QueryFilterOperatorTypes.ENDSWITH;

                case "contains":
                    return QueryFilterOperatorTypes.CONTAINS;

                case "doesnotcontain":
                    return QueryFilterOperatorTypes.NOTCONTAINS;

                case "isnull":
                    return QueryFilterOperatorTypes.ISNULL;

                case "isnotnull":
                    return QueryFilterOperatorTypes.ISNOTNULL;

                default:
                    return QueryFilterOperatorTypes.CONTAINS;
            }
        }

        /// <summary>
        /// Produces the long spellings, which ParseOperator accepts again. For example, EQUAL
        /// gives "equals" and back.
        /// </summary>
        static public string OperatorToString(QueryFilterOperatorTypes Operator)
        {
            switch (Operator)
            {
                case QueryFilterOperatorTypes.EQUAL:
                    return "equals";

                case QueryFilterOperatorTypes.NOTEQUAL:
                    return "notequals";

                case QueryFilterOperatorTypes.GREATER:
                    return "greater";

                case QueryFilterOperatorTypes.GREATEROREQUAL:
                    return "greaterthanequal";

                case QueryFilterOperatorTypes.LOWER:
                    return "less";

                case QueryFilterOperatorTypes.LOWEROREQUAL:
                    return "lessthanequal";

                case QueryFilterOperatorTypes.STARTSWITH:
                    return "startswith";

                case QueryFilterOperatorTypes.ENDSWITH:
                    return "endswith";

                case QueryFilterOperatorTypes.CONTAINS:
                    return "contains";

                case QueryFilterOperatorTypes.NOTCONTAINS:
                    return "doesnotcontain";

                case QueryFilterOperatorTypes.ISNULL:
                    return "isnull";

                case QueryFilterOperatorTypes.ISNOTNULL:
                    return "isnotnull";

                default:
                    return "contains";
            }
        }

        /// <summary>
        /// The input must not be null, because Length is read first. It is cut to 24 characters, so
        /// "Mon Jan 05 2015 13:45:00 GMT+0100" becomes "Mon Jan 05 2015 13:45:00" and matches the
        /// first format, and "2015-01-05T13:45:00.000Z" is exactly 24 characters. If the final
        /// TryParse fails, its out value is DateTime.MinValue, and that value is returned.
        /// </summary>
        static public DateTime ParseValueAsDateTime(string DateTimeString)
        {
            DateTime dtString = DateTime.Now;
            if (DateTimeString.Length >= 24)
            {
                DateTimeString = DateTimeString.Substring(0, 24);
            }

            if (DateTime.TryParseExact(DateTimeString, "ddd MMM d yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtString))
            {
                return dtString;
            }
            else if (DateTime.TryParseExact(DateTimeString, "yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtString))
            {
                return dtString;
            }
            else
            {
                DateTime.TryParse(DateTimeString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtString);

                return dtString;
            }
        }

        /// <summary>
        /// Every value is JavaScript-string-encoded and placed in single quotes, and Logic is
        /// lowercased. For example, Field1 "Name", StringOperator1 "contains" and Value1 "O'Neil"
        /// with no Logic give {field:'Name',operator:'contains',value:'O\'Neil'}. The text
        /// operators are used here, not the enum properties.
        /// </summary>
        public string ToJsFilter()
        {
            if (!String.IsNullOrEmpty(this.Logic))
            {
                return "{logic:'" + JsEncode(this.Logic.ToLower()) + "', filters: [{field:'" + JsEncode(this.Field1) + "',operator:'" + JsEncode(this.StringOperator1) + "',value:'" + JsEncode(this.Value1) + "'},{field:'" + JsEncode(this.Field2) + "',operator:'" + JsEncode(this.StringOperator2) + "',value:'" + JsEncode(this.Value2) + "'}]}";
            }
            else
            {
                return "{field:'" + JsEncode(this.Field1) + "',operator:'" + JsEncode(this.StringOperator1) + "',value:'" + JsEncode(this.Value1) + "'}";
            }
        }

        private static string JsEncode(string value)
        {
            return System.Web.HttpUtility.JavaScriptStringEncode(value);
        }
    }

    /// <summary>
    /// Plain holders for a field name and its order, grouping or aggregate text; nothing in them
    /// checks the values.
    /// </summary>
    public class SortingInfo
    {
        public string SortOrder { get; set; }
        public string SortOn { get; set; }
    }

    public class GroupingInfo
    {
        public string GroupOrder { get; set; }
        public string GroupOn { get; set; }
    }

    public class AggregateInfo
    {
        public string Aggregate { get; set; }
        public string AggregateOn { get; set; }
    }
}
