/*
 * Adds each configured output column as a string column when Data lacks it, then fills every row
 * of those columns with that column's Parameter value, so all rows share one constant. All columns
 * are created before any row is filled.
 */
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class ParameterOperation : OperationBase
    {
        public ParameterOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            OperationType = OperationTypes.Parameter;
            Order = 1;
            Name = "";
        }


        #region Methods
        public override OperationControl GetConfigControl()
        {
            return new ParameterControl();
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

            foreach (var NewColumn in NewOutputColumns)
            {
                if(Data.Columns.Contains(NewColumn.Name))
                {
                    foreach(DataRow row in Data.Rows)
                    {
                        // Each output column has its own Parameter, and the same value goes into
                        // every row of that column.
                        row[NewColumn.Name] = NewColumn.Parameter;
                    }
                }
            }
        }
        #endregion
    }
}
