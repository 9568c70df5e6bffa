/*
 * Publishes the KHKKostenstellen rows with KstPreset 'R' as a generic SData resource that can be
 * searched, paged, posted and put. The constructor enables those operations. The property
 * attributes require KstPreset, Bezeichnung and Verdichtung and set defaults for KstPreset and
 * Verdichtung. ResourceDataSourceQueryOrTable provides the read SQL, extended by a
 * SYS_CHANGE_VERSION from SQL Server change tracking. KostenstellenResource uses the same table
 * with preset 'T'.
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
    public class KostentraegerResource : AbstractGenericResource, IResourceDataSource
    {
        public KostentraegerResource()
            : base("Kostentraeger", "Kostentraeger", true)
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
        /// Default 'R' must match the query filter, or posted rows would be written but not read
        /// back through this resource.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "R")]
        public PropertyDefinition KstPreset => new PropertyDefinition();
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung => new PropertyDefinition();
        /// <summary>
        /// Used as Verdichtung whenever a post omits the field.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false, DefaultValue = "0")]
        public PropertyDefinition Verdichtung => new PropertyDefinition();


        #endregion

        /// <summary>
        /// Supplied only by the query, so clients can get but never write it.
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
        /// This resource declares no child resources; a new empty dictionary is returned per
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
                sb.Append("(Select Kst.*, ");
                // Each row's change entry is looked up by Mandant and KstStelle; ISNULL returns 0
                // for rows without one.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKostenstellen, 0) C ");
                sb.Append("where C.Mandant = Kst.Mandant and C.KstStelle = Kst.KstStelle),0) as SYS_CHANGE_VERSION ");
                // The 'R' preset keeps these rows apart from the 'T' rows that
                // KostenstellenResource reads from the same table.
                sb.Append("from KHKKostenstellen Kst Where Kst.KstPreset='R')");

                return sb.ToString();
            }
        }
        #endregion
    }
}
