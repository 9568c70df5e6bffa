/*
 * Plain serializable records for the data exchange: saved copies of target records, changed
 * records reported to processes, per-run change logs built from pairs of columns, the outcome of
 * one data service mapping, and paged query results. They hold no logic beyond their constructors.
 * The collection properties start out as empty lists, so callers can add to them at once.
 */
using System;
using System.Collections.Generic;

namespace VELTEVIK.Types
{
    /// <summary>A copy of a target record kept before it was written (table IntData).</summary>
    [Serializable]
    public class VeltevikIntData
    {
        public int ID { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsProtected { get; set; }
        public VeltevikObject Object { get; set; }
        public VeltevikDataMapping DataMapping { get; set; }
        public string ProcessName { get; set; }
    }

    /// <summary>A changed record reported to a process (table ChangedData).</summary>
    [Serializable]
    public class VeltevikChangedData
    {
        public int ID { get; set; }
        public int ProcessId { get; set; }
        public string ChangedDataGuid { get; set; }
        public DateTime CreatedDate { get; set; }
        public VeltevikObject DataObject { get; set; }
        public string ProcessName { get; set; }
    }

    /// <summary>The columns one process run changed in a record.</summary>
    [Serializable]
    public class VeltevikChangeLog
    {
        /// <summary>
        /// Creating the list here lets code add changed columns straight after construction without
        /// a null check.
        /// </summary>
        public VeltevikChangeLog()
        {
            ChangedColumnList = new List<VeltevikChangedColumn>();
        }

        public DateTime ChangeDate { get; set; }
        public string ProcessName { get; set; }
        public List<VeltevikChangedColumn> ChangedColumnList { get; set; }
    }

    /// <summary>One changed column: its value before and after (no old column: it was added).</summary>
    [Serializable]
    public class VeltevikChangedColumn
    {
        /// <summary>
        /// Leaves every property at its default, for code that fills them through the setters.
        /// </summary>
        public VeltevikChangedColumn() { }

        /// <summary>
        /// Name and ColumnType are always taken from NewColumn, so NewColumn must not be null,
        /// while a null OldColumn yields a null OldValue. For example, a column that first appears
        /// in this run, with a new value of 5, gives OldValue null and NewValue as ToVeltevikString
        /// renders 5.
        /// </summary>
        public VeltevikChangedColumn(VeltevikColumn OldColumn, VeltevikColumn NewColumn)
        {
            Name = NewColumn.Name;
            ColumnType = NewColumn.ColumnType;
            OldValue = OldColumn == null ? null : OldColumn.Value.ToVeltevikString();
            NewValue = NewColumn.Value.ToVeltevikString();
        }

        public string Name { get; set; }
        public ColumnTypes ColumnType { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    /// <summary>The outcome of one data service mapping.</summary>
    [Serializable]
    public class VeltevikDataServiceResult
    {
        /// <summary>
        /// Messages starts empty so a result can collect messages without a null check.
        /// </summary>
        public VeltevikDataServiceResult()
        {
            Messages = new List<VeltevikMessage>();
        }

        public VeltevikDataServiceResultTypes Result { get; set; }
        public VeltevikDataMapping DataMapping { get; set; }
        public List<VeltevikMessage> Messages { get; set; }
        public Exception Error { get; set; }
    }

    #region Paged results (TotalCount rows match the filter, the list holds one page)

    /// <summary>
    /// Each of the six classes below pairs TotalCount with a list that starts empty. An empty
    /// result therefore has a TotalCount of 0 and an empty list rather than null, unless a caller
    /// sets the list to null.
    /// </summary>
    [Serializable]
    public class VeltevikGetLogsResult
    {
        public int TotalCount { get; set; }
        public List<VeltevikLog> LogList { get; set; } = new List<VeltevikLog>();
    }

    [Serializable]
    public class VeltevikGetActionsResult
    {
        public int TotalCount { get; set; }
        public List<VeltevikAction> ActionList { get; set; } = new List<VeltevikAction>();
    }

    [Serializable]
    public class VeltevikGetServiceActionsResult
    {
        public int TotalCount { get; set; }
        public List<VeltevikServiceAction> ServiceActionList { get; set; } = new List<VeltevikServiceAction>();
    }

    [Serializable]
    public class VeltevikGetDataMappingResult
    {
        public int TotalCount { get; set; }
        public List<VeltevikDataMapping> MappingList { get; set; } = new List<VeltevikDataMapping>();
    }

    [Serializable]
    public class VeltevikGetIntDataListResult
    {
        public int TotalCount { get; set; }
        public List<VeltevikIntData> IntDataList { get; set; } = new List<VeltevikIntData>();
    }

    [Serializable]
    public class VeltevikGetChangedDataListResult
    {
        public int TotalCount { get; set; }
        public List<VeltevikChangedData> ChangedDataList { get; set; } = new List<VeltevikChangedData>();
    }

    #endregion
}
