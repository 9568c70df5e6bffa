/*
 * Reads changes to USysSecurityUser through SQL Server change tracking and exposes them as a
 * resource that can be searched and paged but not posted or put. ResourceDataSourceQueryOrTable
 * returns SQL holding a $[LAST_SYNCHRONIZATION_VERSION] token named like the Int64 property here.
 * The token isn't T-SQL, so a version number must replace it before the statement runs.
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
	public class GrundlagenMitarbeiterSageUser_TrackingResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public GrundlagenMitarbeiterSageUser_TrackingResource() :
			base("GrundlagenMitarbeiterSageUser_Tracking","GrundlagenMitarbeiterSageUser_Tracking",true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		
		/// <summary>
		/// Built anew on each get; it is Int64 and not nillable because change tracking versions
		/// are bigint values.
		/// </summary>
		public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
		{
			get
			{
				return new Sagede.Shared.SData.Schema.PropertyDefinition()
					{
                        Name = "LAST_SYNCHRONIZATION_VERSION",
                        Label = "LAST_SYNCHRONIZATION_VERSION",
						Type = BasicType.BasicInt64Type,						
						IsReadOnly = true, 
						IsMandatory = true, 
						IsUniqueKey = true, 
						CanGet = true,
						IsNillable = false,
						CanFilter = true,
						CanGroup = true,
						CanSort = true
					};
            }
		}	


		#region IResourceDataSource Member	
		/// <summary>
		/// A fresh empty dictionary on every get, so there are no child resources and edits to the
		/// result are not kept.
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

				// UserName is read from C, not only from TTable, because a deleted user has no row
				// left to join and every TTable column then comes back NULL.
				Result.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.UserName as SYS_CHANGE_UserName, TTable.* ");
				Result.Append(@"from CHANGETABLE(CHANGES USysSecurityUser, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
				// A left join keeps delete entries; an inner join would drop them.
				Result.Append(@"Left JOIN USysSecurityUser TTable ");
				Result.Append(@"ON C.UserName = TTable.UserName ");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
