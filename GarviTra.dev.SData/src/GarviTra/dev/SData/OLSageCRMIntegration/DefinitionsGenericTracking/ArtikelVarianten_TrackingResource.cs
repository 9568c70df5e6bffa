/*
 * Serves the change-tracking feed of dbo.KHKArtikelVarianten, whose rows are keyed by Mandant,
 * Artikelnummer and AuspraegungID. ResourceDataSourceQueryOrTable builds the query from fragments.
 * Its starting version is the $[LAST_SYNCHRONIZATION_VERSION] token, which the Int64 property
 * LAST_SYNCHRONIZATION_VERSION describes. The constructor opens posting, putting, search and
 * paging.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelVarianten_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelVarianten_TrackingResource()
            : base("ArtikelVarianten_Tracking", "ArtikelVarianten_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A fresh, read-only, non-nillable Int64 key definition is produced on every get.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }
        /// <summary>
        /// Constant false for this resource.
        /// </summary>
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;;
            }
        }
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // The prefixed key columns keep deleted variants identifiable, because the left
                // join leaves TTable.* NULL for them.
                query.Append("C.Mandant as SYS_CHANGE_Mandant, C.Artikelnummer as SYS_CHANGE_Artikelnummer, ");
                query.Append("C.AuspraegungID as SYS_CHANGE_AuspraegungID, ");
                query.Append("TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKArtikelVarianten, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKArtikelVarianten TTable ");
                // CHANGETABLE returns only primary key columns, so the join uses all three.
                // Starting at version 40, an insert at 41 and an update at 44 of the same variant
                // come back as a single row for that key.
                query.Append("ON C.Mandant = TTable.Mandant and C.Artikelnummer = TTable.Artikelnummer ");
                query.Append("and C.AuspraegungID = TTable.AuspraegungID ");
                return query.ToString();
            }
        }
    }
}
