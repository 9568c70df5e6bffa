/*
 * Fills one new output column with the first non-empty value found among the target columns, taken
 * in ascending Order. It acts only when exactly one output column with a name is configured, and
 * adds that column as a string column if Data lacks it. When every target column in a row is null
 * or empty, the output cell keeps whatever it held before.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class FieldDecisionOperation : OperationBase
    {
        #region Constructors
        public FieldDecisionOperation()
            : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();

            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.FieldDecision;
            Order = 1;
            Name = "";
        }
        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.FieldDecisionControl();
        }

        public override void Execute()
        {
            VeltevikSchemaColumn NewColumn = null;
            // With no output column or with more than one, NewColumn stays null and Execute does
            // nothing.
            if (NewOutputColumns != null && NewOutputColumns.Count == 1)
            {
                NewColumn = NewOutputColumns[0];
            }
            if (NewColumn != null && !string.IsNullOrEmpty(NewColumn.Name))
            {
                if (!Data.Columns.Contains(NewColumn.Name))
                {
                    DataColumn dc = new DataColumn();
                    dc.ColumnName = NewColumn.Name;
                    dc.DataType = typeof(string);
                    Data.Columns.Add(dc);
                }

                // This sorts the configured TargetColumns list itself, so the list stays in this
                // order afterwards. List.Sort is not stable, so columns with equal Order may be
                // tried in any order.
                TargetColumns.Sort(delegate(VeltevikSchemaColumn Column1, VeltevikSchemaColumn Column2) { return Column1.Order.CompareTo(Column2.Order); });            
                foreach (DataRow r in Data.Rows)
                {
                    try
                    {
                        foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                        {
                            if (Data.Columns.Contains(TargetColumn.Name))
                            {
                                // DBNull and values whose string form is empty are passed over.
                                // For example, with targets holding null, "" and "x" in that
                                // order, the output becomes "x".
                                if (r[TargetColumn.Name] != System.DBNull.Value && !string.IsNullOrEmpty(r[TargetColumn.Name].ToString()))
                                {
                                    r[NewColumn.Name] = r[TargetColumn.Name];
                                    // Stops at the first usable value so that columns later in the
                                    // order cannot overwrite it.
                                    break;                                
                                }
                            }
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
