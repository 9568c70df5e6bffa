/*
 * Exposes the KHKKostenstellen rows whose KstPreset is 'T' as a generic SData resource supporting
 * search, paging, post and put. The constructor sets these operations. The attributed properties
 * make KstPreset, Bezeichnung and Verdichtung mandatory and give KstPreset and Verdichtung
 * defaults. ResourceDataSourceQueryOrTable returns the SQL behind reads. That SQL attaches a
 * SYS_CHANGE_VERSION from SQL Server change tracking on KHKKostenstellen. KostentraegerResource
 * reads the same table with preset 'R'.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    public class KostenstellenResource : AbstractGenericResource, IResourceDataSource
    {
        public KostenstellenResource()
            : base("Kostenstellen", "Kostenstellen", true)
        {
            this.CanPost = true;
            this.CanPut = true;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;

        }


        #region schema def

        #region property overrides

        /// <summary>
        /// The default 'T' equals the query filter; a posted row with another preset would not be
        /// returned here.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "T")]
        public PropertyDefinition KstPreset => new PropertyDefinition();
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();
        /// <summary>
        /// Verdichtung defaults to "0" when a post leaves it out.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "0")]
        public PropertyDefinition Verdichtung => new PropertyDefinition();


        #endregion

        /// <summary>
        /// Computed by the query and read-only; posts and puts cannot set it.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION =>
            new PropertyDefinition()
            {
                Name = "SYS_CHANGE_VERSION",
                Label = "SYS_CHANGE_VERSION",
                CanPut = false,
                CanPost = false,
                CanGet = true,
                Type = BasicType.BasicInt32Type,
                TypeName = BasicType.BasicInt32Type.Name,
                IsReadOnly = true
            };

        /// <summary>
        /// No child resources; each access yields a new empty dictionary.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields =>
            new Dictionary<string, ParentToChildFields>()
            {
            };

        public bool IsMandantInDependentTan => false;

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("(Select Kst.*, ");
                // Change entries are matched by Mandant and KstStelle only, since this table has
                // no Typ or Gruppe columns in the lookup; missing entries become 0 through ISNULL.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKostenstellen, 0) C ");
                sb.Append("where C.Mandant = Kst.Mandant and C.KstStelle = Kst.KstStelle),0) as SYS_CHANGE_VERSION ");
                // The 'T' filter separates these rows from the 'R' rows served by
                // KostentraegerResource.
                sb.Append("from KHKKostenstellen Kst Where Kst.KstPreset='T')");

                return sb.ToString();
            }
        }
        #endregion
    }
}
