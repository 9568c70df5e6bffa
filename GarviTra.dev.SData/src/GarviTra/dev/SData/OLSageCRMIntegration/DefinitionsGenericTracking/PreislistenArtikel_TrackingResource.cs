/*
 * Serves the change-tracking feed of dbo.KHKPreislistenArtikel, whose key is the single column ID.
 * Unlike most feeds here, no Mandant column comes from the change table. The constructor enables
 * posting, putting, search and paging. The query's starting version is the
 * $[LAST_SYNCHRONIZATION_VERSION] token, which the Int64 property of that name describes.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class PreislistenArtikel_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public PreislistenArtikel_TrackingResource()
            : base("PreislistenArtikel_Tracking", "PreislistenArtikel_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// Built anew on each get. The mandatory Int64 key mirrors the bigint version that
        /// CHANGETABLE expects.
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
        /// <summary>
        /// No child resources; each get returns a new, empty dictionary.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }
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
                // Only ID is copied from C, because it is the sole key column the change table
                // exposes for this table.
                query.Append("C.ID as SYS_CHANGE_ID, ");
                query.Append("TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKPreislistenArtikel, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // The join runs on ID alone. For a deleted price list entry the row still appears,
                // with operation 'D', SYS_CHANGE_ID set and every TTable column NULL.
                query.Append("Left JOIN KHKPreislistenArtikel TTable ");
                query.Append("ON C.ID = TTable.ID ");
                return query.ToString();
            }
        }
    }
}
