/*
 * Returns one row with the lowest change tracking version still kept for dbo.KHKMitarbeiter. A
 * stored synchronization version must not fall below this floor if Mitarbeiter_Tracking is to
 * return every change since it. Once the floor has passed the stored version, a full reload
 * replaces the incremental read.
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
	public class Mitarbeiter_Tracking_MinValid_VersionResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public Mitarbeiter_Tracking_MinValid_VersionResource() :
			base("Mitarbeiter_Tracking_MinValid_Version","Mitarbeiter_Tracking_MinValid_Version",true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		

			


		#region IResourceDataSource Member	
		/// <summary>
		/// Empty dictionary, created anew on each get.
		/// </summary>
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

				// OBJECT_ID turns the name into an object id; an unknown or untracked table makes
				// the result NULL.
				Result.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKMitarbeiter')) as Tracking_MinValid_Version");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
