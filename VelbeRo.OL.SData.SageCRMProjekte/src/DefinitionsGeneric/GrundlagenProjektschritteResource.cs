/*
 * Offers the KHKGruppen rows with Typ 40049 as a generic SData resource with search, paging, post
 * and put enabled. The constructor sets these flags. The property attributes require Typ and
 * Bezeichnung and default Typ to 40049. ResourceDataSourceQueryOrTable returns the SQL for reads,
 * extending every row with a SYS_CHANGE_VERSION read from SQL Server change tracking.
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
    public class GrundlagenProjektschritteResource : AbstractGenericResource, IResourceDataSource
    {
        public GrundlagenProjektschritteResource()
            : base("GrundlagenProjektschritte", "GrundlagenProjektschritte", true)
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
        /// Must match the Typ in the query's filter, or posted rows would fall outside what this
        /// resource reads.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "40049")]
        public PropertyDefinition Typ => new PropertyDefinition();

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();

        #endregion

        /// <summary>
        /// A read-only column supplied by the query; it is never taken from posted data.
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
        /// Empty because no child resources belong to this one; a new dictionary is built per
        /// access.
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
                // The outer parentheses make the select usable as a derived table.
                sb.Append("(Select Grp.*, ");
                // A correlated lookup on Mandant, Typ and Gruppe finds the row's change version;
                // ISNULL gives 0 when there is none.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                sb.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                sb.Append("from KHKGruppen Grp Where Grp.Typ='40049')");

                return sb.ToString();
            }
        }


        #endregion
    }
}
