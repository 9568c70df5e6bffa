/*
 * Fetches the minimum valid change-tracking version of dbo.KHKArtikel as a one-row result named
 * Tracking_MinValid_Version. It takes no input, so it declares no version property and no child
 * resources.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class Artikel_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Artikel_Tracking_MinValid_VersionResource()
            : base("Artikel_Tracking_MinValid_Version", "Artikel_Tracking_MinValid_Version", true)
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
                // A stored version below this result, say 10 against 18, means the Artikel
                // tracking feed can no longer be read from 10 and the articles need a full reload.
                // The result is NULL if the table is not tracked.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikel')) as Tracking_MinValid_Version");
                return query.ToString();
            }
        }
    }
}
