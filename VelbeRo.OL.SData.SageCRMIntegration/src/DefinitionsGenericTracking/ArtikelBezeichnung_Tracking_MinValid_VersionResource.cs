/*
 * Defines a read-only SData resource returning one row with the lowest change-tracking version
 * still kept for KHKArtikelBezeichnung. A synchronization version below it is too old for the
 * article-description tracking query, because older change records have been cleaned up. The value
 * is NULL when the table is not tracked.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class ArtikelBezeichnung_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelBezeichnung_Tracking_MinValid_VersionResource()
        : base("ArtikelBezeichnung_Tracking_MinValid_Version", "ArtikelBezeichnung_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// No children: a new, empty dictionary on every read.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                var d = new System.Collections.Generic.Dictionary<string, ParentToChildFields>();
                return d;
            }

        }

        /// <summary>
        /// Fixed false for this resource.
        /// </summary>
        public bool IsMandantInDependedTan => false;

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelBezeichnung')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
    }
}
