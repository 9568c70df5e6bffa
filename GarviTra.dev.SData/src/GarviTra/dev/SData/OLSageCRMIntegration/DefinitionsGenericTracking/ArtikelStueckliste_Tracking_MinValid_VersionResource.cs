/*
 * Queries the oldest change version SQL Server still retains for dbo.KHKArtikelStueckliste and
 * returns it as Tracking_MinValid_Version in a single row. It has no input, no key property and no
 * child resources.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelStueckliste_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelStueckliste_Tracking_MinValid_VersionResource()
            : base("ArtikelStueckliste_Tracking_MinValid_Version", "ArtikelStueckliste_Tracking_MinValid_Version", true)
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
                // If this value exceeds the version a caller last read, for instance 90 against
                // 75, part of the change history is no longer available and the feed cannot be
                // read from 75. The result is NULL when the table is not tracked.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelStueckliste')) as Tracking_MinValid_Version");
                return query.ToString();
            }
        }
    }
}
