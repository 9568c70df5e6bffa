/*
 * Serves the JSON data for a Kendo grid bound to one data service. Page_Load reads the target,
 * target id and service id from the query string and restores that service's column schema from
 * session. It turns the grid's filter, grouping, sorting and paging parameters into query filters
 * and an order-by string, fetches the rows, and returns them as a page or as nested groups with
 * summary aggregates. The Columns field filled there is read by IsValidOrderPart and GetGrouping,
 * so both rely on Page_Load having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using VELTEVIK.Types;
using System.IO;
using ElreRix.Kendo;
using System.Globalization;

namespace ElreRix
{
    public partial class ReadFocusService : System.Web.UI.Page
    {

        /// <summary>
        /// Column schema of the requested data service; empty until Page_Load restores it, and used
        /// to validate filters, order parts, row keys and grouping.
        /// </summary>
        List<SchemaColumn> Columns = new List<SchemaColumn>();

        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Summary values keyed first by column name, then by aggregate name, for example
            // Aggregates["Amount"]["sum"].
            Dictionary<string, Dictionary<string, object>> Aggregates = new Dictionary<string, Dictionary<string, object>>();



            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

            
            // Receives the filter statement from GetFilterStatement; it is only stored in session,
            // while the fetch below uses reportQueryFilter.
            string F = "";
            StringBuilder OrderBy = new StringBuilder();

            List<VeltevikQueryFilter> reportQueryFilter = new List<VeltevikQueryFilter>();

            string veltevikTargetId = "";
            string veltevikTargetObject = "";
            string sisdataserviceId = "";

            if (HttpContext.Current.Request.QueryString.AllKeys.Contains("target"))
            {
                veltevikTargetObject = HttpContext.Current.Request.QueryString["target"];
            }

            if (HttpContext.Current.Request.QueryString.AllKeys.Contains("targetid"))
            {
                veltevikTargetId = HttpContext.Current.Request.QueryString["targetid"];
            }

            if (HttpContext.Current.Request.QueryString.AllKeys.Contains("veltevik_dataserviceid"))
            {
                sisdataserviceId = HttpContext.Current.Request.QueryString["veltevik_dataserviceid"];
            }
            
            // Remembers the page size per data service, so service id 7 writes
            // FocusService7_LastPageSize; an empty value leaves the previous entry.
            if (HttpContext.Current.Request.QueryString.AllKeys.Contains("pageSize") && !string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["pageSize"]))
            {
                Session["FocusService" + sisdataserviceId + "_LastPageSize"] = HttpContext.Current.Request.QueryString["pageSize"];
            }

            // The schema is XML read from the per-service session key, e.g.
            // FocusService7_Fieldlist for service id 7.
            Columns = VeltevikUtils.DeserializeFromXml<List<SchemaColumn>>(Session["FocusService" + sisdataserviceId + "_Fieldlist"].ToVeltevikString());

            KendoRequestParameters Params = new KendoRequestParameters();

            // A Take of 0 is treated as no page size and replaced by an upper bound of 10000 rows.
            if (Params.Take==0)
            {
                Params.Take = 10000;
            }

            // A grid filter is kept only if its first field names a schema column, compared
            // case-insensitively. When Logic is set the filter is compound, and its second field
            // must match a column too, or the whole filter is dropped.
            for (int i = 0; i < Params.Filters.Count; i++)
            {
                SchemaColumn l = Columns.Find(c => c.Name.ToLower() == Params.Filters[i].Field1.ToLower());
                if (l != null)
                {
                    // Spaltentyp prüfen:
                    SchemaColumn r = null;
                    if (!string.IsNullOrEmpty(Params.Filters[i].Logic))
                    {
                        r = Columns.Find(c => c.Name.ToLower() == Params.Filters[i].Field2.ToLower());
                        if (r == null)
                        {
                            continue;
                        }
                    }

                    VeltevikQueryFilter Filter = new VeltevikQueryFilter();

                    Filter.ColumnName = Params.Filters[i].Field1;
                    Filter.ColumnName2 = Params.Filters[i].Field2;
                    Filter.FilterValue = Params.Filters[i].Value1;
                    Filter.FilterValue2 = Params.Filters[i].Value2;

                    // Converts the first value by column type: date values are parsed after '+' is
                    // turned back into a space, and numeric and currency values become double.
                    // String and integer values keep the raw value set above, as does an empty
                    // date value.
                    switch (l.ColumnType)
                    {
                        case ColumnTypes.Datetime:
                        case ColumnTypes.Date:
                            {
                                if (Params.Filters[i].Value1.ToVeltevikString() != "") Filter.FilterValue = FilterInfo.ParseValueAsDateTime(Params.Filters[i].Value1.ToVeltevikString().Replace('+',' '));
                                break;
                            }
                        case ColumnTypes.Currency:
                        case ColumnTypes.Numeric:
                            Filter.FilterValue = Params.Filters[i].Value1.ToDouble();
                            break;
                        case ColumnTypes.String:
                            break;
                        case ColumnTypes.Integer:
                            break;
                    }

                    // The second value is converted the same way, by the type of the second
                    // column.
                    if (r != null)
                    {
                        switch (r.ColumnType)
                        {
                            case ColumnTypes.String:
                                break;
                            case ColumnTypes.Integer:
                                break;
                            case ColumnTypes.Datetime:
                            case ColumnTypes.Date:
                                {
                                    if (Params.Filters[i].Value2.ToVeltevikString() != "") Filter.FilterValue2 = FilterInfo.ParseValueAsDateTime(Params.Filters[i].Value2.ToVeltevikString().Replace('+', ' '));
                                    break;
                                }
                            case ColumnTypes.Currency:
                            case ColumnTypes.Numeric:
                                Filter.FilterValue2 = Params.Filters[i].Value2.ToDouble();
                                break;
                            default:
                                break;
                        }
                    }


                    Filter.FilterOperator = Params.Filters[i].Operator1;
                    Filter.FilterOperator2 = Params.Filters[i].Operator2;
                    Filter.Logic = Params.Filters[i].Logic;

                    reportQueryFilter.Add(Filter);
                }
            }

            // An empty statement is stored as "{}", so the session entry holds a value after every
            // request.
            Params.GetFilterStatement(Columns, false, out F);
            if (!string.IsNullOrEmpty(F))
            {
                Session["FocusService" + sisdataserviceId + "_Filter"] = F;
            }
            else
            {
                Session["FocusService" + sisdataserviceId + "_Filter"] = "{}";
            }
            
            // Grouping columns come first in the order-by, so rows arrive sorted by group.
            // Grouping on Region asc and sorting on Name desc gives "Region asc,Name desc," before
            // the trailing comma is trimmed in the fetch call.
            if (Params.Grouping.Count > 0)
            {
                for (int i = 0; i < Params.Grouping.Count; i++)
                {
                    if (IsValidOrderPart(Params.Grouping[i].GroupOn, Params.Grouping[i].GroupOrder.ToVeltevikString()))
                    {
                        OrderBy.Append(Params.Grouping[i].GroupOn);
                        OrderBy.Append(" ");
                        OrderBy.Append(Params.Grouping[i].GroupOrder);
                        OrderBy.Append(",");
                    }
                }
            }

            if (Params.Sortings.Count > 0)
            {
                for (int i = 0; i < Params.Sortings.Count; i++)
                {
                    // A sort on a column that is already grouped is skipped, so each column
                    // appears once and the grouping direction wins.
                    if (!Params.Grouping.Exists(g => g.GroupOn == Params.Sortings[i].SortOn)
                        && IsValidOrderPart(Params.Sortings[i].SortOn, Params.Sortings[i].SortOrder.ToVeltevikString()))
                    {
                        OrderBy.Append(Params.Sortings[i].SortOn);
                        OrderBy.Append(" ");
                        OrderBy.Append(Params.Sortings[i].SortOrder);
                        OrderBy.Append(",");
                    }
                }
            }

            // When a drill-down column is stored in session for this service, an equality filter
            // on its stored value is added to the grid's own filters.
            if (!string.IsNullOrEmpty(Session["FocusServiceDrillColumn" + sisdataserviceId].ToVeltevikString()))
            {
                VeltevikQueryFilter F1 = new VeltevikQueryFilter();

                F1.ColumnName = Session["FocusServiceDrillColumn" + sisdataserviceId].ToVeltevikString();
                F1.FilterOperator = QueryFilterOperatorTypes.EQUAL;
                F1.FilterValue = Session["FocusServiceDrillValue" + sisdataserviceId].ToVeltevikString();

                reportQueryFilter.Add(F1);
            }

            VeltevikQueryResult L = Extensions.GET_ServiceData(this, sisdataserviceId, veltevikTargetObject, veltevikTargetId, Params.Take, Params.Skip, OrderBy.ToString().TrimEnd(new char[] { ',' }), reportQueryFilter, false);

            // Each row becomes a dictionary keyed by schema column name; a column the row lacks is
            // left out, and a duplicate name keeps its first value.
            foreach (VeltevikRow row in L.Rows)
            {
                Dictionary<string, object> o = new Dictionary<string, object>();

                for (int i = 0; i < Columns.Count; i++)
                {
                    if ((row[Columns[i].Name] != null)
                        &&(!o.ContainsKey(Columns[i].Name)))
                    {
                        // Date values are kept as returned rather than turned into text, since
                        // GetGrouping casts them to DateTime; an empty date becomes the empty
                        // string.
                        if (Columns[i].ColumnType == ColumnTypes.Date || Columns[i].ColumnType ==ColumnTypes.Datetime)
                        {
                            if (string.IsNullOrEmpty(row[Columns[i].Name].Value.ToVeltevikString()))
                            {
                                o.Add(Columns[i].Name, "");
                            }
                            else
                            {
                                o.Add(Columns[i].Name, row[Columns[i].Name].Value);
                            }
                        }
                        else
                        {
                            // For users whose session language is en, numeric and currency text
                            // has commas replaced by dots, so 1234,5 becomes 1234.5; other
                            // languages get the text unchanged.
                            if ((Session["VeltevikUserLanguage"].ToVeltevikString().ToLower() == "en")
                                && ((Columns[i].ColumnType == ColumnTypes.Currency) ||(Columns[i].ColumnType == ColumnTypes.Numeric)))
                            {
                                o.Add(Columns[i].Name, row[Columns[i].Name].Value.ToVeltevikString().Replace(",", "."));
                            }
                            else
                            {
                                o.Add(Columns[i].Name, row[Columns[i].Name].Value.ToVeltevikString());
                            }
                        }

                        // Adds a display value under text_ plus the column name. File-path columns
                        // get the file name alone, so docs\report.pdf gives report.pdf; other
                        // columns get the column's Parameter when one is set.
                        if (Columns[i].ColumnType == ColumnTypes.Filepath)
                        {
                            o.Add("text_" + Columns[i].Name, Path.GetFileName(row[Columns[i].Name].Value.ToVeltevikString()));
                        }
                        else if (!string.IsNullOrEmpty(Columns[i].Parameter))
                        {
                            o.Add("text_" + Columns[i].Name, Columns[i].Parameter);
                        }
                    }
                }

                rows.Add(o);
            }


            // Aggregates are filled only when the server returned a summary row. A requested
            // aggregate counts only when its column exists in the schema, compared exactly, and in
            // the summary row, compared case-insensitively.
            if (L.SummaryRow != null)
            {
                foreach (var Aggregate in Params.Aggregates)
                {
                    Dictionary<string, object> val = new Dictionary<string, object>();
                    SchemaColumn Column = Columns.Find(c => c.Name == Aggregate.AggregateOn);

                    if (Column != null)
                    {
                        VeltevikColumn Col = L.SummaryRow.Columns.Find(item => item.Name.ToLower() == Column.Name.ToLower());

                        if (Col != null)
                        {
                            // Several aggregates on one column share one inner dictionary, so sum
                            // and max on Amount end up together under Aggregates["Amount"]; a
                            // repeated aggregate name overwrites the earlier value.
                            if (Aggregates.ContainsKey(Aggregate.AggregateOn))
                            {
                                val = Aggregates[Aggregate.AggregateOn];
                            }
                            else
                            {
                                Aggregates.Add(Aggregate.AggregateOn, val);
                            }
                            val[Aggregate.Aggregate] = Column.GetColumnValue(Col.Value.ToVeltevikString());
                        }
                    }
                }
            }

            // ok, data retrieved in dictionary rows
            // now, we check for grouping:
            string output = "";
            // Grouped requests answer with nested groups built from this page's rows, others with
            // the flat rows; total is the server's row count, not the size of this page.
            if (Params.HasGrouping)
            {
                List<Dictionary<string, object>> Result;

                Result = GetGrouping(Params.Grouping, rows);
                output = new GroupingResponse
                {
                    groups = Result,
                    total = L.TotalRowCount,
                    aggregates = Aggregates
                }.ToJSON();
            }
            else
            {
                output = new PagingResponse
                {
                    data = rows,
                    total = L.TotalRowCount,
                    aggregates = Aggregates
                }.ToJSON();
            }
            // Drops anything after the last closing brace of the serialized object.
            output = output.Substring(0, output.LastIndexOf('}') + 1);

            Response.Clear();
            Response.CacheControl = "no-cache";
            Response.ContentType = "application/json";
            Response.Write(output);
            Response.End();
        }

        /// <summary>
        /// Guards the order-by text, which is built by concatenation. The column must name a schema
        /// column, compared case-insensitively, and the direction must be empty or letters only, so
        /// desc passes and desc;x fails.
        /// </summary>
        private bool IsValidOrderPart(string column, string order)
        {
            if (string.IsNullOrEmpty(column) || !Columns.Exists(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            return string.IsNullOrEmpty(order) || order.All(char.IsLetter);
        }

        /// <summary>
        /// Builds one level of groups and recurses with each group's rows for the remaining levels,
        /// so Region then Year gives Region groups whose items are Year groups. Groups must hold at
        /// least one entry, and every row needs a key for the group column.
        /// </summary>
        public List<Dictionary<string,object>>GetGrouping(List<GroupingInfo> Groups, List<Dictionary<string,object>> Data)
        {
            List<Dictionary<string,object>> Result = new List<Dictionary<string,object>>();

            GroupingInfo Group = Groups[0];

            var GroupMember = new List<string>();
                
            // Only the exact text asc sorts ascending; any other value, including null, sorts the
            // group keys descending.
            if (Group.GroupOrder=="asc")
            {
                string GroupOn = Group.GroupOn;
                SchemaColumn Column = Columns.Find(c => c.Name.ToLower() == GroupOn.ToLower());

                if ((Column != null) && (Column.ColumnType == ColumnTypes.Date || Column.ColumnType == ColumnTypes.Datetime))
                {

                    // Date columns group by year-week key, with empty dates under the empty key.
                    // Keys are ordered by the week's Monday, not as text, which would put week 10
                    // before week 9; the empty key maps to null and sorts first.
                    GroupMember = Data.Select<Dictionary<string, object>, string>(o => o[GroupOn] == null || o[GroupOn].ToVeltevikString() == "" ? "" : YearWeekOfDateTime(((DateTime)o[GroupOn]))).Distinct().OrderBy(o => DateTimeOfYearWeek(o)).ToList();
                }
                else
                {
                    GroupMember = Data.Select<Dictionary<string, object>, string>(o => o[GroupOn].ToVeltevikString()).Distinct().OrderBy(o => o).ToList();
                }
            }
            else
            {
                string GroupOn = Group.GroupOn;
                SchemaColumn Column = Columns.Find(c => c.Name.ToLower() == GroupOn.ToLower());

                if ((Column != null) && (Column.ColumnType == ColumnTypes.Date || Column.ColumnType == ColumnTypes.Datetime))
                {

                    GroupMember = Data.Select<Dictionary<string, object>, string>(o => o[GroupOn] == null || o[GroupOn].ToVeltevikString() == "" ? "" : YearWeekOfDateTime(((DateTime)o[GroupOn]))).Distinct().OrderByDescending(o => DateTimeOfYearWeek(o)).ToList();
                }
                else
                {
                    GroupMember = Data.Select<Dictionary<string, object>, string>(o => o[GroupOn].ToVeltevikString()).Distinct().OrderByDescending(o => o).ToList();
                }
             }

            for (int i = 0; i < GroupMember.Count; i++)
            {
                Dictionary<string, object> Elem = new Dictionary<string, object>();
                Elem.Add("aggregates", new List<string>());

                SchemaColumn Column = Columns.Find(c => c.Name.ToLower() == Group.GroupOn.ToLower());
                if ((Column != null) && (Column.ColumnType == ColumnTypes.Date || Column.ColumnType == ColumnTypes.Datetime))
                {
                    // For date groups the value is the Monday of the week, or null for the empty
                    // key.
                    Elem.Add("value", DateTimeOfYearWeek(GroupMember[i].ToVeltevikString()));
                }
                else
                {
                    Elem.Add("value", GroupMember[i]);
                }
                        
                Elem.Add("field", Group.GroupOn);
                
                List<Dictionary<string, object>> Items = new List<Dictionary<string, object>>();

                if ((Column != null) && (Column.ColumnType == ColumnTypes.Date || Column.ColumnType == ColumnTypes.Datetime))
                {

                    Items = Data.Where((Dictionary<string, object> o) => (o[Group.GroupOn] == null || o[Group.GroupOn].ToVeltevikString() == "" ? "" : YearWeekOfDateTime(((DateTime)o[Group.GroupOn]))) == GroupMember[i].ToVeltevikString()).ToList();
                }
                else
                {
                    Items = Data.Where((Dictionary<string, object> o) => o[Group.GroupOn].ToVeltevikString() == GroupMember[i].ToVeltevikString()).ToList();
                }
                
                if (Groups.Count > 1)
                {
                    Elem.Add("hasSubgroups", true);
                    Elem.Add("items", GetGrouping(Groups.Skip(1).ToList(), Items));
                }
                else
                {
                    Elem.Add("hasSubgroups", false);
                    Elem.Add("items", Items);
                }

                Result.Add(Elem);
            }

            return Result;
        }


        /// <summary>
        /// Returns a key made of the year, a dash and the week number without a leading zero. The
        /// shift moves Monday forward three days and Sunday back three days, since (DayOfWeek + 6)
        /// % 7 counts days from Monday.
        /// </summary>
        public string YearWeekOfDateTime(DateTime Date)
        {
            // the Thursday of the date's week holds the week's year and number, also at New Year
            Date = Date.AddDays(3 - ((int)Date.DayOfWeek + 6) % 7);
            return Date.Year.ToVeltevikString() + "-" + CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(Date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday).ToVeltevikString();
        }

        /// <summary>
        /// Reverses YearWeekOfDateTime, returning the Monday of the keyed week, or null for an
        /// empty key; the key must contain a dash.
        /// </summary>
        public DateTime? DateTimeOfYearWeek(string YearWeek)
        {
            if (string.IsNullOrEmpty(YearWeek)) return null;
            
            string[] Parts = YearWeek.Split('-');

            DateTime jan1 = new DateTime(Parts[0].ToInt(), 1, 1);
            // Finds the Thursday of the Sunday-to-Saturday week holding January 1; when January 1
            // is a Friday the offset is -1 and that Thursday falls in the previous year.
            int daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;

            DateTime firstThursday = jan1.AddDays(daysOffset);
            int firstThursdayWeek = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            int Week = Parts[1].ToInt();
            // If that Thursday lies in week 1, week N is N-1 weeks later; if it lies in the
            // previous year's last week, as when January 1 is a Friday or Saturday, week N is N
            // weeks later.
            if (firstThursdayWeek <= 1) 
            {
                Week--;
            }

            DateTime weekThursday = firstThursday.AddDays(Week * 7);

            return weekThursday.AddDays(-3);
        }

    }

    /// <summary>
    /// Reply for ungrouped requests: the page rows, aggregates per column and the server's total
    /// row count.
    /// </summary>
    public class PagingResponse
    {
        public List<Dictionary<string, object>> data { get; set; }
        public Dictionary<string, Dictionary<string, object>> aggregates { get; set; }

        public int total { get; set; }
    }

    public class GroupingResponse
    {
        public List<Dictionary<string, object>> groups { get; set; }
        public Dictionary<string,Dictionary<string,object>> aggregates { get; set; }
        public int total { get; set; }
    }
}
