/*
 * Publishes the KHKGruppen rows with Typ 40046 as a generic SData resource that can be searched
 * and paged but not created or updated. The constructor sets these permissions. The attributed
 * properties mark Typ and Bezeichnung as mandatory. ResourceDataSourceQueryOrTable returns the SQL
 * behind every read, with each row's SQL Server change-tracking version attached as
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
    public class GrundlagenMitarbeitergruppeResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenMitarbeitergruppeResource()
            : base("GrundlagenMitarbeitergruppe", "GrundlagenMitarbeitergruppe", true)
        {
            // Post and Put stay off, so the Typ default below only takes effect if they are
            // switched on.
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;

        }

        #region schema def

        #region property overrides

        /// <summary>
        /// The default matches the query filter 40046, so a posted row would be returned by this
        /// resource.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40046")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// Read-only column whose value comes from the query, not from stored data.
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
        /// An empty map: this resource has no child resources, and each access builds a new
        /// instance.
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
                // CHANGETABLE with version 0 lists the tracked changes; matching on Mandant, Typ
                // and Gruppe ties each entry to its row, and ISNULL turns "no entry" into 0.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40046')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
