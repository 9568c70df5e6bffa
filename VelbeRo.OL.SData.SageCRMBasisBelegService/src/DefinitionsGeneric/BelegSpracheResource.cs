/*
 * Declares a read-only, searchable, pageable resource over KHKGruppen rows of a single Typ value,
 * exposing Sprache and Bezeichnung. Unlike BelegLieferbedingungenResource, the query selects no
 * Mandant column and no key property is declared.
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
    public class BelegSpracheResource : AbstractGenericResource, IResourceDataSource
    {
        public BelegSpracheResource() : base("BelegSprache", "BelegSprache", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            // Each get returns a new empty dictionary, so no child resources are linked.
            get { return new Dictionary<string, ParentToChildFields>(); }
        }

        public bool IsMandantInDependedTan { get { return false; } }

        // Properties

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Gruppe is aliased to Sprache, and the parentheses let the subselect act as a
                // derived table.
                sb.Append("(Select Gruppe as Sprache, Bezeichnung from KHKGruppen where Typ=2)");
                return sb.ToString();

            }
        }
    }
}
