/*
 * Copies configured columns into numbered copy columns. CopyCountList says, per target column
 * name, how many copies to make; for a column "a.b" with Number 2, the value goes into "a_b_copy1"
 * and "a_b_copy2". Copy columns are created only when they are listed in NewOutputColumns, which
 * Execute adds as string columns before the row pass. A copy name that is neither listed nor
 * already in Data makes the assignment throw, and that row is reported through OnExecuteError.
 */
using System;
using System.Collections.Generic;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using System.Data;

namespace VELTEVIK.DataConversion.Operations
{
    [Serializable]
    public class CopyOperation : OperationBase
    {
        #region Constructors
        public CopyOperation()
            : base()
        {
            TargetColumns = new List<VeltevikSchemaColumn>();
            NewOutputColumns = new List<VeltevikSchemaColumn>();
            // Starts with empty lists, including CopyCountList, and tags the instance as a Copy
            // operation.
            CopyCountList = new List<CopyCount>();

            OperationType = VELTEVIK.Types.DataConversion.OperationTypes.Copy;
            Order = 1;
            Name = "";
        }
        #endregion

        #region Properties

        /// <summary>
        /// Entries are matched to target columns by exact, case-sensitive name; a Number of zero or
        /// less makes no copies.
        /// </summary>
        public List<CopyCount> CopyCountList { get; set; }

        #endregion

        #region Methods
        public override VELTEVIK.Types.DataConversion.OperationControl GetConfigControl()
        {
            return new VELTEVIK.DataConversion.Controls.CopyControl();
        }

        public override void Execute()
        {
            foreach (VeltevikSchemaColumn NewColumn in NewOutputColumns)
            {
                // Columns that already exist keep their current data type.
                if (!Data.Columns.Contains(NewColumn.Name))
                {
                    DataColumn dc = new DataColumn();
                    dc.ColumnName = NewColumn.Name;
                    dc.DataType = typeof(string);
                    Data.Columns.Add(dc);
                }
            }

            foreach (DataRow r in Data.Rows)
            {
                try
                {
                    foreach (VeltevikSchemaColumn TargetColumn in TargetColumns)
                    {
                        if (Data.Columns.Contains(TargetColumn.Name))
                        {
                            // If several entries share a name, Find returns the first one.
                            CopyCount Count = CopyCountList.Find(delegate(CopyCount item) { return item.Name == TargetColumn.Name; });
                            if (Count != null)
                            {
                                for (int i = 1; i <= Count.Number; i++)
                                {
                                    // Dots in the source name become underscores and the 1-based
                                    // copy index is appended.
                                    r[TargetColumn.Name.Replace(".", "_") + "_copy" + i.ToString()] = r[TargetColumn.Name];
                                }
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
        #endregion

        #region Inner types
        /// <summary>
        /// Pairs a target column name with the number of copies to make of it.
        /// </summary>
        [Serializable]
        public class CopyCount
        {
            public CopyCount() { }

            public CopyCount(string _Name, int _Number)
            {
                Name = _Name;
                Number = _Number;
            }

            public string Name { get; set; }
            public int Number { get; set; }
        }
        #endregion
    }
}
