/*
 * Reads changes to KHKProjekteZeiterfassung through SQL Server change tracking as a searchable,
 * pageable resource with POST and PUT switched off. The key is Mandant plus ID. Before the
 * statement is run, the $[LAST_SYNCHRONIZATION_VERSION] token in the SQL must be replaced with a
 * version, an Int64 as the property here declares.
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
	public class ProjekteZeiterfassung_TrackingResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResourceTracking,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public ProjekteZeiterfassung_TrackingResource() :
			base("ProjekteZeiterfassung_Tracking","ProjekteZeiterfassung_Tracking",true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;		
			
			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;		
		
		}

		
		
		/// <summary>
		/// New definition on every get; a non-nullable Int64 for the bigint version.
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
				// Mandant and ID come from C because a deleted entry has no TTable row and every
				// TTable column is NULL.
				Result.Append(@" C.[ID] as SYS_CHANGE_ID, TTable.* ");
				// Each changed key appears once, with its latest operation, for versions above the
				// one given.
				Result.Append(@"from CHANGETABLE(CHANGES dbo.KHKProjekteZeiterfassung, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
				Result.Append(@"Left JOIN KHKProjekteZeiterfassung TTable ");
				// Both key columns are needed; matching on Mandant alone would pair each change
				// with every entry of that Mandant.
				Result.Append(@"ON C.Mandant = TTable.Mandant and C.[ID] = TTable.[ID]");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
