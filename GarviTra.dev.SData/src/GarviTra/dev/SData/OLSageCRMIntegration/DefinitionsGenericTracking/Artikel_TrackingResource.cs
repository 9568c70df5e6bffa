/*
 * Exposes the change-tracking feed of dbo.KHKArtikel, keyed by Mandant and Artikelnummer. The
 * constructor permits posting, putting, search and paging. ResourceDataSourceQueryOrTable returns
 * SQL that needs a number in place of the $[LAST_SYNCHRONIZATION_VERSION] token before it runs.
 * The matching Int64 property describes that starting version.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class Artikel_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Artikel_TrackingResource()
            : base("Artikel_Tracking", "Artikel_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A new definition is built per get. As a mandatory, non-nillable Int64, it lines up with
        /// the bigint argument that CHANGETABLE takes.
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
                // Both the current version and the creation version are selected, so a caller can
                // see when the row was first tracked as well as when it last changed.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // The keys are copied under SYS_CHANGE_ names so TTable.* can carry its own
                // Mandant and Artikelnummer.
                query.Append("C.Mandant as SYS_CHANGE_Mandant, C.Artikelnummer as SYS_CHANGE_Artikelnummer, ");
                query.Append("TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKArtikel, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // The left join keeps deleted articles. They appear with operation 'D',
                // SYS_CHANGE_Artikelnummer filled in and every TTable column NULL.
                query.Append("Left JOIN KHKArtikel TTable ");
                query.Append("ON C.Mandant = TTable.Mandant and C.Artikelnummer = TTable.Artikelnummer ");
                return query.ToString();
            }
        }
    }
}
