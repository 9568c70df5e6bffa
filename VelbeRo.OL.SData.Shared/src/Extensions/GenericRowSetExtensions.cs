/*
 * Turns GenericRowSet rows into DataContainer objects: each column value is copied under its
 * column name, key columns are joined into the container's KeyValue string, and the version stamp
 * comes from a row-version column or else a fresh GUID. The two set overloads differ only in how
 * key columns are found: by the column's own IsPrimaryKey flag, or by a unique-key property of the
 * same name in a ResourceDefinition. ToDataContainer applies the same per-row steps to the first
 * row alone.
 */
using System;
using System.Linq;
using System.Text;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class GenericRowSetExtensions.
    /// </summary>
    public static class GenericRowSetExtensions
    {
        /// <summary>
        /// To the container set.
        /// </summary>
        /// <param name="rowset">The rowset.</param>
        /// <returns>DataContainerSet.</returns>
        public static DataContainerSet ToDataContainerSet(this GenericRowSet rowset)
        {
            DataContainerSet set = new DataContainerSet();
            foreach (GenericRow row in rowset.Rows)
            {
                // The GUID stamp means a row with no version column still gets a stamp of its own;
                // it is replaced below if such a column exists.
                DataContainer container = new DataContainer { VersionStamp = Guid.NewGuid().ToString() };
                foreach (var col in rowset.Columns)
                {
                    if (col.IsPrimaryKey)
                    {
                        // KeyValue collects one "Name:=value;" segment per key column in column
                        // order, so keys Mandant=1 and Id=42 give "Mandant:=1;Id:=42;".
                        // Concatenating onto a null string treats it as empty, so the first
                        // segment has no prefix.
                        container.KeyValue += string.Format("{0}:={1};", col.Name, row[col.Name]);
                    }

                    container[col.Name] = row[col.Name];
                    // A column marked as row version, or a byte[] column named exactly
                    // "Timestamp", supplies the stamp as Base64; if several columns match, the
                    // last one in column order wins.
                    if (col.IsRowVersion || (col.Name == "Timestamp" && col.DataType == typeof(byte[])))
                    {
                        container.VersionStamp = Convert.ToBase64String(row.GetBytes(col.Name));
                    }
                }

                set.Add(container);
            }

            return set;
        }

        /// <summary>
        /// To the container set.
        /// </summary>
        /// <param name="rowset">The rowset.</param>
        /// <param name="resource">Instance of resourceDefinition.</param>
        /// <returns>DataContainerSet.</returns>
        public static DataContainerSet ToDataContainerSet(this GenericRowSet rowset, ResourceDefinition resource)
        {
            DataContainerSet set = new DataContainerSet();
            foreach (GenericRow row in rowset.Rows)
            {
                DataContainer container = new DataContainer { VersionStamp = Guid.NewGuid().ToString() };
                foreach (var col in rowset.Columns)
                {
                    // A column counts as a key only when the resource has a property with the same
                    // name and IsUniqueKey set; columns with no matching property are still copied
                    // but never join KeyValue. The property list is searched linearly for every
                    // column.
                    if (resource.Properties.FirstOrDefault(r => r.Name == col.Name && r.IsUniqueKey) != null)
                    {
                        container.KeyValue += $"{col.Name}:={row[col.Name]};";
                    }

                    container[col.Name] = row[col.Name];
                    if (col.IsRowVersion || (col.Name == "Timestamp" && col.DataType == typeof(byte[])))
                    {
                        container.VersionStamp = Convert.ToBase64String(row.GetBytes(col.Name));
                    }
                }

                set.Add(container);
            }

            return set;
        }

        /// <summary>
        /// To the data container1.
        /// </summary>
        /// <param name="rowset">The rowset.</param>
        /// <param name="resource">Instance of resourceDefinition.</param>
        /// <returns>DataContainer.</returns>
        /// <exception cref="System.ArgumentNullException">row - First row is null!</exception>
        public static DataContainer ToDataContainer(this GenericRowSet rowset, ResourceDefinition resource)
        {
            // Only the first row is converted and any further rows are ignored; the check below
            // catches a null entry at index 0.
            GenericRow row = rowset.Rows[0];

            if (row == null)
            {
                throw new ArgumentNullException(nameof(row), "First row is null!");
            }

            DataContainer container = new DataContainer { VersionStamp = Guid.NewGuid().ToString() };
            foreach (var col in rowset.Columns)
            {
                if (resource.Properties.FirstOrDefault(r => r.Name == col.Name && r.IsUniqueKey) != null)
                {
                    container.KeyValue += $"{col.Name}:={row[col.Name]};";
                }

                container[col.Name] = row[col.Name];
                if (col.IsRowVersion || (col.Name == "Timestamp" && col.DataType == typeof(byte[])))
                {
                    container.VersionStamp = Convert.ToBase64String(row.GetBytes(col.Name));
                }
            }

            return container;
        }
    }
}
