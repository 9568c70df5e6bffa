/*
 * Concatenates the values of several source columns into one new string column, row by row,
 * placing Separator between the values that are not empty. Execute acts only when NewOutputColumns
 * holds exactly one entry with a name, and it creates that column if Data lacks it; in any other
 * case it does nothing. A failure on a row is passed to OnExecuteError, and the remaining rows are
 * still merged.
 */
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data;
using System.Text;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class MergeOperation : OperationBase
    {
        public MergeOperation()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            OperationType = OperationTypes.Merge;
            Order = 1;
            Name = "";
        }


        #region Properties
        [XmlAttribute]
        public string Separator { get; set; }

        #endregion

        #region Methods
        public override OperationControl GetConfigControl()
        {
            return new MergeControl();
        }

        public override void Execute()
        {
            VeltevikSchemaColumn newColumn = null;
            if (NewOutputColumns != null && NewOutputColumns.Count == 1)
            {
                newColumn = NewOutputColumns[0];
            }
            if (newColumn != null && !string.IsNullOrEmpty(newColumn.Name))
            {
                if (!Data.Columns.Contains(newColumn.Name))
                {
                    Data.Columns.Add(new DataColumn() { ColumnName = newColumn.Name, DataType = typeof(string) });
                }

                // Sorts the TargetColumns list itself by Order, so the join follows Order and the
                // stored list keeps that order afterwards.
                TargetColumns.Sort((Column1, Column2) => Column1.Order.CompareTo(Column2.Order));

                foreach (DataRow row in Data.Rows)
                {
                    try
                    {
                        var targetJoin = new StringBuilder();
                        var targetData = new List<string>();

                        foreach(var targetColumn in TargetColumns)
                        {
                            // Columns missing from Data and cells whose text is empty, DBNull
                            // included, are skipped, so no doubled separators appear. Example:
                            // values "A", "" and "C" with Separator "-" give "A-C".
                            if(Data.Columns.Contains(targetColumn.Name) && !string.IsNullOrEmpty(row[targetColumn.Name].ToString()))
                            {
                                targetData.Add(row[targetColumn.Name].ToString());
                            }
                        }

                        for(int i = 0; i < targetData.Count; i++)
                        {
                            if(i > 0)
                            {
                                targetJoin.Append(Separator);
                            }
                            targetJoin.Append(targetData[i]);
                        }

                        // A row in which every source value is empty gets an empty string.
                        row[newColumn.Name] = targetJoin.ToString();
                    }
                    catch(Exception ex)
                    {
                        OnExecuteError(ex, row);
                    }
                }
            }
        }
        #endregion

    }
}
