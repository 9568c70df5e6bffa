/*
 * Splits a full name held in each target column into salutation, first, middle and last name. The
 * results go to columns named after the target column, with dots turned into underscores, plus
 * "_salutation", "_firstname", "_middlename" and "_lastname". Execute first adds the
 * NewOutputColumns to Data, then for each row and target column with text picks a splitting
 * routine from NameSchema; AUTO and AUTO_MIDDLE choose by content instead. The routines tokenize
 * on '(', ',' and spaces, use IsSalutation to decide whether a word is a title and use MergeParts
 * to join word ranges. An exception on a row goes to OnExecuteError, and the next row is
 * processed.
 */
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Linq;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class SplitNameOperation : OperationBase
    {
        public SplitNameOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            OperationType = OperationTypes.SplitName;
            // Default layout when none is configured: optional title, then first names, then last
            // name.
            NameSchema = NameSchemas.SAL_FIRST_LAST;
            Order = 1;
            Name = "";
        }

        #region Properties
        public NameSchemas NameSchema { get; set; }
        #endregion

        #region Methods
        public override OperationControl GetConfigControl()
        {
            return new SplitNameControl();
        }

        public override void Execute()
        {
            foreach (var NewColumn in NewOutputColumns)
            {
                if (!Data.Columns.Contains(NewColumn.Name))
                {
                    var dc = new DataColumn() { ColumnName = NewColumn.Name, DataType = typeof(string) };
                    Data.Columns.Add(dc);
                }
            }

            foreach(DataRow row in Data.Rows)
            {
                try
                {
                    foreach (var targetColumn in TargetColumns)
                    {
                        // DBNull and empty cells are skipped entirely, so their output columns
                        // keep whatever they held.
                        if (Data.Columns.Contains(targetColumn.Name) && row[targetColumn.Name] != DBNull.Value && !string.IsNullOrEmpty(row[targetColumn.Name].ToString()))
                        {
                            string _Salutation = "";
                            string _FirstName = "";
                            string _MiddleName = "";
                            string _LastName = "";

                            if (!string.IsNullOrEmpty(row[targetColumn.Name].ToString()))
                            {
                                // The schema checks are separate ifs, but each enum member is
                                // tested once, so exactly one routine runs for any NameSchema
                                // value.
                                if (NameSchema == NameSchemas.SAL_FIRST_LAST)
                                {
                                    SplitAs_SAL_FIRST_LAST(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                }
                                if (NameSchema == NameSchemas.LAST_COMMA_FIRST)
                                {
                                    SplitAs_LAST_COMMA_FIRST(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                }
                                if (NameSchema == NameSchemas.LAST_COMMA_FIRST_SAL)
                                {
                                    SplitAs_LAST_COMMA_FIRST_SAL(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                }
                                if (NameSchema == NameSchemas.SAL_FIRST_MIDDLE_LAST)
                                {
                                    SplitAs_SAL_FIRST_MIDDLE_LAST(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                }
                                if (NameSchema == NameSchemas.LAST_COMMA_FIRST_MIDDLE)
                                {
                                    SplitAs_LAST_COMMA_FIRST_MIDDLE(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                }
                                if (NameSchema == NameSchemas.LAST_COMMA_FIRST_MIDDLE_SAL)
                                {
                                    SplitAs_LAST_COMMA_FIRST_MIDDLE_SAL(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                }

                                // AUTO picks by content. A '(' means a title in parentheses, a ','
                                // means last name first, and anything else means first-name-first
                                // order. The '(' test comes first, so "X, A (Dr.)" goes to the
                                // parenthesis routine.
                                if (NameSchema == NameSchemas.AUTO)
                                {
                                    if (row[targetColumn.Name].ToString().Contains("("))
                                    {
                                        SplitAs_LAST_COMMA_FIRST_SAL(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                    }
                                    else if (row[targetColumn.Name].ToString().Contains(","))
                                    {
                                        SplitAs_LAST_COMMA_FIRST(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                    }
                                    else
                                    {
                                        SplitAs_SAL_FIRST_LAST(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                    }
                                }
                                // Same choice as AUTO, but using the routines that also fill the
                                // middle name.
                                if (NameSchema == NameSchemas.AUTO_MIDDLE)
                                {
                                    if (row[targetColumn.Name].ToString().Contains("("))
                                    {
                                        SplitAs_LAST_COMMA_FIRST_MIDDLE_SAL(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                    }
                                    else if (row[targetColumn.Name].ToString().Contains(","))
                                    {
                                        SplitAs_LAST_COMMA_FIRST_MIDDLE(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                    }
                                    else
                                    {
                                        SplitAs_SAL_FIRST_MIDDLE_LAST(row[targetColumn.Name].ToString(), out _Salutation, out _FirstName, out _MiddleName, out _LastName);
                                    }
                                }
                            }

                            // The salutation, first name and last name columns are expected to
                            // exist. A missing one makes the indexer throw, and the row goes to
                            // OnExecuteError.
                            row[targetColumn.Name.Replace(".", "_") + "_salutation"] = _Salutation;
                            row[targetColumn.Name.Replace(".", "_") + "_firstname"] = _FirstName;
                            // Only the middle name column is optional, so schemas without middle
                            // names can run without creating it.
                            if (Data.Columns.Contains(targetColumn.Name.Replace(".", "_") + "_middlename"))
                            {
                                row[targetColumn.Name.Replace(".", "_") + "_middlename"] = _MiddleName;
                            }
                            row[targetColumn.Name.Replace(".", "_") + "_lastname"] = _LastName;
                        }
                    }
                }
                catch(Exception ex)
                {
                    OnExecuteError(ex, row);
                }
            }
        }

        #region Splitting Logics
        /// <summary>
        /// Space-separated, title-first layout. One word is a last name; two words are a title or
        /// first name followed by the last name. With more words, the last word is the last name
        /// and the words between the first name and it join the first name. Example: "Dr. A B C"
        /// gives Salutation "Dr.", Firstname "A B", Lastname "C"; "A B C" gives Firstname "A B".
        /// Middlename stays empty.
        /// </summary>
        private void SplitAs_SAL_FIRST_LAST(string Input, out string Salutation, out string Firstname, out string Middlename, out string Lastname)
        {
            Salutation = "";
            Firstname = "";
            Middlename = "";
            Lastname = "";

            string[] InputParts = Input.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (InputParts.Length == 1)
            {
                Lastname = InputParts[0];
            }
            if (InputParts.Length == 2)
            {
                if (IsSalutation(InputParts[0]))
                {
                    Salutation = InputParts[0];
                }
                else
                {
                    Firstname = InputParts[0];
                }
                Lastname = InputParts[1];

            }
            if (InputParts.Length > 2)
            {
                int firstPartIdx = 1;
                if (IsSalutation(InputParts[0]))
                {
                    Salutation = InputParts[0];
                    Firstname = InputParts[1];
                    firstPartIdx = 2;
                }
                else
                {
                    Firstname = InputParts[0];
                }
                // MergeParts takes an exclusive end index, so the last word is left out here and
                // becomes Lastname.
                Firstname = (Firstname + " " + MergeParts(InputParts, firstPartIdx, InputParts.Length-1)).Trim();
                Lastname = InputParts[InputParts.Length - 1];
            }
        }
        /// <summary>
        /// Comma layout. The text before the first comma holds an optional title and the last name,
        /// and all later comma segments are joined into the first name. Example: "Herr X Y, A"
        /// gives Salutation "Herr", Lastname "X Y", Firstname "A". A title needs at least one more
        /// word before the comma to be recognised, since a single word is always taken as the last
        /// name.
        /// </summary>
        private void SplitAs_LAST_COMMA_FIRST(string Input, out string Salutation, out string Firstname, out string Middlename, out string Lastname)
        {
            Salutation = "";
            Firstname = "";
            Middlename = "";
            Lastname = "";

            string[] InputParts = Input.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] InputSurnameParts = InputParts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (InputSurnameParts.Length == 1)
            {
                Lastname = InputSurnameParts[0];
            }
            if (InputSurnameParts.Length > 1)
            {
                int startIndex = 0;
                if (IsSalutation(InputSurnameParts[0]))
                {
                    Salutation = InputSurnameParts[0];
                    startIndex = 1;
                }
                Lastname = MergeParts(InputSurnameParts, startIndex);
            }
            if (InputParts.Length > 1)
            {
                Firstname = MergeParts(InputParts, 1);
            }
        }
        /// <summary>
        /// Layout with a title in parentheses after the name. The part before the first '(' is read
        /// as "Last, First" or, without a comma, as first names followed by a last word taken as
        /// the last name. Example: "X, A (Dr.)" gives Lastname "X", Firstname "A", Salutation
        /// "Dr."; "A B C (Dr.)" gives Firstname "A B", Lastname "C".
        /// </summary>
        private void SplitAs_LAST_COMMA_FIRST_SAL(string Input, out string Salutation, out string Firstname, out string Middlename, out string Lastname)
        {
            Salutation = "";
            Firstname = "";
            Middlename = "";
            Lastname = "";

            string[] InputParts = Input.Split(new char[] { '(' }, StringSplitOptions.RemoveEmptyEntries);
            string[] InputFirstParts = InputParts[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (InputFirstParts.Length == 1)
            {
                string[] LastParts = InputParts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (LastParts.Length == 1)
                {
                    Lastname = LastParts[0];
                }
                if (LastParts.Length > 1)
                {
                    Firstname = MergeParts(LastParts, 0, LastParts.Length - 1);
                    Lastname = LastParts[LastParts.Length - 1];
                }
            }
            if (InputFirstParts.Length > 1)
            {
                Lastname = InputFirstParts[0];
                Firstname = MergeParts(InputFirstParts, 1);
            }
            // With exactly one parenthesis segment, its text without the closing ')' is tested as
            // a title. If it is not one, it is appended back to the last name with its '('
            // restored, so "A B (C)" gives Lastname "B(C)".
            if (InputParts.Length == 2)
            {
                if (IsSalutation(InputParts[1].Trim().TrimEnd(')')))
                {
                    Salutation = InputParts[1].TrimEnd(')');
                }
                else
                {
                    Lastname += "(" + InputParts[1];
                }
            }
            // With several '(' segments, none is taken as a title, and all of them are appended
            // back to the last name.
            if (InputParts.Length > 2)
            {
                for (int i = 1; i < InputParts.Length; i++)
                {
                    Lastname += "(" + InputParts[i];
                }
            }
        }

        /// <summary>
        /// Same as the title-first layout, except that the words between the first name and the
        /// last word go into Middlename. Example: "Dr. A B C D" gives Salutation "Dr.", Firstname
        /// "A", Middlename "B C", Lastname "D".
        /// </summary>
        private void SplitAs_SAL_FIRST_MIDDLE_LAST(string Input, out string Salutation, out string Firstname, out string Middlename, out string Lastname)
        {
            Salutation = "";
            Firstname = "";
            Middlename = "";
            Lastname = "";

            string[] InputParts = Input.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (InputParts.Length == 1)
            {
                Lastname = InputParts[0];
            }
            if (InputParts.Length == 2)
            {
                if (IsSalutation(InputParts[0]))
                {
                    Salutation = InputParts[0];
                }
                else
                {
                    Firstname = InputParts[0];
                }
                Lastname = InputParts[1];

            }
            if(InputParts.Length > 2)
            {
                int startIndex = 1;
                if (IsSalutation(InputParts[0]))
                {
                    Salutation = InputParts[0];
                    Firstname = InputParts[1];
                    startIndex = 2;
                }
                else
                {
                    Firstname = InputParts[0];
                }
                Middlename = MergeParts(InputParts, startIndex, InputParts.Length - 1);
                Lastname = InputParts[InputParts.Length - 1];
            }
        }
        /// <summary>
        /// Comma layout with middle names. Before the first comma come an optional title and the
        /// last name; after it, the first word is the first name and the rest the middle name. Only
        /// the segment right after the first comma is read, and later comma segments are dropped.
        /// Example: "X, A B C" gives Lastname "X", Firstname "A", Middlename "B C".
        /// </summary>
        private void SplitAs_LAST_COMMA_FIRST_MIDDLE(string Input, out string Salutation, out string Firstname, out string Middlename, out string Lastname)
        {
            Salutation = "";
            Firstname = "";
            Middlename = "";
            Lastname = "";

            string[] InputParts = Input.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] InputFirstParts = InputParts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (InputFirstParts.Length == 1)
            {
                // With a single word, the whole segment is used as given, so surrounding spaces
                // such as in " X, A" are kept.
                Lastname = InputParts[0];
            }
            if (InputFirstParts.Length > 1)
            {
                int startIndex = 0;
                if (IsSalutation(InputFirstParts[0]))
                {
                    Salutation = InputFirstParts[0];
                    startIndex = 1;
                }
                Lastname = MergeParts(InputFirstParts, startIndex);
            }
            if (InputParts.Length > 1)
            {
                string[] InputFirstMidParts = InputParts[1].Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (InputFirstMidParts.Length > 0)
                {
                    Firstname = InputFirstMidParts[0].Trim();
                }
                if (InputFirstMidParts.Length > 1)
                {
                    Middlename = MergeParts(InputFirstMidParts, 1);
                }
            }
        }
        /// <summary>
        /// Parenthesis layout with middle names. Without a comma, the first word is the first name,
        /// the last word the last name and the words between them the middle name. With a comma,
        /// the text before it is the last name, the first word after it the first name and the rest
        /// the middle name. Example: "A B C (Herr)" gives Firstname "A", Middlename "B", Lastname
        /// "C", Salutation "Herr".
        /// </summary>
        private void SplitAs_LAST_COMMA_FIRST_MIDDLE_SAL(string Input, out string Salutation, out string Firstname, out string Middlename, out string Lastname)
        {
            Salutation = "";
            Firstname = "";
            Middlename = "";
            Lastname = "";

            string[] InputParts = Input.Split(new char[] { '(' }, StringSplitOptions.RemoveEmptyEntries);
            string[] InputFirstParts = InputParts[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (InputFirstParts.Length == 1)
            {
                string[] LastParts = InputParts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (LastParts.Length == 1)
                {
                    Lastname = LastParts[0];
                }
                if (LastParts.Length > 1)
                {
                    Firstname = LastParts[0];
                    Middlename = MergeParts(LastParts, 1, LastParts.Length - 1);
                    Lastname = LastParts[LastParts.Length - 1];
                }
            }
            if (InputFirstParts.Length > 1)
            {
                // The last name is the text before the comma as given, with no title detection.
                Lastname = InputFirstParts[0];
                string[] FirstnameParts = InputFirstParts[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (FirstnameParts.Length > 0)
                {
                    Firstname = FirstnameParts[0];
                }
                if(FirstnameParts.Length > 1)
                {
                    Middlename = MergeParts(FirstnameParts, 1);
                }
            }
            if (InputParts.Length == 2)
            {
                if (IsSalutation(InputParts[1].Trim().TrimEnd(')')))
                {
                    Salutation = InputParts[1].TrimEnd(')');
                }
                else
                {
                    // A parenthesis that is not a title is appended back with a space before the
                    // '(', so "X, A (C)" gives Lastname "X (C)".
                    Lastname += " (" + InputParts[1];
                }
            }
            if (InputParts.Length > 2)
            {
                for (int i = 1; i < InputParts.Length; i++)
                {
                    Lastname += "(" + InputParts[i];
                }
            }
        }

        /// <summary>
        /// Compares the whole word, lowercased with the current culture, against a fixed list of
        /// German, English, French and Spanish titles. Dotted and undotted forms such as "dr" and
        /// "dr." are listed separately, so any other punctuation stops a word from counting as a
        /// title.
        /// </summary>
        private bool IsSalutation(string Input)
        {
            Input = Input.ToLower();

            if (Input == "herr")
            {
                return true;
            }
            if (Input == "frau")
            {
                return true;
            }
            if (Input == "baron")
            {
                return true;
            }
            if (Input == "baronesse")
            {
                return true;
            }
            if (Input == "dipl")
            {
                return true;
            }
            if (Input == "dipl.")
            {
                return true;
            }
            if (Input == "dipl.-ing.")
            {
                return true;
            }
            if (Input == "dr")
            {
                return true;
            }
            if (Input == "dr.")
            {
                return true;
            }
            if (Input == "fr")
            {
                return true;
            }
            if (Input == "fr.")
            {
                return true;
            }
            if (Input == "fräulein")
            {
                return true;
            }
            if (Input == "freifrau")
            {
                return true;
            }
            if (Input == "freiherr")
            {
                return true;
            }
            if (Input == "frl")
            {
                return true;
            }
            if (Input == "frl.")
            {
                return true;
            }
            if (Input == "fürst")
            {
                return true;
            }
            if (Input == "fürstin")
            {
                return true;
            }
            if (Input == "graf")
            {
                return true;
            }
            if (Input == "gräfin")
            {
                return true;
            }
            if (Input == "herrn")
            {
                return true;
            }
            if (Input == "herzog")
            {
                return true;
            }
            if (Input == "herzogin")
            {
                return true;
            }
            if (Input == "hr")
            {
                return true;
            }
            if (Input == "hr.")
            {
                return true;
            }
            if (Input == "mademoiselle")
            {
                return true;
            }
            if (Input == "mister")
            {
                return true;
            }
            if (Input == "mme")
            {
                return true;
            }
            if (Input == "monsieur")
            {
                return true;
            }
            if (Input == "prinz")
            {
                return true;
            }
            if (Input == "prinzessin")
            {
                return true;
            }
            if (Input == "prof")
            {
                return true;
            }
            if (Input == "sr.")
            {
                return true;
            }
            if (Input == "srta.")
            {
                return true;
            }
            if (Input == "miss")
            {
                return true;
            }
            if (Input == "mr.")
            {
                return true;
            }
            if (Input == "mr")
            {
                return true;
            }
            if (Input == "mrs.")
            {
                return true;
            }
            if (Input == "mrs")
            {
                return true;
            }
            if (Input == "ms.")
            {
                return true;
            }
            if (Input == "ms")
            {
                return true;
            }
            if (Input == "prof.")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins Parts from StartIndex up to, but not including, Length with single spaces and
        /// trims the ends. Length is an end index that defaults to the array length. Example:
        /// MergeParts(["a","b","c","d"], 1, 3) returns "b c", and a start at or past the end
        /// returns "".
        /// </summary>
        private string MergeParts(string[] Parts, int StartIndex, int? Length = null)
        {
            string result="";
            if (Length == null) Length = Parts.Length;
            for (int i = StartIndex; i < Length; i++)
            {
                result += Parts[i] + " ";
            }

            return result.Trim();
        }
        #endregion
        #endregion

        #region Structures

        /// <summary>
        /// Names give the token order. SAL is the title, COMMA means the last name comes before a
        /// comma, and a trailing SAL means the title sits in parentheses. The AUTO variants let
        /// Execute choose the layout per value.
        /// </summary>
        public enum NameSchemas { SAL_FIRST_LAST, LAST_COMMA_FIRST, LAST_COMMA_FIRST_SAL, SAL_FIRST_MIDDLE_LAST, LAST_COMMA_FIRST_MIDDLE, LAST_COMMA_FIRST_MIDDLE_SAL, AUTO, AUTO_MIDDLE }

        #endregion

    }
}
