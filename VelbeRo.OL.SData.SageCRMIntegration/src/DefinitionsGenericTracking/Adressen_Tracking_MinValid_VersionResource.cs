/*
 * Defines a read-only SData resource whose query returns a single row with the lowest
 * change-tracking version still kept for KHKAdressen. A synchronization version below this value
 * is too old for the Adressen tracking query, because older change records have been cleaned up.
 * The value is NULL if the table is not tracked.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Adressen_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Adressen_Tracking_MinValid_VersionResource()
        : base("Adressen_Tracking_MinValid_Version", "Adressen_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// No child resources: every read hands out a new, empty dictionary.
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
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKAdressen')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
    }
}
