/*
 * Rewrites text in place in the chosen columns of the operation's data table by running a list of
 * find-and-replace pairs over each cell. Each pair is stored as delimited text, and its Content
 * properties strip the outer characters and turn escaped line breaks into real ones before Execute
 * uses them. Rows are handled independently, and a row that fails is reported through
 * OnExecuteError without stopping the rest of the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;

namespace VELTEVIK.DataConversion.Operations
{
    /// <summary>
    /// Applies every text replacement pair, in list order, to each target column in place.
    /// </summary>
    [Serializable()]
    public class ReplaceOperation : OperationBase
    {
        public ReplaceOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            Matching = new List<MatchingPair>();

            OperationType = OperationTypes.Replace;
            Order = 1;
            Name = "";
        }

        [Serializable()]
        public class MatchingPair
        {
            public MatchingPair() { }

            public MatchingPair(String _Match, String _Replace)
            {
                Match = _Match;
                Replace = _Replace;
            }
            public String Match { get; set; }
            public String Replace { get;  set; }
            /// <summary>
            /// Derived from Match, so only Match and Replace are serialized.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public String MatchContent { get { return !String.IsNullOrEmpty(Match) && Match.Length > 2 ? Match.Substring(1, Match.Length - 2).Replace("\\n", "\n").Replace("\\r", "\r") : ""; } }
            [System.Xml.Serialization.XmlIgnore]
            public String ReplaceContent { get { return !String.IsNullOrEmpty(Replace) && Replace.Length > 2 ? Replace.Substring(1, Replace.Length - 2).Replace("\\n", "\n").Replace("\\r", "\r") : ""; } }
        }

        public List<MatchingPair> Matching { get; set; }

        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new ReplaceControl();
        }

        public override void Execute()
        {
            foreach (System.Data.DataRow row in this.Data.Rows)
            {
                try
                {
                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        // Target columns absent from the table are skipped without error.
                        if (this.Data.Columns.Contains(TargetColumn.Name))
                        {
                            string val = row[TargetColumn.Name].ToString();
                            // Null or empty cells are not written back and stay as they were.
                            if (!String.IsNullOrEmpty(val))
                            {
                                // Pairs run in order, so a later pair also sees text written by an
                                // earlier one.
                                foreach (MatchingPair pair in Matching)
                                {
                                    // An empty match is skipped, since String.Replace throws on an
                                    // empty search string.
                                    if (pair.MatchContent!="")
                                        val = val.Replace(pair.MatchContent, pair.ReplaceContent);
                                }

                                row[TargetColumn.Name] =val;
                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    // Columns of this row that were written before the failure keep their new
                    // values.
                    OnExecuteError(ex, row);
                }
            }
        }
    }
}
