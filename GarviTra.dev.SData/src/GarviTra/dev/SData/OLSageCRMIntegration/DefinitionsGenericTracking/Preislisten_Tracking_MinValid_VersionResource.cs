/*
 * Returns the oldest change-tracking version SQL Server still holds for dbo.KHKPreislisten, as a
 * single value named Tracking_MinValid_Version. No starting version goes in, so it has no version
 * property and no token.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class Preislisten_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Preislisten_Tracking_MinValid_VersionResource()
            : base("Preislisten_Tracking_MinValid_Version", "Preislisten_Tracking_MinValid_Version", true)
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
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;;
            }
        }
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();
                // If a caller's stored version, say 7, is below the returned value, say 15,
                // changes between the two may be lost and the price lists must be read in full
                // again. The result is NULL when tracking is not enabled on the table.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKPreislisten')) as Tracking_MinValid_Version");
                return query.ToString();
            }
        }
    }
}
