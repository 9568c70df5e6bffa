/*
 * Applies per-column regular-expression rules to every row of the data table and writes the
 * results into separate string columns. Execute first adds any missing output columns from
 * NewOutputColumns. It then looks up each target column's RegExSet by name. A "Match" rule copies
 * up to MatchCount match values into numbered "_match" columns. A "Split" rule copies up to
 * MatchCount split pieces into numbered "_split" columns. An exception on a row goes to
 * OnExecuteError, and processing continues with the next row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;
using System.Text.RegularExpressions;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class RegExOperation : OperationBase
    {
        public RegExOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            RegExList = new List<RegExSet>();


            OperationType = OperationTypes.RegEx;
            Order = 1;
            Name = "";
        }

        /// <summary>
        /// One rule per source column. Name must equal the target column name exactly. RegExType
        /// must be "Match" or "Split", compared case-sensitively; any other value does nothing.
        /// MatchCount caps how many numbered output columns are filled.
        /// </summary>
        [Serializable]
        public class RegExSet
        {
            public RegExSet() { }
            public RegExSet(String _Name, String _Expression, String _Type, int _Count)
            {
                Name = _Name;
                Expression = _Expression;
                RegExType = _Type;
                MatchCount = _Count;
            }

            public string Name { get; set; }
            public string Expression { get; set; }
            public string RegExType { get; set; }
            public int MatchCount { get; set; }
        }

        public List<RegExSet> RegExList { get; set; }

        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new RegExControl();
            
        }

        public override void Execute()
        {
            // Output columns must exist before any row is written, because the row indexer throws
            // for an unknown column name. Columns that already exist are kept as they are.
            foreach (VeltevikSchemaColumn veltevikSchemaColumn in NewOutputColumns)
            {
                if (!this.Data.Columns.Contains(veltevikSchemaColumn.Name))
                {
                    System.Data.DataColumn ocol = new System.Data.DataColumn() { ColumnName = veltevikSchemaColumn.Name, DataType = typeof(string) };
                    this.Data.Columns.Add(ocol);
                }

            }
            foreach (System.Data.DataRow row in this.Data.Rows)
            {
                // Any exception, such as an invalid pattern or a missing output column, skips the
                // rest of this row's target columns but not later rows.
                try
                {
                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        if (this.Data.Columns.Contains(TargetColumn.Name))
                        {
                            // Find returns the first rule whose Name matches. A target column
                            // without a rule is left unchanged.
                            RegExSet rs = RegExList.Find(item => item.Name == TargetColumn.Name);
                            if (rs != null)
                            {
                                Regex r = new Regex(rs.Expression);
                                if (rs.RegExType == "Match")
                                {
                                    MatchCollection m = Regex.Matches(row[TargetColumn.Name].ToString(), rs.Expression);

                                    // Fills only as many columns as there are matches. For
                                    // example, pattern \d+ on "a1b22c333" with MatchCount 2 writes
                                    // "1" and "22".
                                    for (int i = 1; i <= m.Count && i <= rs.MatchCount; i++)
                                    {
                                        // Dots in the source name become underscores, so
                                        // "Order.Ref" feeds "Order_Ref_match1", "Order_Ref_match2"
                                        // and so on.
                                        row[TargetColumn.Name.Replace(".", "_") + "_match" + i.ToString()] = m[i - 1].Value;
                                    }
                                }
                                if (rs.RegExType == "Split")
                                {
                                   // The count argument limits the number of pieces, so the last
                                   // piece keeps the remainder. For example, "a,b,c,d" split on
                                   // "," with MatchCount 2 gives "a" in _split1 and "b,c,d" in
                                   // _split2.
                                   string[] m= r.Split(row[TargetColumn.Name].ToString(),rs.MatchCount);

                                   for (int i = 1; i <= m.Length && i <= rs.MatchCount; i++)
                                   {
                                       row[TargetColumn.Name.Replace(".", "_") + "_split" + i.ToString()] = m[i-1];
                                   }
                                }
                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    OnExecuteError(ex, row);
                }
            }
        }
    }
}
