/*
 * Makes the KHKGruppen rows with Typ 40048 available as a generic SData resource supporting
 * search, paging, post and put. The constructor grants these operations, and the attributed
 * properties make Typ and Bezeichnung mandatory. ResourceDataSourceQueryOrTable provides the SQL
 * used for reads. That SQL appends a SYS_CHANGE_VERSION column taken from SQL Server change
 * tracking on KHKGruppen.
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
    public class GrundlagenNaKaStatusResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenNaKaStatusResource()
            : base("GrundlagenNaKaStatus", "GrundlagenNaKaStatus", true)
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
        /// Kept equal to the query's Typ filter; if the two diverged, newly posted rows would not
        /// appear in reads.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40048")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// Computed by the query and flagged read-only, so clients can only get it.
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
        /// No child resources; an empty dictionary is created on each access.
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
                // Parentheses around the whole select let the string serve as a derived table.
                sb.Append("(Select Grp.*, ");
                // The subquery finds this row's change entry via Mandant, Typ and Gruppe; when
                // none exists, ISNULL yields 0.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40048')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
