/*
 * Defines a read-only SData resource returning one row with the lowest change-tracking version
 * still valid for KHKAnsprechpartner. A client whose stored synchronization version is smaller
 * than this has lost change records for contacts and cannot rely on the Ansprechpartner tracking
 * query. NULL means the table is not tracked.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Ansprechpartner_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Ansprechpartner_Tracking_MinValid_VersionResource()
        : base("Ansprechpartner_Tracking_MinValid_Version", "Ansprechpartner_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// Each read builds an empty dictionary; the resource has no children.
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
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKAnsprechpartner')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
    }
}
