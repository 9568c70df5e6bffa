/*
 * Returns one row with the database's current change tracking version, the version of the last
 * committed tracked change. It is on the same scale as the value the tracking resources take in
 * place of $[LAST_SYNCHRONIZATION_VERSION].
 */
using System;
using System.ComponentModel.Composition;
using Sagede.Shared.Core;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using Sagede.Shared.Data.Common;
using VelbeRo.OL.SData.SolriNix.Helper;
using System.Text;
using Sagede.Shared.Data.Common.Filter;


namespace VelbeRo.OL.SData.SolriNix.Definitions
{
	public class Tracking_Current_VersionResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public Tracking_Current_VersionResource() :
			base("Tracking_Current_Version","Tracking_Current_Version",true)
		{
			// Unlike the other tracking resources here, POST and PUT are enabled, while the SQL
			// below only reads.
			this.CanPost = true;
			this.CanPut = true;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		

			


		#region IResourceDataSource Member	
		public Dictionary<String, VelbeRo.OL.SData.SolriNix.Helper.ParentToChildFields> ChildResourcesParentToChildFields
		{
			get	
			{
				Dictionary<String, VelbeRo.OL.SData.SolriNix.Helper.ParentToChildFields> Result = 
					new Dictionary<string, VelbeRo.OL.SData.SolriNix.Helper.ParentToChildFields>();
				
				

				return Result;
			}
		}

		public Boolean IsMandantInDependedTAN
		{
			get	
			{
				Boolean Result = false;
						

				return Result;
			}
		}

		public string ResourceDataSourceQueryOrTable
		{
			get
			{
				StringBuilder Result = new StringBuilder();

				// The function returns NULL when change tracking is not enabled for the database.
				Result.Append(@"SELECT CHANGE_TRACKING_CURRENT_VERSION() as Tracking_Current_Version");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
