/*
 * Exposes the KHKGruppen rows whose Typ is 40060 as a generic SData resource that can be read,
 * searched, paged, created and updated. The constructor sets which operations are allowed. The
 * attributed properties adjust columns the base class builds from the data source.
 * ResourceDataSourceQueryOrTable supplies the SQL that reads run against, adding a change-tracking
 * version to each row.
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
    public class GrundlagenMeilensteineResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenMeilensteineResource()
            : base("GrundlagenMeilensteine", "GrundlagenMeilensteine", true)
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
        /// This default must stay equal to the Typ filter in the query; a row posted with another
        /// Typ would be stored but never returned here.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40060")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// Filled only by the query's computed column, so posts and puts cannot set it.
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
        /// No child resources are linked; every access returns a new empty dictionary.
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
                // The select is wrapped in parentheses so it can stand as a derived table where a
                // table name would go.
                sb.Append("(Select Grp.*, ");
                // The correlated subquery picks the change-tracking entry with the same Mandant,
                // Typ and Gruppe; rows without one get 0 through ISNULL.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40060')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
