/*
 * Exposes the KHKGruppen rows with Typ 40043 as a generic SData resource that supports search,
 * paging, post and put. The constructor switches on these operations. Attributes mark Typ and
 * Bezeichnung as mandatory and give Typ its default. ResourceDataSourceQueryOrTable returns the
 * SQL behind reads, which adds a SYS_CHANGE_VERSION column from SQL Server change tracking on
 * KHKGruppen.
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
    public class GrundlagenProjektstatusResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenProjektstatusResource()
            : base("GrundlagenProjektstatus", "GrundlagenProjektstatus", true)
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
        /// Default and query filter share the value 40043; a row posted with a different Typ would
        /// not be read back here.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40043")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// Comes from the query's computed column, so it is get-only for clients.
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
        /// No child resources are declared; the getter returns a newly created empty dictionary.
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
                // The change entry is found by Mandant, Typ and Gruppe; rows without an entry
                // report 0 through ISNULL.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // Restricts the resource to group type 40043, the same value used as the Typ
                // default.
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40043')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
