/*
 * Replaces values in the target columns with caption codes read from a table named
 * custom_captions, found on the Source connection first and on the Target connection otherwise. A
 * caption row matches when its family equals the lookup family that custom_edits records for the
 * column, and either its code or its text in the chosen language column equals the cell value. As
 * a result, both codes and caption texts end up as codes. Cells holding a comma-delimited list are
 * split, translated item by item, and joined again. Every lookup result, including a miss, is
 * cached by the text of its where clause for the rest of the call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class CaptionCodeOperation : OperationBase
    {
        #region Constructors
        /// <summary>
        /// Starts with empty column lists and tags the instance as a CaptionCode operation with
        /// order 1 and an empty name.
        /// </summary>
        public CaptionCodeOperation() : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();

            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.CaptionCode;
            Order = 1;
            Name = "";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Suffix of the caption column compared against in the lookup, so "DE" reads capt_DE.
        /// </summary>
        public string Language { get; set; }

        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.CaptionCodeControl();
        }

        public override void Execute()
        {
            // Language is pasted into the SQL as part of a column name without escaping, so
            // anything blank or containing characters other than letters, digits and underscore is
            // replaced by "DE".
            if (string.IsNullOrEmpty(Language.ToVeltevikString().Trim())
                || !System.Text.RegularExpressions.Regex.IsMatch(Language, "^[A-Za-z0-9_]+$"))
            {
                Language = "DE";
            }
            ConnectionBase Connection = null;
            VeltevikSchemaObject SchemaObject = null;

            List<ResultPair> PairList = new List<ResultPair>();

            // The table name is compared in lower case; when both connections have the table,
            // Source is used.
            SchemaObject = Source.SchemaObjects.Find(delegate(VeltevikSchemaObject so) { return so.Name.ToLower() == "custom_captions"; });
            if (SchemaObject != null)
            {
                Connection = Source;
            }
            if (SchemaObject == null)
            {
                SchemaObject = Target.SchemaObjects.Find(delegate(VeltevikSchemaObject so) { return so.Name.ToLower() == "custom_captions"; });
                if (SchemaObject != null)
                {
                    Connection = Target;
                }
            }

            int c = 50;
            int i = 0;
            int t = Data.Rows.Count;

            foreach (DataRow r in Data.Rows)
            {
                c--;
                if (c <= 0)
                {
                    OnMessage(Const.MessageLevels.Debug, string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessedOutOf"), (i + 1).ToString(), t));
                    c = 50;
                }
                i++;
                try
                {
                    // If neither connection has custom_captions, no row is changed.
                    if (Connection != null && SchemaObject != null)
                    {
                        foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                        {
                            // Empty cells are skipped and keep their value.
                            if (!string.IsNullOrEmpty(r[TargetColumn.Name].ToVeltevikString()))
                            {
                                bool IsList = false;
                                List<string> ValueList = new List<string>();
                                // A value counts as a list only when it both starts and ends with
                                // a comma. For example, ",A,,B|;|C," splits into "A" and "B,C":
                                // the empty item is dropped, and "|;|" stands for a comma inside
                                // an item.
                                if (r[TargetColumn.Name].ToVeltevikString().StartsWith(",") && r[TargetColumn.Name].ToVeltevikString().EndsWith(","))
                                {
                                    IsList = true;
                                    string[] Values = r[TargetColumn.Name].ToVeltevikString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string Value in Values)
                                    {
                                        if (!string.IsNullOrEmpty(Value))
                                        {
                                            ValueList.Add(Value.Replace("|;|", ","));
                                        }
                                    }
                                }
                                else
                                {
                                    ValueList.Add(r[TargetColumn.Name].ToVeltevikString());
                                }

                                string CaptionFamilyColumnName = TargetColumn.Name;

                                // A qualified name such as "tbl.col" is reduced to the part after
                                // the last dot, "col", because that is what custom_edits is
                                // searched by.
                                if (CaptionFamilyColumnName.Contains("."))
                                {
                                    CaptionFamilyColumnName = CaptionFamilyColumnName.Substring(CaptionFamilyColumnName.LastIndexOf('.') + 1);
                                }

                                for (int j = 0; j < ValueList.Count; j++)
                                {
                                    VeltevikObject Captions = null;
                                    StringBuilder QueryBuilder = new StringBuilder();
                                    // The clause picks the first lookup family recorded for the
                                    // column and then matches the value against either capt_code
                                    // or the language caption; the column name and the value are
                                    // escaped with ToEscapedSql.
                                    QueryBuilder.Append("capt_family = (SELECT TOP 1 colp_lookupfamily FROM custom_edits WHERE colp_colname = '");
                                    QueryBuilder.Append(CaptionFamilyColumnName.ToEscapedSql());
                                    QueryBuilder.Append("') AND (capt_code = '");
                                    QueryBuilder.Append(ValueList[j].ToVeltevikString().ToEscapedSql());
                                    QueryBuilder.Append("' OR CAST(capt_" + Language + " as nvarchar(max)) = '");
                                    QueryBuilder.Append(ValueList[j].ToVeltevikString().ToEscapedSql());
                                    QueryBuilder.Append("')");
                                    // The cache is a plain list searched linearly by exact clause
                                    // text, so identical values in later rows skip the database.
                                    ResultPair p = PairList.Find(delegate(ResultPair pair) { return pair.WhereClause == QueryBuilder.ToString(); });
                                    if (p != null)
                                    {
                                        Captions = p.ResultObject;
                                    }
                                    else
                                    {
                                        List<VeltevikObject> CaptionList = Connection.GetData(SchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, QueryBuilder.ToString()) });
                                        if (CaptionList.Count > 0)
                                        {
                                            Captions = CaptionList[0];
                                        }

                                        // A miss is cached as null, so a value with no caption is
                                        // not queried again.
                                        PairList.Add(new ResultPair(QueryBuilder.ToString(), Captions));
                                    }

                                    // With no matching caption, the item keeps its original text.
                                    if (Captions != null)
                                    {
                                        ValueList[j] = Captions["capt_code"].Value.ToVeltevikString();
                                    }
                                }

                                // The rebuilt list again starts and ends with a comma, and commas
                                // inside codes are turned back into "|;|". Empty items dropped by
                                // the split do not reappear, so ",A,,B," becomes ",A,B," after
                                // translation.
                                if (IsList)
                                {
                                    string RetValue = ",";
                                    ValueList.ForEach(delegate(string v)
                                    {
                                        RetValue += v.Replace(",", "|;|") + ",";
                                    });

                                    r[TargetColumn.Name] = RetValue;
                                }
                                else
                                {
                                    r[TargetColumn.Name] = ValueList[0];
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnExecuteError(ex, r);
                }
            }

            // The cache lives only for one Execute call and is emptied here.
            PairList.Clear();
            PairList = null;
        }
        #endregion

        #region Inner types
        /// <summary>
        /// Pairs a where clause with the first caption row it returned, or null when it matched
        /// nothing.
        /// </summary>
        [Serializable]
        public class ResultPair
        {
            #region Constructor
            public ResultPair()
            {
            }

            public ResultPair(string _WhereClause, VeltevikObject _ResultObject)
            {
                WhereClause = _WhereClause;
                ResultObject = _ResultObject;
            }
            #endregion

            public string WhereClause { get; set; }
            public VeltevikObject ResultObject { get; set; }
        }
        #endregion
    }
}
