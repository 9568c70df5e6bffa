/*
 * Describes a one-row SData resource reporting the lowest change-tracking version SQL Server still
 * retains for KHKGruppen. A caller can compare the last synchronization version it used for
 * Grundlagen_Tracking with this value. A version below it can no longer be used with CHANGETABLE,
 * so the data has to be read in full again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using VelbeRo.OL.SData.SolriNix.Helper;

using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class Grundlagen_Tracking_MinValid_VersionResource 
        : AbstractGenericResourceTracking , IResourceDataSource
    {
        #region Constructor

        public Grundlagen_Tracking_MinValid_VersionResource()
            : base("Grundlagen_Tracking_MinValid_Version", "Grundlagen_Tracking_MinValid_Version" , true)
        {
            this.CanPost = true;
            this.CanPut = true;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;
        }

        #endregion

        #region Public Members

        #region ChildResources

        /// <summary>
        /// Child resource navigation mapping.
        /// Kind of navigation to child resource needs to declare a parent to child relation
        /// base on a static jump within all childresources out of this property
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return
                    new Dictionary<string, ParentToChildFields>();
            }
        }
        
        #endregion

        #region Datasource

        /// <summary>
        /// This false reaches SimpleResourceDatasource through
        /// GenericResourceFactory.ResourceDataSource.
        /// </summary>
        public bool IsMandantInDependedTAN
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
                StringBuilder query = new StringBuilder();

                // The function returns NULL when change tracking is not enabled on the table, so
                // Tracking_MinValid_Version can come back empty.
                query.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKGruppen')) as Tracking_MinValid_Version");

                return query.ToString();
            }
        }
        #endregion

        #endregion
    }
}
