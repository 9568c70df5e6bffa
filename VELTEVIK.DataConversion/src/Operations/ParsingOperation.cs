/*
 * Turns the text of one column into formatted text in another, once for each configured output
 * column. For each output column, the ParsingSet whose NewName matches it names the source column,
 * a type keyword and a format string. Execute first adds any missing output columns as string
 * columns. It then fills them row by row, so the second pass can rely on the columns the first
 * pass created. A row whose conversion throws goes to OnExecuteError, and the other rows still
 * run.
 */
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data;
using System.Xml.Schema;
using System.Globalization;

namespace VELTEVIK.DataConversion.Operations
{
    /// <summary>
    /// Reformats one source column into one new column per ParsingSet, by type: datetime, double,
    /// int, bool or string.
    /// </summary>
    [Serializable]
    public class ParsingOperation : OperationBase
    {
        /// <summary>
        /// Starts with empty lists so that Execute can loop over them before anything is
        /// configured. OperationType and Order are fixed defaults.
        /// </summary>
        public ParsingOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            ParsingList = new List<ParsingSet>();
            OperationType = OperationTypes.TypeParsing;
            Order = 1;
            Name = "";
        }


        #region Properties
        /// <summary>
        /// Each entry pairs a source column (Name) with the output column it fills (NewName).
        /// Execute looks entries up by NewName only.
        /// </summary>
        public List<ParsingSet> ParsingList { get; set; }
        #endregion

        #region Methods
        public override OperationControl GetConfigControl()
        {
            return new ParsingControl();
        }

        public override void Execute()
        {
            // Create new columns if they don't exist yet
            foreach (var newColumn in NewOutputColumns)
            {
                if(!string.IsNullOrEmpty(newColumn.Name) && !Data.Columns.Contains(newColumn.Name))
                {
                    Data.Columns.Add(new DataColumn() { ColumnName = newColumn.Name, DataType = typeof(string) });
                }
            }

            // This second pass runs after every named output column has been added, so the target
            // check below passes for columns created a moment ago.
            foreach (var newColumn in NewOutputColumns)
            {
                // Each output column uses the first ParsingSet whose NewName equals its name;
                // output columns with no such set are left untouched.
                var parsingSet = ParsingList.Find(item => item.NewName == newColumn.Name);
                if(parsingSet != null && Data.Columns.Contains(parsingSet.Name) && Data.Columns.Contains(parsingSet.NewName))
                {
                    foreach (DataRow row in Data.Rows)
                    {
                        try
                        {
                            // The type tests are separate, case-sensitive comparisons. A
                            // ParsingType outside the five keywords, such as "DateTime", matches
                            // none of them and leaves the output cell unchanged.
                            if (parsingSet.ParsingType == "datetime")
                            {
                                // TryParse overwrites this value in every case, and the failure
                                // branch writes "", so the current time never reaches the output.
                                var pDate = DateTime.Now;
                                // Uses the current culture to parse dates; unparseable dates
                                // become "".
                                if (DateTime.TryParse(row[parsingSet.Name].ToString(), out pDate))
                                {
                                    // A null or empty ParsingFormat gives the general date format.
                                    // A format string that DateTime rejects throws, and the row
                                    // goes to OnExecuteError.
                                    row[parsingSet.NewName] = pDate.ToString(parsingSet.ParsingFormat);
                                }
                                else
                                {
                                    row[parsingSet.NewName] = "";
                                }
                            }

                            if (parsingSet.ParsingType == "double")
                            {
                                var pDouble = 0.0;
                                // Doubles are parsed with the invariant culture, so "1,5" fails.
                                // Failed double and int parses write 0 in the target format, not
                                // an empty value.
                                Double.TryParse(row[parsingSet.Name].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out pDouble);
                                // The output is formatted in the current culture even though
                                // parsing used the invariant one. So 1.5 with format "0.00" can
                                // come out as "1,50".
                                row[parsingSet.NewName] = pDouble.ToString(parsingSet.ParsingFormat);
                            }

                            if (parsingSet.ParsingType == "int")
                            {
                                var pInt = 0;
                                // Int parsing uses the current culture.
                                Int32.TryParse(row[parsingSet.Name].ToString(), out pInt);
                                // The default integer style rejects decimals, so "3.7" fails and
                                // the result is 0 in the target format, for example "0" with an
                                // empty format.
                                row[parsingSet.NewName] = pInt.ToString(parsingSet.ParsingFormat);
                            }
                            if (parsingSet.ParsingType == "bool")
                            {
                                // Only the text "true", ignoring case, becomes "True"; every other
                                // value, including "1" and empty, becomes "False".
                                if(row[parsingSet.Name].ToVeltevikString().ToLower() == "true")
                                {
                                    row[parsingSet.NewName] = "True";
                                }
                                else
                                {
                                    row[parsingSet.NewName] = "False";
                                }
                            }
                            if (parsingSet.ParsingType == "string")
                            {
                                row[parsingSet.NewName] = row[parsingSet.Name].ToVeltevikString();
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
        #endregion

        #region Structures
        [Serializable]
        public class ParsingSet
        {
            public ParsingSet()
            {

            }
            /// <summary>
            /// Arguments are, in order: source column, output column, type keyword and format
            /// string.
            /// </summary>
            public ParsingSet(string _Name, string _NewName, string _Type, string _Format)
            {
                Name = _Name;
                NewName = _NewName;
                ParsingType = _Type;
                ParsingFormat = _Format;
            }

            public string Name { get; set; }
            public string NewName { get; set; }

            /// <summary>
            /// Has an effect only as exactly "datetime", "double", "int", "bool" or "string".
            /// </summary>
            public string ParsingType { get; set; }
            /// <summary>
            /// Passed unchanged to ToString of the parsed value. The bool and string types ignore
            /// it.
            /// </summary>
            public string ParsingFormat { get; set; }
        }
        #endregion
    }
}
