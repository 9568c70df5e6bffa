/*
 * Exposes Versand entries read from KHKGruppen rows of one group type as a searchable, pageable
 * resource without POST or PUT. Each row carries its Mandant, the Gruppe key renamed to Versand,
 * and its Bezeichnung. The Mandant property describes that column as the int16 key, and no child
 * resources are declared.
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
    public class BelegVersandartenResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        public BelegVersandartenResource() : base("BelegVersandarten", "BelegVersandarten", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A new definition is returned on every read: a read-only, mandatory, non-nillable int16
        /// unique key, filterable and groupable but not sortable.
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
                // Only KHKGruppen rows with Typ 40008 are selected. Every Mandant's rows are
                // included until the caller filters on Mandant.
                sb.Append("(Select Mandant, Gruppe as Versand, Bezeichnung from KHKGruppen where Typ = 40008)");
                return sb.ToString();
            }
        }

    }


}
