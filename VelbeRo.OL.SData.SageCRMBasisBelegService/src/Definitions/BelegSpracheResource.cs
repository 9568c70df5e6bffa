/*
 * Exposes Sprache entries from KHKGruppen as a searchable, pageable resource without POST, PUT or
 * child resources. Unlike the KHKGruppen lookups that keep Mandant, this query returns only the
 * Gruppe key, renamed Sprache, and Bezeichnung, and the class defines no Mandant property.
 */
using Sagede.Shared.Data.Sql.Query;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Interception;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class BelegSpracheResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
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
                // The query filters on Typ 2 with no Mandant condition. Rows of that type from
                // every Mandant are therefore returned, so a Gruppe present under several Mandant
                // values appears once per Mandant.
                sb.Append("(Select Gruppe as Sprache, Bezeichnung from KHKGruppen where Typ=2)");
                return sb.ToString();
            }
        }

    }


}
