/*
 * Returns a single row with the minimum valid change-tracking version of dbo.USysSecurityUser, as
 * Tracking_MinValid_Version. It is a read-only resource that pairs with
 * GrundlagenMitarbeiterSageUser_TrackingResource.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGenericTracking
{
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

        /// <summary>
        /// Kleinster noch gültiger Versionszähler (ist der letzte Synchronisationsstand älter, wird ein vollständiger Abgleich fällig).
        /// </summary>
    public class GrundlagenMitarbeiterSageUser_Tracking_MinValid_VersionResource  : AbstractGenericResourceTracking, IResourceDataSource
    { 
        public GrundlagenMitarbeiterSageUser_Tracking_MinValid_VersionResource() 
          : base("GrundlagenMitarbeiterSageUser_Tracking_MinValid_Version",  "GrundlagenMitarbeiterSageUser_Tracking_MinValid_Version", true)
        {
            // Post and Put are off; only the one-row result is read.
            CanPost = false;  
            CanPut = false;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields  
        {  
            get  
            {  
                return new Dictionary<string, ParentToChildFields>()  
                {  
                };  
            }  
        }  
        
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                // CHANGE_TRACKING_MIN_VALID_VERSION returns NULL when change tracking is not
                // enabled on the table. For example, a result of 500 against a last synchronised
                // version of 450 means the change log from 450 on is no longer complete.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.USysSecurityUser')) as Tracking_MinValid_Version");  
                return query.ToString();   
            }  
        }  
    }  
}
