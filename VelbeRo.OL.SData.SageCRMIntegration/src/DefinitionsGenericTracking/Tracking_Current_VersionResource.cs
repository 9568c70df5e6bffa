/*
 * Defines a read-only SData resource whose query returns a single row with the database's current
 * change-tracking version, which is that of the last committed tracked change. A client can store
 * this number as the LAST_SYNCHRONIZATION_VERSION for its next call to the table tracking
 * resources. The value is NULL when change tracking is not enabled for the database.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Tracking_Current_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Tracking_Current_VersionResource()
        : base("Tracking_Current_Version", "Tracking_Current_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// Every read returns a new, empty dictionary, so there are no child resources.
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
                sb.Append("SELECT CHANGE_TRACKING_CURRENT_VERSION() as Tracking_Current_Version");
                return sb.ToString();
            }
        }
    }
}
