/*
 * Replaces RTF-formatted cell values in the target columns with their plain text. A Windows Forms
 * RichTextBox does the conversion. Cells whose trimmed text does not start with "{\rtf" are left
 * as they are. No new columns are created; results overwrite the source cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;
using System.Windows.Forms;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable()]
    public class RtfExtractOperation : OperationBase
    {
        public RtfExtractOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();

            OperationType = OperationTypes.RtfExtract;
            Order = 1;
            Name = "";
        }

        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new RtfControl();
        }

        public override void Execute()
        {
            // One control is reused for every row and cell, and it is disposed only after the loop
            // ends.
            RichTextBox rt = new RichTextBox();
            foreach (System.Data.DataRow row in this.Data.Rows)
            {
                try
                {
                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        if (this.Data.Columns.Contains(TargetColumn.Name))
                        {
                            // The prefix check runs on trimmed text, but the untrimmed value is
                            // what gets loaded into the control.
                            if (row[TargetColumn.Name].ToString().Trim().StartsWith("{\\rtf"))
                            {
                                // If the control rejects the RTF, the cell keeps its original
                                // value and a fresh control replaces this one. The error is not
                                // passed to OnExecuteError.
                                try
                                {
                                    rt.Rtf = row[TargetColumn.Name].ToString();
                                    row[TargetColumn.Name] = rt.Text;
                                }
                                catch
                                {
                                    rt = new RichTextBox();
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
            rt.Dispose();
            rt = null;
        }
    }
}
