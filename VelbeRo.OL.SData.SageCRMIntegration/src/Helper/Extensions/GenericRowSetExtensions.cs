using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.SData.Schema;
using System;
using System.Linq;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions
{

    /// <summary>
    /// Turns database rows into SData data containers, building the key string and version stamp
    /// per row.
    /// </summary>
    public static class GenericRowSetExtensions
    {
        /// <summary>
        /// Convert <see cref="GenericRowSet"/> to a <see cref="DataContainerSet"/> using the primary key columns as key fields.
        /// </summary>
        /// <remarks><para>Primary keys are the DataContainer's key fields by default. Because we use navigation links, we need a VersionStamp also. Microsoft ADO.NET records do not report a data type for a <see cref="DataColumn" /> configured with a <see cref="System.Data.SqlTypes.SqlDataTypeReader.Timestamp" /> column.</para></remarks>
        /// <param name="rowset">The data table.</param>
        /// <returns>A data container set.</returns>
        public static DataContainerSet ToDataContainerSet(this GenericRowSet rowset)
        {
            // An empty rowset yields an empty set.
            var set = new DataContainerSet();

            foreach (GenericRow row in rowset.Rows)
            {
                var dc = new DataContainer();

                // Every column is copied; the key string is built in column order, e.g. columns
                // Mandant=1 and Id=7 give "Mandant:=1;Id:=7;".
                foreach (ColumnInfo column in rowset.Columns)
                {
                    // set section
                    if (column.IsPrimaryKey) dc.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                    dc[column.Name] = row[column.Name];
                    // A column named Timestamp typed as byte[] also counts as the row version,
                    // since such columns may not be flagged as row versions.
                    if (column.IsRowVersion || (column.Name == "Timestamp" && column.DataType == typeof(byte[])))
                        dc.VersionStamp = Convert.ToBase64String(row.GetBytes(column.Name));
                }

                set.Add(dc);
            }

            return set;
        }

        /// <summary>
        /// Convert <see cref="GenericRowSet"/> with the help of given resource (taking into account the schema definitions for them) to a <see cref="DataContainerSet"/>.
        /// </summary>
        /// <remarks><para>Primary keys are the DataContainer's key fields by default. Because we use navigation links, we need a VersionStamp also. Microsoft ADO.NET records do not report a data type for a <see cref="DataColumn" /> configured with a <see cref="System.Data.SqlTypes.SqlDataTypeReader.Timestamp" /> column.</para></remarks>
        /// <param name="rowset">The data table.</param>
        /// <param name="resource">Resource used for cleaning up data set by schema selective passage.</param>
        /// <returns>A data container set.</returns>
        public static DataContainerSet ToDataContainerSet(this GenericRowSet rowset, ResourceDefinition resource)
        {
            // Same as the plain overload, but key fields come from the resource's unique-key
            // properties instead of database primary keys.
            var dcset = new DataContainerSet();

            foreach (GenericRow row in rowset.Rows)
            {
                var dc = new DataContainer();

                foreach (ColumnInfo column in rowset.Columns)
                {
                    // Linear search over resource properties per column and row; a column with no
                    // matching property is still copied, just not keyed.
                    if (resource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                        dc.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                    dc[column.Name] = row[column.Name];

                    if (column.IsRowVersion || (column.Name == "Timestamp" && column.DataType == typeof(byte[])))
                        dc.VersionStamp = Convert.ToBase64String(row.GetBytes(column.Name));
                }

                // Containers keep row order.
                dcset.Add(dc);
            }

            return dcset;
        }

        /// <summary>
        /// Convert <see cref="GenericRowSet"/> with the help of given resource (taking into account the schema definitions for them) to a <see cref="DataContainer"/>.
        /// </summary>
        /// <remarks><para>Primary keys are the DataContainer's key fields by default. Because we use navigation links, we need a VersionStamp also. Microsoft ADO.NET records do not report a data type for a <see cref="DataColumn" /> configured with a <see cref="System.Data.SqlTypes.SqlDataTypeReader.Timestamp" /> column.</para></remarks>
        /// <param name="rowset">The data table.</param>
        /// <param name="resource">Resource used for cleaning up data set by schema selective passage.</param>
        /// <returns>A data container.</returns>
        public static DataContainer ToDataContainer(this GenericRowSet rowset, ResourceDefinition resource)
        {
            // Only the first row is converted; further rows are ignored.
            var row = rowset.Rows[0];

            // Indexing Rows[0] on an empty rowset fails before this check can run.
            if (row == null)
                throw new ArgumentNullException(nameof(row));

            DataContainer dc = null;

            dc = new DataContainer();
            ColumnInfo column;
            
            using (var enumerator = rowset.Columns.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    column = enumerator.Current;

                    if (resource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey) != null)
                        dc.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                    dc[column.Name] = row[column.Name];

                    // If several columns qualify as version, the last one wins.
                    if (column.IsRowVersion || (column.Name == "Timestamp" && column.DataType == typeof(byte[])))
                    {
                        dc.VersionStamp = Convert.ToBase64String(row.GetBytes(column.Name));
                    }
                }
            }

            return dc;
        }
 
        /// <summary>
        /// Convert <see cref="GenericRowSet"/> to a <see cref="DataContainerSet"/> and attach the given child set to every container.
        /// </summary>
        /// <param name="rowset">The data table.</param>
        /// <param name="dcChild">Child set attached to each data container.</param>
        /// <remarks><para>Primary keys are the DataContainer's key fields by default. Because we use navigation links, we need a VersionStamp also. Microsoft ADO.NET records do not report a data type for a <see cref="DataColumn" /> configured with a <see cref="System.Data.SqlTypes.SqlDataTypeReader.Timestamp" /> column.</para></remarks>
        /// <returns>A data container set.</returns>
        public static DataContainerSet ToDataContainerSet(this GenericRowSet rowset, DataContainerSet dcChild)
        {
            // Every container receives the same child set instance.
            var set = new DataContainerSet();

            foreach (GenericRow row in rowset.Rows)
            {
                var dc = new DataContainer();

                foreach (ColumnInfo column in rowset.Columns)
                {
                    // set section
                    if (column.IsPrimaryKey) dc.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                    dc[column.Name] = row[column.Name];
                    if (column.IsRowVersion || (column.Name == "Timestamp" && column.DataType == typeof(byte[])))
                        dc.VersionStamp = Convert.ToBase64String(row.GetBytes(column.Name));
                }

                // The child collection name is fixed, so this overload serves only that one
                // resource.
                dc.FillChild("InventurZaehllistePositionen", dcChild);
                set.Add(dc);
            }

            return set;
        }
    }
}
