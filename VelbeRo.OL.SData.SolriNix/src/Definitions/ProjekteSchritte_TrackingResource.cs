/*
 * Reads changes to KHKProjekteSchritte through SQL Server change tracking as a resource that
 * allows search and paging but not POST or PUT. Rows are keyed by Mandant, Projektnummer and ID.
 * The SQL holds a $[LAST_SYNCHRONIZATION_VERSION] token that must be swapped for a version, typed
 * Int64 by the property here, before it can run.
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
	public class ProjekteSchritte_TrackingResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public ProjekteSchritte_TrackingResource() :
			base("ProjekteSchritte_Tracking","ProjekteSchritte_Tracking",true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		
		/// <summary>
		/// Created on each get; bigint-sized and never null.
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

				Result.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, ");
				// ID is bracketed as a quoted identifier. With Mandant and Projektnummer it is
				// read from C, so deletes, whose TTable columns are all NULL, still carry their
				// key.
				Result.Append(@" C.Projektnummer as SYS_CHANGE_Projektnummer, C.[ID] as SYS_CHANGE_ID, TTable.* ");
				Result.Append(@"from CHANGETABLE(CHANGES dbo.KHKProjekteSchritte, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
				Result.Append(@"Left JOIN KHKProjekteSchritte TTable ");
				// All three key columns must match; without the ID condition one change would join
				// to every row of its Projektnummer.
				Result.Append(@"ON C.Mandant = TTable.Mandant and C.Projektnummer = TTable.Projektnummer and C.[ID] = TTable.[ID]");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
