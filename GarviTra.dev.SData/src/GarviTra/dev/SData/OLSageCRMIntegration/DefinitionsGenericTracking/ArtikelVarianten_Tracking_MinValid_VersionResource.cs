/*
 * Reports as a single value, Tracking_MinValid_Version, the lowest change-tracking version still
 * valid for dbo.KHKArtikelVarianten. With no version input, it carries no
 * LAST_SYNCHRONIZATION_VERSION property and no token in its SQL.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelVarianten_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelVarianten_Tracking_MinValid_VersionResource()
            : base("ArtikelVarianten_Tracking_MinValid_Version", "ArtikelVarianten_Tracking_MinValid_Version", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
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
                // If the stored starting version is below this result, for example 30 against 55,
                // the change history has gaps and the variants have to be loaded in full again.
                // NULL comes back when tracking is disabled on the table.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelVarianten')) as Tracking_MinValid_Version");
                return query.ToString();
            }
        }
    }
}
