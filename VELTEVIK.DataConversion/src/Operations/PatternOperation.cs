/*
 * Splits the text of each target column into numbered parts according to a pattern such as
 * "#part1#-#part2#". Setting Pattern reparses it at once: ParsePattern counts the placeholders
 * into PlaceHolderCount and collects the literal text before each one into Spaces, which Execute
 * then uses as delimiters. Execute first adds the NewOutputColumns to Data. It then writes each
 * part into a column named after the target column, with dots turned into underscores, plus
 * "_partN". An exception in a row goes to OnExecuteError and skips the rest of that row's target
 * columns.
 */
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data;
using System.Text.RegularExpressions;
using System.Linq;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class PatternOperation : OperationBase
    {
        public PatternOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            OperationType = OperationTypes.PatternMatching;
            Order = 1;
            Name = "";
        }

        private string _Pattern = "";

        /// <summary>
        /// Delimiters taken from the pattern, in order; they are filled by ParsePattern.
        /// </summary>
        private List<string> Spaces;

        #region Properties
        public int PlaceHolderCount { get; set; }
        public string Pattern
        {
            get { return _Pattern; }
            // Each assignment recomputes PlaceHolderCount and Spaces from the new pattern.
            set
            {
                _Pattern = value;
                ParsePattern();
            }
        }
        #endregion

        #region Methods
        public override OperationControl GetConfigControl()
        {
            return new PatternControl();
        }

        public override void Execute()
        {
            foreach(var newColumn in NewOutputColumns)
            {
                if (!Data.Columns.Contains(newColumn.Name))
                {
                    var dc = new DataColumn() { ColumnName = newColumn.Name, DataType = typeof(string) };
                    Data.Columns.Add(dc);
                }
            }

            
            foreach(DataRow row in Data.Rows)
            {
                try
                {
                    foreach (var targetColumn in TargetColumns)
                    {
                        if (Data.Columns.Contains(targetColumn.Name))
                        {
                            var source = row[targetColumn.Name].ToString();
                            if (!string.IsNullOrEmpty(source))
                            {
                                // Each pass consumes text from source. Spaces[i] ends part i+1,
                                // and once the delimiters run out, the remainder becomes the part.
                                // Example with Spaces ["-", "/"] and "ab-cd/ef": part1 "ab", part2
                                // "cd", part3 "ef".
                                for (int i = 0; i < PlaceHolderCount; i++)
                                {
                                    var value = "";

                                    if (i < Spaces.Count)
                                    {
                                        if (source.Contains(Spaces[i]))
                                        {
                                            // A source that starts with the delimiter yields an
                                            // empty part and only drops the delimiter.
                                            if (source.StartsWith(Spaces[i]))
                                            {
                                                source = source.Substring(Spaces[i].Length);
                                            }
                                            else
                                            {
                                                value = source.Substring(0, source.IndexOf(Spaces[i]));
                                                source = source.Substring(source.IndexOf(Spaces[i]) + Spaces[i].Length);
                                            }
                                        }
                                        else
                                        {
                                            // When the delimiter is absent, the whole remainder
                                            // goes into this part, and every later part receives
                                            // an empty string.
                                            value = source;
                                            source = "";
                                        }
                                    }
                                    else
                                    {
                                        value = source;
                                        source = "";
                                    }

                                    // The column must exist in Data, normally created from
                                    // NewOutputColumns. If it does not, the indexer throws and the
                                    // row's error handler takes over.
                                    row[targetColumn.Name.Replace(".", "_") + "_part" + (i + 1).ToString()] = value;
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
        private void ParsePattern()
        {
            Spaces = new List<string>();
            // Counts "#part" followed by one digit and "#". The loop then looks the placeholders
            // up by number, from 1 to that count.
            Regex regex = new Regex("#part[0-9]#");
            var matches = regex.Matches(Pattern);

            var p = matches.Count + 1;
            PlaceHolderCount = matches.Count;

            var carrier = Pattern;

            // Trace for "#part1#-#part2#/#part3#": i=1 finds an empty prefix and adds nothing, i=2
            // adds "-", i=3 adds "/". The result is Spaces ["-", "/"] and PlaceHolderCount 3. Text
            // after the last placeholder is never added.
            for(int i = 1; i<p; i++)
            {
                if(carrier.Substring(0, carrier.IndexOf("#part" + i.ToString() + "#")) != "")
                {
                    Spaces.Add(carrier.Substring(0, carrier.IndexOf("#part" + i.ToString() + "#")));
                }
                
                // Cuts the carrier just past the current placeholder, so the next search starts
                // after it.
                carrier = carrier.Substring(carrier.IndexOf("#part" + i.ToString() + "#") + ("#part" + i.ToString() + "#").Length);
            }
        }
        #endregion
    }
}
