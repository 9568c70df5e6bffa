/*
 * Describes a tracking resource with one column, Tracking_Current_Version, read from SQL Server's
 * CHANGE_TRACKING_CURRENT_VERSION(). That function returns the version number of the latest
 * committed change tracked in the database. The constructor registers the resource name and
 * enables its operations. The getters report no child resources and a fixed false flag.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.Attributes;



namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGenericTracking
{
    public class Tracking_Current_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {


        public Tracking_Current_VersionResource()
            : base("Tracking_Current_Version", "Tracking_Current_Version", true)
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
                // A new, empty dictionary is built on every read, so this resource declares no
                // child resources.
                Dictionary<string, ParentToChildFields> childResourcesParentToChildFields = new Dictionary<string, ParentToChildFields>();
                 return childResourcesParentToChildFields;
            }

        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sb = new StringBuilder();
// The query takes no version token and has no enclosing parentheses, unlike the per-table tracking
// queries, and it always yields exactly one row.
sb.Append("SELECT CHANGE_TRACKING_CURRENT_VERSION() as Tracking_Current_Version");

                return sb.ToString();
            }
        }
    }
}
