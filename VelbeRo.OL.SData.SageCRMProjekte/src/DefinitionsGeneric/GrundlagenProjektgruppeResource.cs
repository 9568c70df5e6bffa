/*
 * Serves the KHKGruppen rows with Typ 40044 as a generic SData resource that can be searched,
 * paged, posted and put. The constructor enables those operations. Attributes on Typ and
 * Bezeichnung make both mandatory and give Typ a default. ResourceDataSourceQueryOrTable yields
 * the SQL behind reads, which adds each row's SQL Server change-tracking version as
 * SYS_CHANGE_VERSION.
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
    public class GrundlagenProjektgruppeResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenProjektgruppeResource()
            : base("GrundlagenProjektgruppe", "GrundlagenProjektgruppe", true)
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
        /// The default 40044 equals the query filter, so rows created without a Typ still show up
        /// in this resource.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40044")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// Produced by the query's computed column; posts and puts cannot write it.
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
        /// This resource declares no child resources; each access returns a fresh empty dictionary.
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
                sb.Append("(Select Grp.*, ");
                // Each row is matched to its change-tracking entry by Mandant, Typ and Gruppe; an
                // untracked row gets 0 from ISNULL instead of NULL.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // The filter 40044 limits the resource to one group type and must agree with the
                // Typ default above.
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40044')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
