/*
 * Exposes Lieferbedingung entries read from KHKGruppen rows of one group type as a searchable,
 * pageable resource without POST or PUT. Each row carries its Mandant, the Gruppe key renamed to
 * Lieferbedingung, and its Bezeichnung. The Mandant property describes that column as the
 * resource's int16 key, and no child resources are declared.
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
    public class BelegLieferbedingungenResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        public BelegLieferbedingungenResource() : base("BelegLieferbedingungen", "BelegLieferbedingungen", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A new definition is built on each read: a read-only, mandatory, non-nillable int16
        /// unique key that clients may filter and group on but not sort by.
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
                // Only rows with Typ 40011 are returned, and Gruppe is renamed Lieferbedingung.
                // The enclosing parentheses give the SQL form of a derived table rather than a
                // bare statement.
                sb.Append("(Select Mandant, Gruppe as Lieferbedingung,Bezeichnung from KHKGruppen where Typ=40011)");
                return sb.ToString();
            }
        }

    }


}
