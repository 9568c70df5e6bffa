/*
 * Declares a read-only, searchable, pageable resource. Its rows come from a subselect over
 * KHKGruppen filtered to a single Typ value, giving the columns Mandant, Lieferbedingung and
 * Bezeichnung. The constructor fixes the capability flags, Mandant is described as a unique key,
 * and no child resources are declared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData;
using Sagede.Core.Data;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class BelegLieferbedingungenResource : AbstractGenericResource, IResourceDataSource
    {
        public BelegLieferbedingungenResource() : base("BelegLieferbedingungen", "BelegLieferbedingungen", true)
        {
            // Post and put are switched off, so the resource serves only reads, searches and
            // index, next and previous paging.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public PropertyDefinition Mandant
        {
            get
            {
                // A new PropertyDefinition is built on every get, so changes made to a returned
                // instance are not seen on the next get. Mandant can be filtered and grouped but
                // not sorted.
                return new PropertyDefinition() { Name = "Mandant", Type = BasicType.BasicInt16Type, IsReadOnly = true, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = false };
            }
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get { return new Dictionary<string, ParentToChildFields>(); }
        }

        public bool IsMandantInDependedTan { get { return false; } }

        // Properties
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Gruppe is aliased to Lieferbedingung, so callers see that column name. The
                // subselect is wrapped in parentheses, the form a derived table takes in SQL.
                sb.Append("(Select Mandant, Gruppe as Lieferbedingung,Bezeichnung from KHKGruppen where Typ=40011)");
                return sb.ToString();

            }
        }
    }
}
