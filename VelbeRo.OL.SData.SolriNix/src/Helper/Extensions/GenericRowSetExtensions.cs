using System;
using System.Linq;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.Shared.SData.Schema;
using Sagede.Core.Diagnostics;
using VelbeRo.OL.SData.SolriNix.Helper;

using Sagede.Shared.SData;

namespace VelbeRo.OL.SData.SolriNix.Helper.Extensions
{
    public static class GenericRowSetExtensions
    {
        #region fill data

        /// <summary>
        /// this function fills a cached dataset, the key value of each datacontainer is built from the primary key fields!
        /// </summary>
        /// <param name="rowset">The rowset.</param>
        /// <returns>Filled cached data. </returns>
        public static DataContainerSet ToDataContainerSet(
            this GenericRowSet rowset)
        {
            // The key holds only the primary key columns, in column order. For example, Mandant 1
            // and Gruppe "A" give "Mandant:=1;Gruppe:=A;".
            DataContainerSet target = new DataContainerSet();

            foreach (GenericRow row in rowset.Rows)
            {
                DataContainer current_DataContainer = new DataContainer();
                
                // Each call gives a fresh random ETag, so ETags never stay the same for unchanged
                // data between reads.
                current_DataContainer.SetSDataETag(Guid.NewGuid().ToString());
                
                foreach (var column in rowset.Columns)
                {
                    if (column.IsPrimaryKey)
                    {
                        // With no primary key columns the KeyValue is never appended to.
                        current_DataContainer.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                    }

                    // fill datacontainer
                    current_DataContainer[column.Name] = row[column.Name];
                }

                target.Add(current_DataContainer);
            }

            return target;
        }
        
        /// <summary>
        /// this function fills a cached dataset, the key value of each datacontainer is built from the unique key properties of the resource!
        /// </summary>
        /// <param name="rowset">The rowset.</param>
        /// <returns>Filled cached data. </returns>
        public static DataContainerSet ToDataContainerSet(this GenericRowSet rowset, ResourceDefinition resource)
        {
            DataContainerSet target = new DataContainerSet();

            foreach (GenericRow row in rowset.Rows)
            {
                DataContainer current_DataContainer = new DataContainer();

                current_DataContainer.SetSDataETag(Guid.NewGuid().ToString());

                foreach (var column in rowset.Columns)
                {
                    // Unlike the overload above, the key comes from the IsUniqueKey flags of the
                    // resource definition, not from the database key columns.
                    if (resource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey == true) != null)
                    {
                        current_DataContainer.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                    }

                    // fill datacontainer
                    current_DataContainer[column.Name] = row[column.Name];
                }

                target.Add(current_DataContainer);
            }

            return target;
        }


        /// <summary>
        /// this function fills a datacontainer from the first row, the key value is built from the unique key properties of the resource!
        /// </summary>
        /// <param name="rowset">The rowset.</param>
        /// <returns>Filled cached data. </returns>
        public static DataContainer ToDataContainer(this GenericRowSet rowset, ResourceDefinition resource)
        {

            // An empty rowset fails on this index before the null check below is reached. Any rows
            // after the first are ignored.
            GenericRow row = rowset.Rows[0];

            if (row == null)
            {
                throw new ArgumentNullException("row", "First row is null!");
            }

            DataContainer target = new DataContainer();
            

            target.SetSDataETag(Guid.NewGuid().ToString());

            foreach (var column in rowset.Columns)
            {
                if (resource.Properties.FirstOrDefault(r => r.Name == column.Name && r.IsUniqueKey == true) != null)
                {
                    target.KeyValue += column.Name + ":=" + row[column.Name] + ";";
                }

                // fill datacontainer
                target[column.Name] = row[column.Name];
            }
            
            return target;
        }

        #endregion
    }
}
