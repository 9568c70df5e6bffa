/*
 * Offers Steuercode lookup entries as a searchable, pageable resource without POST or PUT. The
 * entries are built from KHKBesteuerungsarten plus one constant row, and the query yields Nummer
 * and Bezeichnung pairs. The class also declares a Mandant int16 key property, and no child
 * resources.
 */
using Sagede.Shared.Data.Sql.Query;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Interception;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class BelegSteuercodeResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        public BelegSteuercodeResource() : base("BelegSteuercode", "BelegSteuercode", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A fresh definition is built on each read: a read-only, mandatory, non-nillable int16
        /// unique key that is filterable and groupable but not sortable.
        /// </summary>
        public PropertyDefinition Mandant
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = false
                };
            }
        }

        public Dictionary<string, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The query puts a constant row, Nummer 0 named 'Steuerfrei', ahead of the table
                // rows. UNION ALL keeps duplicates, so if KHKBesteuerungsarten also holds Nummer
                // 0, two rows with that number come back. Both branches must keep the same column
                // count and compatible types for the union to run.
                sb.Append("(SELECT 0 as Nummer, 'Steuerfrei' as Bezeichnung ");
                sb.Append(" Union All ");
                sb.Append("SELECT Nummer, Bezeichnung FROM KHKBesteuerungsarten)");
                return sb.ToString();
            }
        }

    }


}
