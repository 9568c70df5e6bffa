/*
 * Defines a read-only SData resource whose query returns a single row with the lowest
 * change-tracking version still available for KHKArtikelGruppen. A client holding an older
 * synchronization version can no longer get a full change list for article groups. The function
 * yields NULL when the table is not change-tracked.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class ArtikelGruppen_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelGruppen_Tracking_MinValid_VersionResource()
        : base("ArtikelGruppen_Tracking_MinValid_Version", "ArtikelGruppen_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// Each read yields a new, empty dictionary, so there are no child resources.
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
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelGruppen')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
    }
}
