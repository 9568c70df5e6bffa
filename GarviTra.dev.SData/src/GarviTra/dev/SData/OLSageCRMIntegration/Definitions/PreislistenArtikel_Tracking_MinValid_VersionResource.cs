/*
 * Describes a one-row resource that returns SQL Server's lowest retained change-tracking version
 * for dbo.KHKPreislistenArtikel as Tracking_MinValid_Version. A client whose saved sync version is
 * below it cannot get a complete change set from the PreislistenArtikel_Tracking query. The value
 * is NULL when the table is missing or not tracked.
 */
using System.Collections.Generic;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using System.Text;
using Sagede.Shared.SData.Schema;

namespace garvitra.dev.SData.OLSageCRMIntegration.Definitions
{

    public class PreislistenArtikel_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {

        public PreislistenArtikel_Tracking_MinValid_VersionResource()
            : base("PreislistenArtikel_Tracking_MinValid_Version", "PreislistenArtikel_Tracking_MinValid_Version", true)
        {

            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region IResourceDefinition Members

        /// <summary>
        /// Parent Child Resources.
        /// </summary>
        /// <value>Childresourcesparenttochildfields as a Dictionary`2&lt;String,ParentToChildFields&gt;.</value>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // Empty on every call, so there are no child resources.
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        #endregion

        #region IResourceDataSource Member

        /// <summary>
        /// Table or Query that should be returned by the resource
        /// </summary>
        /// <value>Resourcedatasourcequeryortable as a String.</value>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sqlslect = new StringBuilder();

                // This is complete T-SQL without a placeholder, and it returns exactly one row
                // with one column.
                sqlslect.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKPreislistenArtikel')) as Tracking_MinValid_Version");


                return sqlslect.ToString();
            }
        }

        #endregion

    }
}
