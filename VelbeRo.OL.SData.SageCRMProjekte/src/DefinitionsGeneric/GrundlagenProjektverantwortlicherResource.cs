/*
 * Publishes the KHKGruppen rows with Typ 40042 as a generic SData resource allowing search,
 * paging, post and put. The constructor enables those operations. Attributes make Typ and
 * Bezeichnung mandatory and default Typ to 40042. ResourceDataSourceQueryOrTable supplies the SQL
 * all reads use, appending each row's SQL Server change-tracking version as SYS_CHANGE_VERSION.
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
    public class GrundlagenProjektverantwortlicherResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenProjektverantwortlicherResource()
            : base("GrundlagenProjektverantwortlicher", "GrundlagenProjektverantwortlicher", true)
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
        /// This default must equal the query's Typ filter, otherwise posted rows would vanish from
        /// this resource's reads.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40042")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// Value comes only from the query; the flags stop posts and puts from supplying it.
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
        /// The resource has no child resources; each access yields a new empty dictionary.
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
                // Wrapped in parentheses so the select works as a derived table in place of a
                // table name.
                sb.Append("(Select Grp.*, ");
                // The subquery ties each row to its change entry by Mandant, Typ and Gruppe;
                // ISNULL substitutes 0 when none exists.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40042')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
