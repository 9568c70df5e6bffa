/*
 * Reads a grid's paging, grouping, aggregate, sort and filter settings from the current HTTP
 * request's query string, where they arrive as bracketed keys such as sort[0][field]. It then
 * turns the collected filters into a where clause plus a bracketed filter string. The constructor
 * calls Populate at once, so an instance can only be built while HttpContext.Current is set.
 * Populate fills the public properties and lists. GetFilterStatement then walks Filters, matches
 * each field against a supplied column list, and picks SQL text by operator and column type, using
 * ToSqlNumber for numeric literals and ToSqlLogic for AND/OR joiners.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using VELTEVIK.Types;

namespace ElreRix.Kendo
{
    /// <summary>
    /// Every list property is replaced with a new list on each Populate call, so callers holding an
    /// older list reference keep the old values.
    /// </summary>
    public class KendoRequestParameters
    {
        /// <summary>
        /// Holds value of take requested, if take was not in Request value will be 0
        /// </summary>
        public int Take;

        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will Page property. This value is read feom Querry which is send be browser
        /// </summary>
        public int Page
        {
            // Read from the page key on its own; nothing in this class relates Page to Skip.
            get; set;
        }

        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will PageSize property. This value is read feom Querry which is send be browser
        /// </summary>
        public int PageSize
        {
            // Read from the pageSize key. Among the paging values, only this one is checked by
            // HasParams.
            get; set;
        }

        /// <summary>
        /// This is skip requested, if Take was used
        /// </summary>
        public int Skip
        {
            // Read from the skip key independently of take; no value here is computed from Page
            // and PageSize.
            get; set;
        }
        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will AndOrFilter property. This value is read feom Querry which is send be browser
        /// </summary>
        public string FilterLogic
        {
            // Populate stores the filter[logic] value trimmed and upper-cased. GetFilterStatement
            // uses it to join separate filters, and the merge step in Populate compares it with
            // "OR".
            get; set;
        }
        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will Grouping property. This value is read feom Querry which is send be browser
        /// </summary>
        public List<GroupingInfo> Grouping
        {
            // Built from group[i][dir] and group[i][field] pairs in index order, so position 0 is
            // the outermost grouping requested.
            get; set;
        }
        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will Sorting property. This value is read feom Querry which is send be browser
        /// </summary>
        public List<SortingInfo> Sortings
        {
            // Built from sort[i][dir] and sort[i][field] pairs in index order, keeping the order
            // the keys were numbered in.
            get; set;
        }
        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will Filter property. This value is read feom Querry which is send be browser
        /// </summary>
        public List<FilterInfo> Filters
        {
            // Each entry is either a single condition (Field1, Operator1, Value1) or a pair joined
            // by its own Logic. After an OR merge it can hold one entry built from two.
            get; set;
        }

        /// <summary>
        /// Certain grid have Non-Paging, which you Should use instead will Aggregate property. This value is read feom Querry which is send be browser
        /// </summary>
        public List<AggregateInfo> Aggregates
        {
            // Built from aggregate[i][aggregate] and aggregate[i][field] pairs; an entry with a
            // name but no field is dropped.
            get; set;
        }

        /// <summary>
        /// Checks if any parameter is populated
        /// </summary>
        public bool HasParams
        {
            // Page, Skip and Take are not checked. A request with only skip and take, and no
            // pageSize, sorts, groups, filters or aggregates, reports false.
            get
            {
                if (PageSize > 0)
                    return true;

                // The null checks matter only if a caller has set a list to null through its
                // setter, because Populate always assigns new lists.
                if (Grouping != null && Grouping.Count > 0)
                    return true;

                if (Sortings != null && Sortings.Count > 0)
                    return true;

                if (Filters != null && Filters.Count > 0)
                    return true;

                if (Aggregates != null && Aggregates.Count > 0)
                    return true;

                return false;
            }
        }


        /// <summary>
        /// Check if grouping is present
        /// </summary>
        public bool HasGrouping
        {
            get
            {
                // Same test as the grouping branch of HasParams. After Populate the list is never
                // null, so this comes down to a count check.
                if (Grouping != null && Grouping.Count > 0)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Main Constructor
        /// </summary>
        public KendoRequestParameters()
        {
            // Reads the request straight away. Outside a request HttpContext.Current is null and
            // reading Request throws a NullReferenceException.
            Populate();
        }
        /// <summary>
        /// Method for populating values
        /// </summary>
        public void Populate()
        {
            // Each paging value goes through ToVeltevikString then ToInt separately, so a missing
            // or odd key affects only its own property.
            Page = HttpContext.Current.Request.QueryString["page"].ToVeltevikString().ToInt();
            PageSize = HttpContext.Current.Request.QueryString["pageSize"].ToVeltevikString().ToInt();
            Skip = HttpContext.Current.Request.QueryString["skip"].ToVeltevikString().ToInt();
            Take = HttpContext.Current.Request.QueryString["take"].ToVeltevikString().ToInt();
            
            // Trimming and upper-casing lets " or " and "Or" match the exact "OR" comparison in
            // the merge step below.
            FilterLogic = HttpContext.Current.Request.QueryString["filter[logic]"].ToVeltevikString().Trim().ToUpper();
            
            //"Grouping" = Grouping      
            Grouping = new List<GroupingInfo>();
            // At most 20 groups are read, at indexes 0 to 19. The loop stops at the first index
            // with no dir key, so a gap ends the series: with group[0] and group[2] present but no
            // group[1], only group[0] is kept.
            for (int i = 0; i < 20; i++)
            {
                string groupOrder = HttpContext.Current.Request.QueryString["group[" + i + "][dir]"];
                // The dir key alone decides whether the series goes on. An entry with a dir but no
                // field is skipped without ending the loop.
                if (groupOrder == null)//last in series
                    break;

                string groupOn = HttpContext.Current.Request.QueryString["group[" + i + "][field]"];
                if (groupOn != null)
                {
                    Grouping.Add(new GroupingInfo { GroupOn = groupOn, GroupOrder = groupOrder });
                }
            }


            //"Aggregate" = Aggregates
            Aggregates = new List<AggregateInfo>();
            // Same 20-entry limit and gap rule as grouping, but here the aggregate-name key is the
            // one that ends the series.
            for (int i = 0; i < 20; i++)
            {
                string aggregate = HttpContext.Current.Request.QueryString["aggregate[" + i + "][aggregate]"];
                if (aggregate == null)//last in series
                    break;

                string aggregateOn = HttpContext.Current.Request.QueryString["aggregate[" + i + "][field]"];
                if (aggregateOn != null)
                {
                    Aggregates.Add(new AggregateInfo { AggregateOn = aggregateOn, Aggregate = aggregate });
                }
            }


            //"Sort" = Sortings
            Sortings = new List<SortingInfo>();
            // Same 20-entry limit and gap rule. The direction text is stored as sent, with no case
            // change or check.
            for (int i = 0; i < 20; i++)
            {
                string sortOrder = HttpContext.Current.Request.QueryString["sort[" + i + "][dir]"];
                if (sortOrder == null)//last in series
                    break;

                string sortOn = HttpContext.Current.Request.QueryString["sort[" + i + "][field]"];
                if (sortOn != null)
                {
                    Sortings.Add(new SortingInfo { SortOn = sortOn, SortOrder = sortOrder });
                }
            }

            //"Filter" = Filters
            Filters = new List<FilterInfo>();
            // Each index can carry a single condition (field), a nested pair (logic), or both.
            // Both can add an entry, so one index can yield two FilterInfo items. The loop ends
            // only when both keys are missing, or after 20 indexes.
            for (int i = 0; i < 20; i++)
            {
                string fieldName = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][field]"];
                string andOr = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][logic]"];
                if (fieldName == null && andOr == null)//last in series
                    break;
                // Check if filter has first field
                if (fieldName != null)
                {
                    // The value is read whether or not an operator follows. It is kept only if the
                    // operator key exists.
                    string value1 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][value]"].ToVeltevikString();
                    string operator1 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][operator]"];
                    if (operator1 != null)
                    {
                        // ParseOperator turns the raw operator text into the enum that
                        // GetFilterStatement switches on. The raw text is kept too in
                        // StringOperator1.
                        Filters.Add(new FilterInfo
                        {
                            Operator1 = FilterInfo.ParseOperator(operator1),
                            StringOperator1 = operator1,
                            Field1 = fieldName,
                            Value1 = value1
                        });
                    }
                }
                // check if filter has second field
                if (andOr != null)
                {
                    // Only nested conditions 0 and 1 are read under a logic entry. Any nested
                    // condition at index 2 or above is ignored.
                    string fieldName1 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][filters][0][field]"].ToVeltevikString();
                    string value1_1 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][filters][0][value]"].ToVeltevikString();
                    string operator1_1 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][filters][0][operator]"];
                    string fieldName2 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][filters][1][field]"].ToVeltevikString();
                    string value2 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][filters][1][value]"].ToVeltevikString();
                    string operator2 = HttpContext.Current.Request.QueryString["filter[filters][" + i + "][filters][1][operator]"];

                    // The pair is kept only when both nested operators are present. Missing fields
                    // or values still pass through ToVeltevikString and are stored as returned.
                    if (operator1_1 != null && operator2 != null)
                    {
                        Filters.Add(new FilterInfo
                        {
                            Operator1 = FilterInfo.ParseOperator(operator1_1),
                            StringOperator1 = operator1_1,
                            Field1 = fieldName1,
                            Value1 = value1_1,
                            Operator2 = FilterInfo.ParseOperator(operator2),
                            StringOperator2 = operator2,
                            Field2 = fieldName2,
                            Value2 = value2,
                            Logic = andOr
                        });
                    }
                }
            }

            // merge two filters joined by "OR" into a single filter
            // holding both conditions
            if (FilterLogic == "OR" && Filters.Count == 2)
            {
                // Only the first condition of each entry is copied: Filters[0] becomes the first
                // half and Filters[1] the second. The merge happens only when exactly two entries
                // exist; with three OR'd filters the list stays as is and GetFilterStatement joins
                // them with OR.
                FilterInfo filter = new FilterInfo
                {
                    Logic = FilterLogic,
                    Operator1 = Filters[0].Operator1,
                    StringOperator1 = Filters[0].StringOperator1,
                    Field1 = Filters[0].Field1,
                    Value1 = Filters[0].Value1,
                    Operator2 = Filters[1].Operator1,
                    StringOperator2 = Filters[1].StringOperator1,
                    Field2 = Filters[1].Field1,
                    Value2 = Filters[1].Value1

                };
                // After Clear and Add the list holds one paired entry. GetFilterStatement then
                // writes it as one parenthesised "a OR b" and emits no enclosing brackets in the
                // filter string.
                Filters.Clear();
                Filters.Add(filter);
            }
        }       

        /// <summary>
        /// Creates a where statement that is understandable to focusHTML.
        /// </summary>
        /// <returns></returns>
        public string GetFilterStatement(List<SchemaColumn> Columns, bool TranslateSelection, out string FilterJson)
        {
            // ret collects the filter string handed back through FilterJson, and whereStatement
            // collects the clause that is returned. The loop fills both in step, so they describe
            // the same emitted filters.
            StringBuilder ret = new StringBuilder();
            StringBuilder whereStatement = new StringBuilder();
            // The bracket decision uses the full Filters count, including entries that are skipped
            // later for lacking a column. Two filters with one unmatched still get brackets around
            // a single item.
            if (Filters.Count > 1)
                ret.Append("[");

            // Worked example: Integer columns age and qty, filters age greater than 5 and qty
            // lower-or-equal 3, FilterLogic empty. The result is "(age > 5) AND (qty <= 3)", since
            // ToSqlNumber turns "5" into 5 and ToSqlLogic turns empty logic into AND.
            for (int i = 0; i < Filters.Count; i++)
            {
                // Field names are compared lower-cased on both sides, and Find returns the first
                // match. A filter whose Field1 matches no column is dropped from both outputs.
                SchemaColumn col = Columns.Find(c => c.Name.ToLower() == Filters[i].Field1.ToLower());

                if (col != null)
                {
                    SchemaColumn col2 = null;
                    // A paired filter needs both fields to match columns. If Field2 has no column,
                    // the whole filter is skipped, including its first half.
                    if(!String.IsNullOrEmpty(Filters[i].Logic))
                    {
                        col2 = Columns.Find(c=> c.Name.ToLower() == Filters[i].Field2.ToLower());
                        if(col2 == null)
                            continue;
                    }

                    if (whereStatement.Length > 0)
                    {
                        // Filters are joined with the top-level FilterLogic, and anything other
                        // than OR joins them with AND. The joiner is written only between filters
                        // that were actually emitted.
                        whereStatement.Append(" " + ToSqlLogic(FilterLogic) + " ");
                        // The comma goes in with the joiner, so commas in the filter string appear
                        // only between filters that were written.
                        ret.Append(",");
                    }

                    // Parentheses keep a paired "a OR b" together when it is joined with other
                    // filters under AND.
                    whereStatement.Append("(");

                    // The schema's spelling of the column name is written, not the spelling sent
                    // by the request.
                    whereStatement.Append(col.Name);

                    // The four LIKE forms place % on both sides for contains, after the value for
                    // startswith, and before it for endswith. The value goes through ToEscapedSql
                    // before being placed in quotes.
                    switch (Filters[i].Operator1)
                    {
                        case QueryFilterOperatorTypes.CONTAINS:
                            whereStatement.Append(" LIKE '%" + Filters[i].Value1.ToEscapedSql() + "%'");
                            break;
                        case QueryFilterOperatorTypes.NOTCONTAINS:
                            whereStatement.Append(" NOT LIKE '%" + Filters[i].Value1.ToEscapedSql() + "%'");
                            break;
                        case QueryFilterOperatorTypes.STARTSWITH:
                            whereStatement.Append(" LIKE '" + Filters[i].Value1.ToEscapedSql() + "%'");
                            break;
                        case QueryFilterOperatorTypes.ENDSWITH:
                            whereStatement.Append(" LIKE '%" + Filters[i].Value1.ToEscapedSql() + "'");
                            break;
                        case QueryFilterOperatorTypes.EQUAL:							
							// Equality depends on the column type. Boolean columns are matched as
							// 'Y' for true, any other date or number value has its own format, and
							// everything else is compared as quoted text.
							switch (col.ColumnType)
							{
							case ColumnTypes.Boolean:
								// Only the text "true", in any case, gives = 'Y'. Every other
								// value, including "false" and empty, gives IS NULL.
								if (Filters[i].Value1.ToVeltevikString().ToLower() == "true")
								{
									whereStatement.Append(" = 'Y'");
								}
								else
								{
									whereStatement.Append(" IS NULL");
								}
								break;
							case ColumnTypes.Date:
							case ColumnTypes.Datetime:
								// An empty value means "no date" and gives IS NULL instead of a
								// comparison.
								if(Filters[i].Value1.ToVeltevikString() != "")
								{
									// Plus signs become spaces before parsing. The output keeps
									// only year, month and day as eight digits, so any time of day
									// in the value is dropped from the comparison.
									DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value1.ToVeltevikString().Replace("+", " "));
									whereStatement.Append(" = '" + dt.ToString("yyyyMMdd") + "'");
								}else{
									whereStatement.Append(" IS NULL");
								}
								break;
							case ColumnTypes.Integer:
							case ColumnTypes.Numeric:
								// An empty value gives IS NULL. A non-empty value that is not a
								// number becomes the literal NULL through ToSqlNumber, giving "=
								// NULL".
								if(Filters[i].Value1.ToVeltevikString() != "")
								{
									whereStatement.Append(" = " + ToSqlNumber(Filters[i].Value1));
								}else{
									whereStatement.Append(" IS NULL");
								}
								break;
							default:
								// Text and other column types compare against the escaped value in
								// single quotes.
								whereStatement.Append(" = '" + Filters[i].Value1.ToEscapedSql() + "'");
								break;
							}
                            break;
                        case QueryFilterOperatorTypes.GREATER:
							// Greater-than uses the same date handling as equality. Numeric
							// columns skip the empty check, so an empty value reaches ToSqlNumber
							// and gives "> NULL".
							switch (col.ColumnType)
							{
							case ColumnTypes.Date:
							case ColumnTypes.Datetime:
								if(Filters[i].Value1.ToVeltevikString() != "")
								{
									DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value1.ToVeltevikString().Replace("+", " "));
									whereStatement.Append(" > '" + dt.ToString("yyyyMMdd") + "'");
								}else{
									whereStatement.Append(" IS NULL");
								}
								break;
							case ColumnTypes.Integer:
							case ColumnTypes.Numeric:
								whereStatement.Append(" > " + ToSqlNumber(Filters[i].Value1));
								break;
							default:
                            	whereStatement.Append(" > '" + Filters[i].Value1.ToEscapedSql() + "'");
								break;
							}
                            break;
                        case QueryFilterOperatorTypes.GREATEROREQUAL:
							// Same type split as greater-than with >=. For a Date or Datetime
							// column, an empty value gives IS NULL instead of a comparison.
							switch (col.ColumnType)
							{
							case ColumnTypes.Date:
							case ColumnTypes.Datetime:
								if(Filters[i].Value1.ToVeltevikString() != "")
								{
									DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value1.ToVeltevikString().Replace("+", " "));
									whereStatement.Append(" >= '" + dt.ToString("yyyyMMdd") + "'");
								}else{
									whereStatement.Append(" IS NULL");
								}
								break;
							case ColumnTypes.Integer:
							case ColumnTypes.Numeric:
								whereStatement.Append(" >= " + ToSqlNumber(Filters[i].Value1));
								break;
							default:
                            	whereStatement.Append(" >= '" + Filters[i].Value1.ToEscapedSql() + "'");
								break;
							}
                            break;
                        case QueryFilterOperatorTypes.LOWER:
							// Same type split with <. Date values are cut to day precision, so a
							// value late in a day compares as that day's start.
							switch (col.ColumnType)
							{
							case ColumnTypes.Date:
							case ColumnTypes.Datetime:
								if(Filters[i].Value1.ToVeltevikString() != "")
								{
									DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value1.ToVeltevikString().Replace("+", " "));
									whereStatement.Append(" < '" + dt.ToString("yyyyMMdd") + "'");
								}else{
									whereStatement.Append(" IS NULL");
								}
								break;
							case ColumnTypes.Integer:
							case ColumnTypes.Numeric:
								whereStatement.Append(" < " + ToSqlNumber(Filters[i].Value1));
								break;
							default:
                            	whereStatement.Append(" < '" + Filters[i].Value1.ToEscapedSql() + "'");
								break;
							}
                            break;
                        case QueryFilterOperatorTypes.LOWEROREQUAL:
							// Same type split with <=. Numeric values written with a comma
							// decimal, such as "2,5", become 2.5 through ToSqlNumber.
							switch (col.ColumnType)
							{
							case ColumnTypes.Date:
							case ColumnTypes.Datetime:
								if(Filters[i].Value1.ToVeltevikString() != "")
								{
									DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value1.ToVeltevikString().Replace("+", " "));
									whereStatement.Append(" <= '" + dt.ToString("yyyyMMdd") + "'");
								}else{
									whereStatement.Append(" IS NULL");
								}
								break;
							case ColumnTypes.Integer:
							case ColumnTypes.Numeric:
								whereStatement.Append(" <= " + ToSqlNumber(Filters[i].Value1));
								break;
							default:
                            	whereStatement.Append(" <= '" + Filters[i].Value1.ToEscapedSql() + "'");
								break;
							}
                            break;
                        case QueryFilterOperatorTypes.NOTEQUAL:
							// Any empty value gives IS NOT NULL, whatever the column type, before
							// the type switch is reached.
							if(Filters[i].Value1.ToVeltevikString() != "")
							{
								switch (col.ColumnType)
								{
								case ColumnTypes.Boolean:
									// A non-empty value of "true" gives != 'Y'. Any other
									// non-empty value gives IS NULL.
									if (Filters[i].Value1.ToVeltevikString().ToLower() == "true")
									{
										whereStatement.Append(" != 'Y'");
									}
									else
									{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Date:
								case ColumnTypes.Datetime:
									if(Filters[i].Value1.ToVeltevikString() != "")
									{
										DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value1.ToVeltevikString().Replace("+", " "));
										whereStatement.Append(" != '" + dt.ToString("yyyyMMdd") + "'");
									}else{
										whereStatement.Append(" IS NOT NULL");
									}
									break;
								case ColumnTypes.Integer:
								case ColumnTypes.Numeric:
									// Numbers are written unquoted. A value that does not parse as
									// a number gives "!= NULL".
									whereStatement.Append(" != " + ToSqlNumber(Filters[i].Value1));
									break;
								default:
									whereStatement.Append(" != '" + Filters[i].Value1.ToEscapedSql() + "'");
									break;
								}
							}else{
								whereStatement.Append(" IS NOT NULL");
							}
                            break;
                        case QueryFilterOperatorTypes.ISNULL:
                            // The null checks ignore Value1 entirely and depend only on the
                            // operator.
                            whereStatement.Append(" IS NULL");
                            break;
                        case QueryFilterOperatorTypes.ISNOTNULL:
                            whereStatement.Append(" IS NOT NULL");
                            break;
                        // An operator that matches no case adds nothing after the column name, so
                        // the parenthesis holds just the name.
                        default:
                            break;
                    }

                    if(!String.IsNullOrEmpty(Filters[i].Logic))
                    {
                        // The second half is joined with this filter's own Logic, not FilterLogic.
                        // For example Logic "or" with Integer columns a equal 1 and b equal 2
                        // gives "(a = 1 OR b = 2)".
                        whereStatement.Append(" " + ToSqlLogic(Filters[i].Logic) + " ");
                        // col2 was checked for null earlier, which guarantees it is set whenever
                        // Logic is non-empty.
                        whereStatement.Append(col2.Name);
                        switch (Filters[i].Operator2)
                        {
                            // The LIKE forms for the second half follow the first half's patterns,
                            // using Value2.
                            case QueryFilterOperatorTypes.CONTAINS:
                                whereStatement.Append(" LIKE '%" + Filters[i].Value2.ToEscapedSql() + "%'");
                                break;
                            case QueryFilterOperatorTypes.NOTCONTAINS:
                                whereStatement.Append(" NOT LIKE '%" + Filters[i].Value2.ToEscapedSql() + "%'");
                                break;
                            case QueryFilterOperatorTypes.STARTSWITH:
                                whereStatement.Append(" LIKE '" + Filters[i].Value2.ToEscapedSql() + "%'");
                                break;
                            case QueryFilterOperatorTypes.ENDSWITH:
                                whereStatement.Append(" LIKE '%" + Filters[i].Value2.ToEscapedSql() + "'");
                                break;
                            case QueryFilterOperatorTypes.EQUAL:
								// Equality for the second half switches on col2's type, which may
								// differ from col's type.
								switch (col2.ColumnType)
								{
								case ColumnTypes.Boolean:
									// As with the first half, only "true", in any case, gives =
									// 'Y', and anything else gives IS NULL.
									if (Filters[i].Value2.ToVeltevikString().ToLower() == "true")
									{
										whereStatement.Append(" = 'Y'");
									}
									else
									{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Date:
								case ColumnTypes.Datetime:
									if(Filters[i].Value2.ToVeltevikString() != "")
									{
										// Plus signs become spaces and the parsed value is cut to
										// its day as eight digits.
										DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value2.ToVeltevikString().Replace("+", " "));
										whereStatement.Append(" = '" + dt.ToString("yyyyMMdd") + "'");
									}else{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Integer:
								case ColumnTypes.Numeric:
									// An empty numeric value gives IS NULL here. Other text that
									// is not a number gives "= NULL".
									if(Filters[i].Value2.ToVeltevikString() != "")
									{
										whereStatement.Append(" = " + ToSqlNumber(Filters[i].Value2));
									}else{
										whereStatement.Append(" IS NULL");
									}
									break;
								default:
									whereStatement.Append(" = '" + Filters[i].Value2.ToEscapedSql() + "'");
									break;
								}
                                break;
                            case QueryFilterOperatorTypes.GREATER:
								// Greater-than for the second half. Numeric columns have no empty
								// check, so an empty value gives "> NULL".
								switch (col2.ColumnType)
								{
								case ColumnTypes.Date:
								case ColumnTypes.Datetime:
									if(Filters[i].Value2.ToVeltevikString() != "")
									{
										DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value2.ToVeltevikString().Replace("+", " "));
										whereStatement.Append(" > '" + dt.ToString("yyyyMMdd") + "'");
									}else{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Integer:
								case ColumnTypes.Numeric:
									whereStatement.Append(" > " + ToSqlNumber(Filters[i].Value2));
									break;
								default:
                                	whereStatement.Append(" > '" + Filters[i].Value2.ToEscapedSql() + "'");
									break;
								}
                                break;
                            case QueryFilterOperatorTypes.GREATEROREQUAL:
								// Greater-or-equal for the second half. An empty date value gives
								// IS NULL.
								switch (col2.ColumnType)
								{
								case ColumnTypes.Date:
								case ColumnTypes.Datetime:
									if(Filters[i].Value2.ToVeltevikString() != "")
									{
										DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value2.ToVeltevikString().Replace("+", " "));
										whereStatement.Append(" >= '" + dt.ToString("yyyyMMdd") + "'");
									}else{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Integer:
								case ColumnTypes.Numeric:
									whereStatement.Append(" >= " + ToSqlNumber(Filters[i].Value2));
									break;
								default:
                                	whereStatement.Append(" >= '" + Filters[i].Value2.ToEscapedSql() + "'");
									break;
								}
                                break;
                            case QueryFilterOperatorTypes.LOWER:
								// Lower-than for the second half, using col2's type to choose the
								// literal form.
								switch (col2.ColumnType)
								{
								case ColumnTypes.Date:
								case ColumnTypes.Datetime:
									if(Filters[i].Value2.ToVeltevikString() != "")
									{
										DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value2.ToVeltevikString().Replace("+", " "));
										whereStatement.Append(" < '" + dt.ToString("yyyyMMdd") + "'");
									}else{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Integer:
								case ColumnTypes.Numeric:
									whereStatement.Append(" < " + ToSqlNumber(Filters[i].Value2));
									break;
								default:
                            		whereStatement.Append(" < '" + Filters[i].Value2.ToEscapedSql() + "'");
									break;
								}
                                break;
                            case QueryFilterOperatorTypes.LOWEROREQUAL:
								// Lower-or-equal for the second half, with dates cut to the day
								// and numbers parsed in invariant form.
								switch (col2.ColumnType)
								{
								case ColumnTypes.Date:
								case ColumnTypes.Datetime:
									if(Filters[i].Value2.ToVeltevikString() != "")
									{
										DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value2.ToVeltevikString().Replace("+", " "));
										whereStatement.Append(" <= '" + dt.ToString("yyyyMMdd") + "'");
									}else{
										whereStatement.Append(" IS NULL");
									}
									break;
								case ColumnTypes.Integer:
								case ColumnTypes.Numeric:
									whereStatement.Append(" <= " + ToSqlNumber(Filters[i].Value2));
									break;
								default:
                                	whereStatement.Append(" <= '" + Filters[i].Value2.ToEscapedSql() + "'");
									break;
								}
                                break;
                            case QueryFilterOperatorTypes.NOTEQUAL:
								// Any empty Value2 gives IS NOT NULL before the type switch is
								// reached.
								if(Filters[i].Value2.ToVeltevikString() != "")
								{
									switch (col2.ColumnType)
									{
									case ColumnTypes.Boolean:
										// A Value2 of "true" gives != 'Y'. Any other non-empty
										// value gives IS NULL.
										if (Filters[i].Value2.ToVeltevikString().ToLower() == "true")
										{
											whereStatement.Append(" != 'Y'");
										}
										else
										{
											whereStatement.Append(" IS NULL");
										}
										break;
									case ColumnTypes.Date:
									case ColumnTypes.Datetime:
										if(Filters[i].Value2.ToVeltevikString() != "")
										{
											DateTime dt = FilterInfo.ParseValueAsDateTime(Filters[i].Value2.ToVeltevikString().Replace("+", " "));
											whereStatement.Append(" != '" + dt.ToString("yyyyMMdd") + "'");
										}else{
											whereStatement.Append(" IS NOT NULL");
										}
										break;
									case ColumnTypes.Integer:
									case ColumnTypes.Numeric:
										// A Value2 that does not parse as a number gives "!=
										// NULL".
										whereStatement.Append(" != " + ToSqlNumber(Filters[i].Value2));
										break;
									default:
										whereStatement.Append(" != '" + Filters[i].Value2.ToEscapedSql() + "'");
										break;
									}
								}else{
									whereStatement.Append(" IS NOT NULL");
								}
                                break;
                            case QueryFilterOperatorTypes.ISNULL:
                                // The null checks for the second half ignore Value2.
                                whereStatement.Append(" IS NULL");
                                break;
                            case QueryFilterOperatorTypes.ISNOTNULL:
                                whereStatement.Append(" IS NOT NULL");
                                break;
                            // An operator that matches no case leaves col2's name with nothing
                            // after it.
                            default:
                                break;
                        }                     
                    }

                    // Closes the parenthesis opened for this filter, so each emitted filter is
                    // exactly one group.
                    whereStatement.Append(")");

                    // The filter string gets this filter's ToJsFilter output only after its SQL
                    // was written, keeping both outputs aligned.
                    ret.Append(Filters[i].ToJsFilter());
                }
            }
            // Closes the bracket under the same count test that opened it.
            if (Filters.Count > 1)
                ret.Append("]");            
            // FilterJson is set on every path that returns normally. With no filters, or none that
            // matched a column, both outputs are empty strings.
            FilterJson = ret.ToString();
            return whereStatement.ToString();
        }

        /// <summary>
        /// Returns the value as an invariant SQL number literal, or NULL when it is not a number
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            decimal number;
            // Commas become dots, then the text is parsed with invariant culture. "1,5" becomes
            // 1.5, but "1,234.5" becomes "1.234.5", fails, and gives NULL. The decimal keeps its
            // scale, so "2.50" is written back as 2.50.
            if (decimal.TryParse(value.ToVeltevikString().Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);

            // Returned unquoted, so callers writing a comparison produce text such as "> NULL".
            return "NULL";
        }

        /// <summary>
        /// Returns OR when the logic asks for it, otherwise AND
        /// </summary>
        private static string ToSqlLogic(string logic)
        {
            // The input is trimmed and compared ignoring case, so " or " gives OR. Anything else,
            // including "and", empty, or unknown text, falls through to AND.
            if (String.Equals(logic.ToVeltevikString().Trim(), "OR", StringComparison.OrdinalIgnoreCase))
                return "OR";

            return "AND";
        }
    }
}
