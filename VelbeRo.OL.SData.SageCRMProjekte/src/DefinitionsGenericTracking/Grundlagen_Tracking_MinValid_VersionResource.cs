/*
 * Returns one row holding the minimum valid change-tracking version of dbo.KHKGruppen, as
 * Tracking_MinValid_Version. It is the counterpart of Grundlagen_TrackingResource for checking
 * whether a stored synchronisation version is still usable.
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
    public class Grundlagen_Tracking_MinValid_VersionResource  : AbstractGenericResourceTracking, IResourceDataSource
    { 
        public Grundlagen_Tracking_MinValid_VersionResource() 
          : base("Grundlagen_Tracking_MinValid_Version",  "Grundlagen_Tracking_MinValid_Version", true)
        {
            // Capabilities match Grundlagen_TrackingResource, with Post and Put on.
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
                // The column alias Tracking_MinValid_Version is the same as in the user variant,
                // so both results are read the same way. The value is NULL if KHKGruppen has no
                // change tracking.
                query.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKGruppen')) as Tracking_MinValid_Version");  
                return query.ToString();   
            }  
        }  
    }  
}
