/*
 * Serves a fixed three-row lookup of Value and Bezeichnung as a generic SData resource that is
 * searchable and pageable but read-only. The rows are literals in the SQL, so no table,
 * change-version column or property overrides are involved.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    public class GrundlagenStaticProjektSchritteStatusResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenStaticProjektSchritteStatusResource()
            : base("GrundlagenStaticProjektSchritteStatus", "GrundlagenStaticProjektSchritteStatus", true)
        {
            // Posting and putting stay disabled; the data exists only inside the query text.
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;

        }

        #region schema def

        /// <summary>
        /// Declares no child resources, returning a new empty dictionary per access.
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
                // Each select casts Value to smallint so all three rows share one column type; the
                // result holds Value 0, 1 and 2.
                sb.Append("(Select cast(0 as smallint) as Value, 'Neu' as Bezeichnung ");
                sb.Append("union ");
                sb.Append("Select cast(1 as smallint) as Value, 'Aktiv' as Bezeichnung ");
                sb.Append("union ");
                sb.Append("Select cast(2 as smallint) as Value, 'Abgeschlossen' as Bezeichnung ");
                sb.Append(")");

                return sb.ToString();
            }
        }


        #endregion
    }
}
