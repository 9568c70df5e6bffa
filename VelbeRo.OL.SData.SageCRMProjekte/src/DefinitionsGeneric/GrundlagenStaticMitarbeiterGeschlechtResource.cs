/*
 * Provides a fixed two-row lookup of Value and Bezeichnung as a generic SData resource that can be
 * searched and paged but not written. The rows come from constants in the SQL rather than a table.
 * For that reason, no property overrides or change-version column are declared.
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
    public class GrundlagenStaticMitarbeiterGeschlechtResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenStaticMitarbeiterGeschlechtResource()
            : base("GrundlagenStaticMitarbeiterGeschlecht", "GrundlagenStaticMitarbeiterGeschlecht", true)
        {
            // Post and Put are off because the rows are SQL constants with no table to write to.
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;

        }

        #region schema def

        /// <summary>
        /// No child resources; a fresh empty dictionary is returned each time.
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
                // Both rows cast Value to smallint so the UNION yields one column type; Value 1
                // and 2 with their labels are the only rows.
                sb.Append("(Select cast(1 as smallint) as Value, 'männlich' as Bezeichnung ");
                sb.Append("union ");
                sb.Append("Select cast(2 as smallint) as Value, 'weiblich' as Bezeichnung ");
                sb.Append(")");

                return sb.ToString();
            }
        }


        #endregion
    }
}
