/*
 * Exposes a one-row resource holding CHANGE_TRACKING_MIN_VALID_VERSION for
 * VelbeRoDEVTestVELTEVIKCustomChildTracking. This is the oldest version from which that table's
 * changes can still be read. A stored synchronisation version below this value cannot be passed to
 * the table's change query without an error, so such a client has to reload the full data instead.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.Attributes;



namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGenericTracking
{
    public class VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {


        /// <summary>
        /// Clients address this resource as
        /// VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking_MinValid, without the _Version ending
        /// of the class name.
        /// </summary>
        public VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking_MinValid_VersionResource()
            : base("VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking_MinValid", "VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking_MinValid", true)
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
// SQL Server returns NULL here when the table does not exist or change tracking is not enabled on
// it.
sb.Append("(SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('VelbeRoDEVTestVELTEVIKCustomChildTracking')) as Tracking_MinValid_Version)");

                return sb.ToString();
            }
        }
    }
}
