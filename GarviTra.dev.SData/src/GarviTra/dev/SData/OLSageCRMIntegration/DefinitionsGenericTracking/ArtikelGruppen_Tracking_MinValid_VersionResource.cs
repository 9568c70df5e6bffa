/*
 * Returns the minimum valid change-tracking version of dbo.KHKArtikelGruppen as a single row with
 * one column, Tracking_MinValid_Version. A caller can compare it with its stored version before
 * reading the ArtikelGruppen tracking feed. The resource takes no version input and declares no
 * key property.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelGruppen_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelGruppen_Tracking_MinValid_VersionResource()
            : base("ArtikelGruppen_Tracking_MinValid_Version", "ArtikelGruppen_Tracking_MinValid_Version", true)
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
                // OBJECT_ID resolves the table name to the id that the function expects. For
                // example, a result of 250 against a stored version of 200 means changes between
                // 200 and 250 may be gone, so the rows have to be read in full again. The result
                // is NULL if tracking is off.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelGruppen')) as Tracking_MinValid_Version");
                return query.ToString();
            }
        }
    }
}
