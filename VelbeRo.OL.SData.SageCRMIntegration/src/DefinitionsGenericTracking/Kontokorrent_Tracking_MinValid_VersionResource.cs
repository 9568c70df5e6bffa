/*
 * Defines a read-only SData resource returning one row with the lowest change-tracking version
 * still kept for KHKKontokorrent. A synchronization version below this cannot be used with the
 * Kontokorrent tracking query, because older change records are gone. The value is NULL when the
 * table is not tracked.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Kontokorrent_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Kontokorrent_Tracking_MinValid_VersionResource()
        : base("Kontokorrent_Tracking_MinValid_Version", "Kontokorrent_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// No child resources: each read gives a fresh, empty dictionary.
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
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKKontokorrent')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
    }
}
