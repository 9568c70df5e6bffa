/*
 * Returns one value: SQL Server's minimum valid change-tracking version for
 * KHKAdressenBelegartenEMailZuordnung, as a read-only SData resource. A client whose last
 * synchronization version is below this value cannot rely on the change list from the tracking
 * resource. That client has to reload the full table instead.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
	using System.Collections.Generic;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.Shared.Data;
	using System.Text;
	using Sagede.Shared.SData.Schema;
	using System.Linq;

	public class AdressenBelegartenEMailZuordnung_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
		public AdressenBelegartenEMailZuordnung_Tracking_MinValid_VersionResource()
			: base("AdressenBelegartenEMailZuordnung_Tracking_MinValid_Version", "AdressenBelegartenEMailZuordnung_Tracking_MinValid_Version", true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
		{
			get 
			{
				return new Dictionary<string, ParentToChildFields>();
			}
		}

		public bool IsMandantInDependedTan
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
				var Template = new StringBuilder();
				// OBJECT_ID resolves the table name to its object id, and
				// CHANGE_TRACKING_MIN_VALID_VERSION reads the value for that id.
				Template.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKAdressenBelegartenEMailZuordnung')) as Tracking_MinValid_Version");
				return Template.ToString();
			}
		}
	}
}
