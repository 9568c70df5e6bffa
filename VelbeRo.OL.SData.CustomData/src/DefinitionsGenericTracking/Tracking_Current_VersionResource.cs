using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;
using VelbeRo.OL.SData.CyneVo.Interface;

namespace VelbeRo.OL.SData.CustomData.DefinitionsGenericTracking
{
	/// <summary>
	/// Creates a resource to show a Datasource-ConnectionString  and the database current trackingversion.
	/// </summary>
	public class Tracking_Current_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
	    #region construction
	    /// <summary>
	    /// The resource name and the result column alias must both read Tracking_Current_Version.
	    /// </summary>
	    public Tracking_Current_VersionResource() : base("Tracking_Current_Version", "Tracking_Current_Version", true)
        {
			CanPost = true;
			CanPut = true;
			CanSearch = true;
			CanPageIndex = true;
			CanPageNext = true;
			CanPagePrevious = true;
        }
		#endregion

	    #region IResourceDataSource
	    /// <summary>
	    /// A new empty dictionary on every read: this resource has no child resources.
	    /// </summary>
	    public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields => new Dictionary<string, ParentToChildFields>{};

	    public bool IsMandantInDependentTan => false;

	    public string ResourceDataSourceQueryOrTable
	    {
	        get
	        {
	            var query = new StringBuilder();
	            // CHANGE_TRACKING_CURRENT_VERSION() gives one row with a single value, and that
	            // value is NULL while change tracking is off for the database.
	            query.Append("SELECT CHANGE_TRACKING_CURRENT_VERSION() as Tracking_Current_Version");
	            return query.ToString();
	        }
	    }
	    #endregion
	}
}
