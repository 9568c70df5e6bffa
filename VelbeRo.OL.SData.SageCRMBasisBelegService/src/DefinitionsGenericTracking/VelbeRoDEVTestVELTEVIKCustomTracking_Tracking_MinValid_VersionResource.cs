/*
 * Exposes a one-row resource with CHANGE_TRACKING_MIN_VALID_VERSION for
 * VelbeRoDEVTestVELTEVIKCustomTracking, the oldest version whose changes are still retained. A
 * last synchronised version lower than this cannot be used with the table's change query, because
 * SQL Server rejects it. Such a client needs a full reload before it can follow changes again.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.Attributes;



namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGenericTracking
{
    public class VelbeRoDEVTestVELTEVIKCustomTracking_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {


        /// <summary>
        /// Registered with the full name ending in _Tracking_MinValid_Version, which matches the
        /// class name.
        /// </summary>
        public VelbeRoDEVTestVELTEVIKCustomTracking_Tracking_MinValid_VersionResource()
            : base("VelbeRoDEVTestVELTEVIKCustomTracking_Tracking_MinValid_Version", "VelbeRoDEVTestVELTEVIKCustomTracking_Tracking_MinValid_Version", true)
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
// The result is NULL if the table is missing or has change tracking disabled.
sb.Append("(SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('VelbeRoDEVTestVELTEVIKCustomTracking')) as Tracking_MinValid_Version)");

                return sb.ToString();
            }
        }
    }
}
