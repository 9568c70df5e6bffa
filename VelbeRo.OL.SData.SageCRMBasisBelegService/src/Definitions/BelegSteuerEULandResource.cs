/*
 * Lists the rows of KHKLieferschwellen as a searchable, pageable resource without POST or PUT.
 * Each row gives the Mandant, the Land and its Bezeichnung. The Mandant property declares the
 * Mandant column as an int16 unique key, and no child resources are declared.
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
    public class BelegSteuerEULandResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        public BelegSteuerEULandResource() : base("BelegSteuerEULand", "BelegSteuerEULand", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// The definition is created anew per read and marks Mandant as a read-only, mandatory,
        /// non-nillable int16 key that can be filtered and grouped but not sorted.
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
                // The three columns pass through unfiltered, so rows for every Mandant are
                // returned unless the caller filters on the Mandant property.
                sb.Append("(Select Mandant, Land, Bezeichnung FROM KHKLieferschwellen)");
                return sb.ToString();
            }
        }
    }
}
