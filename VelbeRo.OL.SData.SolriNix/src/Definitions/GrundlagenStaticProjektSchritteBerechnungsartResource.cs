/*
 * Serves a fixed list of five calculation types from constant SQL, with no table behind it, as a
 * resource that can be searched and paged but not posted or put. Unlike the tracking resources, it
 * derives from AbstractGenericResource and has no version token to fill in.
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
	public class GrundlagenStaticProjektSchritteBerechnungsartResource : VelbeRo.OL.SData.SolriNix.Helper.AbstractGenericResource,VelbeRo.OL.SData.SolriNix.Helper.IResourceDataSource
	{		

		public GrundlagenStaticProjektSchritteBerechnungsartResource() :
			base("GrundlagenStaticProjektSchritteBerechnungsart","GrundlagenStaticProjektSchritteBerechnungsart",true)
		{
			this.CanPost = false;
			this.CanPut = false;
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

				// Every branch casts its code to smallint so the Value column has one type; codes
				// run 0 to 4, so 2 pairs with 'Iststunden'.
				Result.Append(@"(Select cast(0 as smallint) as Value, 'Festpreis (Planstunden)' as Bezeichnung ");
				// UNION drops duplicate rows, which changes nothing while each code is distinct.
				Result.Append(@"union ");
				Result.Append(@"Select cast(1 as smallint) as Value, 'Festpreis (Sollstunden)' as Bezeichnung ");
				Result.Append(@"union ");
				Result.Append(@"Select cast(2 as smallint) as Value, 'Iststunden' as Bezeichnung ");
				Result.Append(@"union ");
				Result.Append(@"Select cast(3 as smallint) as Value, 'Keine Berechnung' as Bezeichnung ");
				Result.Append(@"union ");
				Result.Append(@"Select cast(4 as smallint) as Value, 'Garantie' as Bezeichnung ");
				// The parentheses enclose the whole UNION; a new code goes in as another union
				// branch before this closing one.
				Result.Append(@")");


				return Result.ToString();
			}
		}
		#endregion
	}
	
}
