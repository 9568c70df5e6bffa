/*
 * Trims characters from the start, end or both ends of target column values, in place. Each rule
 * comes from the first TrimSet whose Name equals the column name. A TrimChar of "spaces" trims
 * whitespace. Any other value trims only repeats of its first character. Values are converted with
 * ToString, so DBNull cells come back as empty strings. Exceptions go to OnExecuteError per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable()]
    public class TrimOperation : OperationBase
    {
        public TrimOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            TrimList = new List<TrimSet>();

            OperationType = OperationTypes.Trim;
            Order = 1;
            Name = "";
        }

        /// <summary>
        /// TrimType is matched against "both", "start" or "end", and TrimChar against "spaces", all
        /// case-sensitively. An unknown TrimType leaves the value unchanged.
        /// </summary>
        [Serializable()]
        public class TrimSet
        {
            public TrimSet() { }
            public TrimSet(String _Name, String _Type, String _Char)
            {
                Name = _Name;
                TrimType = _Type;
                TrimChar = _Char;
            }

            public String Name { get; set; }
            public String TrimType { get; set; }
            public String TrimChar { get; set; }
        }

        public List<TrimSet> TrimList { get; set; }

        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new TrimControl();
        }

        public override void Execute()
        {
            foreach (System.Data.DataRow row in this.Data.Rows)
            {
                try
                {
                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        if (this.Data.Columns.Contains(TargetColumn.Name))
                        {
                            // Only the first matching rule is applied. A target column with no
                            // rule is skipped.
                            TrimSet ts = TrimList.Find(item => item.Name == TargetColumn.Name);
                            if (ts != null)
                            {
                                if (ts.TrimType == "both")
                                {
                                    // Only TrimChar[0] is used, so "0x" with "start" turns
                                    // "00x120" into "x120". An empty or null TrimChar throws here,
                                    // and the row is reported through OnExecuteError.
                                    if (ts.TrimChar == "spaces")
                                        row[TargetColumn.Name] = row[TargetColumn.Name].ToString().Trim();
                                    else
                                        row[TargetColumn.Name] = row[TargetColumn.Name].ToString().Trim(ts.TrimChar[0]);
                                }
                                if (ts.TrimType == "start")
                                {
                                    if (ts.TrimChar == "spaces")
                                        row[TargetColumn.Name] = row[TargetColumn.Name].ToString().TrimStart();
                                    else
                                        row[TargetColumn.Name] = row[TargetColumn.Name].ToString().TrimStart(ts.TrimChar[0]);
                                }
                                if (ts.TrimType == "end")
                                {
                                    if (ts.TrimChar == "spaces")
                                        row[TargetColumn.Name] = row[TargetColumn.Name].ToString().TrimEnd();
                                    else
                                        row[TargetColumn.Name] = row[TargetColumn.Name].ToString().TrimEnd(ts.TrimChar[0]);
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
