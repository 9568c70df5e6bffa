/*
 * Reads changes to KHKProjekteMitarbeiter through SQL Server change tracking as a searchable,
 * pageable resource without POST or PUT. Its key has three columns, Mandant, Projektnummer and
 * Mitarbeiternummer, and all are echoed from the change table. Before the SQL runs, the
 * $[LAST_SYNCHRONIZATION_VERSION] token must be replaced with an Int64 version, as the property
 * here declares.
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
	public class ProjekteMitarbeiter_TrackingResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public ProjekteMitarbeiter_TrackingResource() :
			base("ProjekteMitarbeiter_Tracking","ProjekteMitarbeiter_Tracking",true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		
		/// <summary>
		/// A new definition per get, non-nullable Int64.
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

				// The select list is split over two appends. The trailing ', ' here and the
				// leading space on the next piece keep the joined text valid.
				Result.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, ");
				// All three key columns come from C, since a deleted row leaves TTable.* NULL.
				Result.Append(@" C.Projektnummer as SYS_CHANGE_Projektnummer, C.Mitarbeiternummer as SYS_CHANGE_Mitarbeiternummer, TTable.* ");
				Result.Append(@"from CHANGETABLE(CHANGES dbo.KHKProjekteMitarbeiter, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
				Result.Append(@"Left JOIN KHKProjekteMitarbeiter TTable ");
				// Leaving out any of the three conditions would let one change match several rows,
				// such as every row sharing its Mandant and Projektnummer.
				Result.Append(@"ON C.Mandant = TTable.Mandant and C.Projektnummer = TTable.Projektnummer and C.Mitarbeiternummer = TTable.Mitarbeiternummer");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
