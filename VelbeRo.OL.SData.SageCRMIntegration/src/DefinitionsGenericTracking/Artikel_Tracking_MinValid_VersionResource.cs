/*
 * Defines a read-only SData resource that returns one row with the lowest change-tracking version
 * still retained for KHKArtikel. Any stored synchronization version below this value misses
 * cleaned-up changes to articles. NULL is returned when change tracking is off for the table.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Artikel_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Artikel_Tracking_MinValid_VersionResource()
        : base("Artikel_Tracking_MinValid_Version", "Artikel_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// There are no child resources: a new, empty dictionary on each read.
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
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikel')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
    }
}
