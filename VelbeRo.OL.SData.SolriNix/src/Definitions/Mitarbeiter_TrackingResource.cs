/*
 * Reads changes to KHKMitarbeiter through SQL Server change tracking as a resource open to search
 * and paging but not to POST or PUT. Rows are keyed by Mandant and Nummer. The
 * $[LAST_SYNCHRONIZATION_VERSION] token in the SQL must become a version number, of the Int64 type
 * the property here declares, before execution.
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
	public class Mitarbeiter_TrackingResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public Mitarbeiter_TrackingResource() :
			base("Mitarbeiter_Tracking","Mitarbeiter_Tracking",true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		
		/// <summary>
		/// Declares the version input as Int64 so it can hold any bigint change tracking version.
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

				// Mandant and Nummer are read from C because deleted rows have no TTable match and
				// return NULL in all TTable columns.
				Result.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, C.Nummer as SYS_CHANGE_Nummer, TTable.* ");
				// Only changes with a version greater than the one passed in are returned; each
				// key shows up once, with its latest operation.
				Result.Append(@"from CHANGETABLE(CHANGES dbo.KHKMitarbeiter, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
				Result.Append(@"Left JOIN KHKMitarbeiter TTable ");
				Result.Append(@"ON C.Mandant = TTable.Mandant and C.Nummer = TTable.Nummer ");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
