/*
 * Looks up one record per row from a named schema object on the Source or Target connection and
 * copies its fields into new output columns. Each output column name is Prefix, one separator
 * character and a field name, so "GD_name" reads the field "name". The where clause for a row
 * comes from ParseWhereClause, which fills #column# placeholders with that row's values. Results,
 * including misses, are cached by clause text for one call. The query requests only the fields
 * behind the output columns, plus the id columns on SQL connections when none of them is already
 * requested.
 */
using System;
using System.Collections.Generic;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System.Data;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class GetDataOperation : OperationBase
    {
        #region Constructors
        public GetDataOperation()
            : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();

            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.GetData;
            Order = 1;
            Name = "";
            // Every output column name must be at least Prefix.Length + 1 characters long, because
            // Substring(Prefix.Length + 1) drops the prefix and one separator; shorter names
            // throw.
            Prefix = "GD";
        }
        #endregion

        #region Properties
        public string Connection { get; set; }
        /// <summary>
        /// Name of the schema object, matched exactly; it is also the qualifier accepted in
        /// placeholders by ParseWhereClause.
        /// </summary>
        public string SchemaObject { get; set; }
        /// <summary>
        /// Template with #column# placeholders that ParseWhereClause fills from each row; quotes
        /// around values must be part of the template.
        /// </summary>
        public string WhereClause { get; set; }
        public string Prefix { get; set; }
        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.GetDataControl();
        }

        public override void Execute()
        {
            bool HaveIdColumns = false;
            string ColumnList = "";

            ConnectionBase Connection = null;
            VeltevikSchemaObject SchemaObject = null;

            List<ResultPair> PairList = new List<ResultPair>();

            // Connection is matched against "Source" or "Target" exactly; with any other value the
            // lookup is skipped, as it is when the schema object is not found.
            if (this.Connection == "Source" && Source != null)
            {
                Connection = Source;
                SchemaObject = Source.SchemaObjects.Find(delegate(VeltevikSchemaObject so) { return so.Name == this.SchemaObject; });
            }
            if (this.Connection == "Target" && Target != null)
            {
                Connection = Target;
                SchemaObject = Target.SchemaObjects.Find(delegate(VeltevikSchemaObject so) { return so.Name == this.SchemaObject; });
            }

            foreach (VeltevikSchemaColumn NewColumn in NewOutputColumns)
            {
                if (!Data.Columns.Contains(NewColumn.Name))
                {
                    DataColumn dc = new DataColumn();
                    dc.ColumnName = NewColumn.Name;
                    dc.DataType = typeof(string);
                    Data.Columns.Add(dc);
                }
                // For example, "GD_name" adds "name" to the field list.
                ColumnList += NewColumn.Name.Substring(Prefix.Length + 1) + ",";

                // Id columns are matched case-insensitively against the stripped field name.
                VeltevikSchemaColumn kcol = SchemaObject == null ? null : SchemaObject.IdColumns.Find(delegate(VeltevikSchemaColumn col) { return col.Name.ToLower() == NewColumn.Name.Substring(Prefix.Length + 1).ToLower(); });
                if (kcol != null)
                    HaveIdColumns = true;
            }

            // SchemaObject is non-null only when one of the branches above also set Connection, so
            // Connection is safe to read here.
            if (!HaveIdColumns && SchemaObject != null && Connection.ConnectionType == ConnectionTypes.SQL)
            {
                foreach (VeltevikSchemaColumn kcol in SchemaObject.IdColumns)
                {
                    ColumnList += kcol.Name + ",";
                }
            }

            // The trailing comma is removed; with no output columns, the list is empty and "*"
            // requests every field.
            ColumnList = ColumnList.TrimEnd(new char[] { ',' });
            if (string.IsNullOrEmpty(ColumnList))
                ColumnList = "*";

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
                    // Without a resolved connection and schema object, rows are left unchanged, so
                    // newly added output columns stay DBNull.
                    if (Connection != null && SchemaObject != null)
                    {
                        VeltevikObject ResultData = null;

                        string CurrentWhereClause = ParseWhereClause(r);

                        // Rows producing the same clause text reuse the earlier result instead of
                        // querying again.
                        ResultPair p = PairList.Find(delegate(ResultPair pair) { return pair.WhereClause == CurrentWhereClause; });
                        if (p != null)
                        {
                            ResultData = p.ResultObject;
                        }
                        else
                        {
                            // The query passes an empty order, and only the first record returned
                            // is used.
                            List<VeltevikObject> Result = Connection.GetData(SchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, CurrentWhereClause), new VeltevikParam(DefaultParamNames.GETDATA_ORDER, ""), new VeltevikParam(DefaultParamNames.GETDATA_FIELDLIST, ColumnList) });
                            if (Result.Count > 0)
                            {
                                ResultData = Result[0];
                            }

                            // A clause that found nothing is cached as null, so it is not sent
                            // again.
                            PairList.Add(new ResultPair(CurrentWhereClause, ResultData));
                        }

                        // Each output field missing from the record, or a row with no record at
                        // all, is set to "".
                        foreach (VeltevikSchemaColumn NewColumn in NewOutputColumns)
                        {
                            if (ResultData != null)
                            {
                                if (ResultData[NewColumn.Name.Substring(Prefix.Length + 1)] != null)
                                {
                                    r[NewColumn.Name] = ResultData[NewColumn.Name.Substring(Prefix.Length + 1)].Value.ToVeltevikString();
                                }
                                else
                                    r[NewColumn.Name] = "";
                            }
                            else
                                r[NewColumn.Name] = "";
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnExecuteError(ex, r);
                }
            }

            PairList.Clear();
            PairList = null;
        }

        /// <summary>
        /// For every column of the row, three placeholder forms are tried,
        /// "#&lt;SchemaObject&gt;.dbo.&lt;col&gt;#", "#&lt;SchemaObject&gt;.&lt;col&gt;#" and
        /// "#&lt;col&gt;#", matched without regard to case. Each is replaced by the cell value
        /// escaped with ToEscapedSql. For example, a template "id = '#cust_id#'" with cust_id 42
        /// gives "id = '42'". Here SchemaObject is the string property, not a looked-up object.
        /// </summary>
        public string ParseWhereClause(DataRow Row)
        {
            string RetValue = WhereClause;
            foreach (DataColumn dc in Row.Table.Columns)
            {
                List<string> columnEntries = new List<string>();
                columnEntries.Add(SchemaObject + ".dbo." + dc.ColumnName);
                columnEntries.Add(SchemaObject + "." + dc.ColumnName);
                columnEntries.Add(dc.ColumnName);

                foreach (string columnEntry in columnEntries)
                {
                    // The "#" marks are escaped because IgnorePatternWhitespace would otherwise
                    // treat them as the start of a regex comment; Regex.Escape likewise escapes
                    // dots and spaces in the names.
                    RetValue = System.Text.RegularExpressions.Regex.Replace(RetValue, "\\#" + System.Text.RegularExpressions.Regex.Escape(columnEntry) + "\\#",
                        Row[dc.ColumnName].ToVeltevikString().ToEscapedSql(),
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase
                        | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
                }
            }

            return RetValue;
        }
        #endregion

        #region Inner classes
        /// <summary>
        /// Pairs a filled where clause with the first record it returned, or null when it returned
        /// none.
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
