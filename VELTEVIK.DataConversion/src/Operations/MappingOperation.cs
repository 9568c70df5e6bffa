/*
 * Replaces cell values in the selected target columns using a list of match/replace pairs, with a
 * "*" entry as a fallback. AddMapping stores each pair with its text wrapped in single quotes. The
 * MatchContent and ReplaceContent properties strip those quotes off again when Execute compares
 * and writes values. Execute rewrites the rows of each target column that exists in Data; an
 * exception in one row goes to OnExecuteError and the loop moves on to the next row.
 * GetConfigControl supplies the MappingControl used to edit the operation.
 */
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Xml.Serialization;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class MappingOperation : OperationBase
    {
        public MappingOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            // Because the list starts empty, Execute can run with no pairs at all, and then it
            // only writes each cell back trimmed.
            Mappings = new List<MappingPair>();
            OperationType = OperationTypes.ValueMapping;
            Order = 1;
            Name = "";
        }

        #region Properties
        public List<MappingPair> Mappings { get; set; }
        #endregion

        #region Methods
        public override OperationControl GetConfigControl()
        {
            return new MappingControl();
        }

        public override void Execute()
        {
            foreach (var targetColumn in TargetColumns)
            {
                if (Data.Columns.Contains(targetColumn.Name))
                {
                    foreach(DataRow row in Data.Rows)
                    {
                        try
                        {
                            var hasMapping = false;
                            MappingPair altMapping = null;
                            // Both sides are trimmed and compared case-insensitively with the
                            // invariant culture, so " abc " matches a stored "'ABC'".
                            var currentValue = row[targetColumn.Name].ToVeltevikString().Trim();

                            foreach(var mapping in Mappings)
                            {
                                // A pair whose stripped match text is "*" is remembered as the
                                // fallback. If several appear before the first exact match, the
                                // last one seen wins.
                                if(mapping.MatchContent == "*")
                                {
                                    altMapping = mapping;
                                }
                                else if(currentValue.Equals(mapping.MatchContent.Trim(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    currentValue = mapping.ReplaceContent;
                                    hasMapping = true;
                                    // The first exact match ends the scan, so later pairs,
                                    // fallback ones included, are never looked at.
                                    break;
                                }
                            }
                            if(altMapping != null && !hasMapping)
                            {
                                currentValue = altMapping.ReplaceContent;
                            }

                            // The value is written back even when no pair applied, so the cell
                            // then holds its trimmed text in place of the original.
                            row[targetColumn.Name] = currentValue;
                        }
                        catch(Exception ex)
                        {
                            OnExecuteError(ex, row);
                        }
                    }
                }
            }
        }
        public void AddMapping(string match, string replace)
        {
            // Null or empty match text is ignored, as is a match string equal to a Match value
            // already in the list.
            if (!string.IsNullOrEmpty(match) && Mappings.Find(item => item.Match == match) == null)
            {
                var newPair = new MappingPair(match, replace);

                // Both strings get a leading and a trailing quote where missing. Because of the
                // length checks, a lone "'" counts as lacking its closing quote and becomes "''".
                // Example: AddMapping("x", "") stores Match "'x'" and Replace "''", and the
                // ReplaceContent of "''" is empty.
                if (!newPair.Match.StartsWith("'"))
                {
                    newPair.Match = "'" + newPair.Match;
                }
                if (!newPair.Match.EndsWith("'") || newPair.Match.Length == 1)
                {
                    newPair.Match = newPair.Match + "'";
                }

                if (!newPair.Replace.StartsWith("'"))
                {
                    newPair.Replace = "'" + newPair.Replace;
                }
                if (!newPair.Replace.EndsWith("'") || newPair.Replace.Length == 1)
                {
                    newPair.Replace = newPair.Replace + "'";
                }

                Mappings.Add(newPair);
            }
        }
        #endregion

        #region Structures
        [Serializable]
        public class MappingPair
        {
            public MappingPair()
            {

            }
            public MappingPair(string _Match, string _Replace)
            {
                Match = _Match;
                Replace = _Replace;
            }

            public string Match { get; set; }
            public string Replace { get; set; }

            /// <summary>
            /// Excluded from XML serialization, so only Match and Replace are persisted. Strings of
            /// two characters or fewer, such as "''", give an empty result. Longer strings lose
            /// their first and last characters without any check that those are quotes.
            /// </summary>
            [XmlIgnore]
            public string MatchContent
            {
                get
                {
                    if (!string.IsNullOrEmpty(Match) && Match.Length > 2)
                    {
                        return Match.Substring(1, Match.Length - 2);
                    }
                    return "";
                }
            }

            [XmlIgnore]
            public string ReplaceContent
            {
                get
                {
                    if (!string.IsNullOrEmpty(Replace) && Replace.Length > 2)
                    {
                        return Replace.Substring(1, Replace.Length - 2);
                    }
                    return "";
                }
            }
        }
        #endregion


    }
}
