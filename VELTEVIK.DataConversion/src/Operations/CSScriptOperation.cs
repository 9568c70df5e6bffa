/*
 * Compiles the user-supplied C# text in CSScriptCode into an assembly once per call, loads it, and
 * runs the resulting ICSScript object against every row of Data. For each row, the cell values are
 * packed into a dictionary keyed by column name and handed to the script through InputValues.
 * After the script's Execute returns, whatever dictionary it exposes is written back into the row
 * key by key. A failure on one row is passed to OnExecuteError and the loop continues with the
 * next row, and a debug progress message is raised every 50 rows.
 */
using System;
using System.Collections.Generic;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System.Data;
using CSScriptLibrary;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class CSScriptOperation : OperationBase
    {
        #region Constructors
        /// <summary>
        /// Starts with empty column lists and tags the instance as a CSScript operation with order
        /// 1 and an empty name.
        /// </summary>
        public CSScriptOperation() : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();

            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.CSScript;
            Order = 1;
            Name = "";
        }
        #endregion

        #region Properties
        public string CSScriptCode { get; set; }
        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.CSScriptControl();
        }

        public override void Execute()
        {
            // Compilation happens before the row loop and outside any try block, so a script that
            // does not compile makes Execute itself throw instead of being reported per row.
            string asmFile = CSScript.CompileCode(CSScriptCode);
            using (AsmHelper script = new AsmHelper(asmFile, null, true))
            {
                //dynamically load and execute some code
                ICSScript obj = script.CreateAndAlignToInterface<ICSScript>("*");

                // c counts down from 50 and fires at rows 50, 100, and so on; at that moment i
                // still holds the number of earlier rows, so i + 1 is the current row's 1-based
                // number, for example "50" of t.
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
                        // A fresh dictionary is built for every row, so values a script leaves in
                        // InputValues never leak into the next row.
                        Dictionary<String, object> parms = new Dictionary<string, object>();
                        foreach (DataColumn dc in Data.Columns)
                        {
                            parms.Add(dc.ColumnName, r[dc]);
                        }

                        obj.InputValues = parms;
                        obj.Execute();
                        // Each key returned by the script is used as a column name; a key that is
                        // not a column of Data makes the assignment throw, which is reported for
                        // that row by the catch below.
                        parms = obj.InputValues;
                        foreach (KeyValuePair<String, object> kvp in parms)
                        {
                            r[kvp.Key] = kvp.Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnExecuteError(ex, r);
                    }
                }
            }
        }
        #endregion
    }
}
