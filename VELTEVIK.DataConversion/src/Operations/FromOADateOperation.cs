/*
 * Converts OLE Automation date numbers in the target columns into date strings. Each cell is
 * parsed as a double with en-US number rules; on success, it is replaced by the text of
 * DateTime.FromOADate, and otherwise its string form is written back unchanged. Target columns
 * missing from Data are skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class FromOADateOperation : OperationBase
    {
        #region Constructors
        public FromOADateOperation() : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
 
            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.FromOADate;
            Order = 1;
            Name = "";
        }
        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.FromOADateControl();
        }

        public override void Execute()
        {
            // en-US fixes the dot as the decimal separator whatever the current culture is, and
            // NumberStyles.Any also lets signs, thousands separators and currency symbols through.
            // For example, 2.5 is day 2 after 30 December 1899 at noon, which gives 1 January 1900
            // 12:00.
            System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("en-US");
            foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
            {
                if (Data.Columns.Contains(TargetColumn.Name))
                {
                    foreach (DataRow r in Data.Rows)
                    {
                        try
                        {
                            string Value = r[TargetColumn.Name].ToString();

                            double d;
                            if (double.TryParse(Value, System.Globalization.NumberStyles.Any, enUS, out d))
                            {
                                // The date text uses the current culture's format. Values outside
                                // the range FromOADate accepts throw, and that row is then
                                // reported through OnExecuteError.
                                Value = DateTime.FromOADate(d).ToString();
                            }
                  
                            // Non-numeric cells are rewritten as their string form, so DBNull
                            // becomes "".
                            r[TargetColumn.Name] = Value;
                        }
                        catch (Exception ex)
                        {
                            OnExecuteError(ex, r);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
