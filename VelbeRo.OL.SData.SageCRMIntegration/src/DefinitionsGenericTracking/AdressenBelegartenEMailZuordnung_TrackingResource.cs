/*
 * Lists the changes to KHKAdressenBelegartenEMailZuordnung since a client-given version, using SQL
 * Server change tracking, as a read-only SData resource. The query takes its start version from
 * the $[LAST_SYNCHRONIZATION_VERSION] placeholder, which carries the name of the
 * LAST_SYNCHRONIZATION_VERSION property. Each change row carries the operation, the versions, the
 * context and the changed row's key columns. It also carries the current table row, joined by
 * those keys.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
	using System;
	using System.Collections.Generic;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.Shared.Data;
	using System.Text;
	using Sagede.Shared.SData.Schema;
	using System.Linq;

	public class AdressenBelegartenEMailZuordnung_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
		public AdressenBelegartenEMailZuordnung_TrackingResource()
			: base("AdressenBelegartenEMailZuordnung_Tracking", "AdressenBelegartenEMailZuordnung_Tracking", true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}
		/// <summary>
		/// Int64 filter value whose name matches the placeholder in the query. It is declared as a
		/// mandatory, read-only unique key.
		/// </summary>
		public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "LAST_SYNCHRONIZATION_VERSION",
					Label = "LAST_SYNCHRONIZATION_VERSION",
					Type = BasicType.BasicInt64Type,
					IsReadOnly = true,
					IsMandatory = true,
					IsUniqueKey = true,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
					CanSort = true,
				};
			}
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
				// SYS_CHANGE_CONTEXT is binary, so it is cast to VARCHAR(128) and returned as
				// Context.
				Template.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, ");
				// The key columns are copied from the change table under SYS_CHANGE_ names, so a
				// deleted row still reports which Mandant, Adresse, TypBelegart and
				// Ansprechpartner it had.
				Template.Append(" C.Mandant as SYS_CHANGE_Mandant, C.Adresse as SYS_CHANGE_Adresse, C.TypBelegart as SYS_CHANGE_TypBelegart, ");
				Template.Append(" C.Ansprechpartner as SYS_CHANGE_Ansprechpartner, TTable.* ");
				// CHANGETABLE returns one entry per changed row with a version above the given
				// one. For example, with 120 as the last sync version, an update at version 125 is
				// listed and one at version 118 is not.
				Template.Append("from CHANGETABLE(CHANGES dbo.KHKAdressenBelegartenEMailZuordnung, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
				// LEFT JOIN keeps deletions. A row deleted at version 125 comes back with
				// SYS_CHANGE_OPERATION 'D' and all TTable columns null.
				Template.Append("Left JOIN KHKAdressenBelegartenEMailZuordnung TTable ");
				Template.Append("ON C.Mandant = TTable.Mandant and C.TypBelegart = TTable.TypBelegart and C.Adresse = TTable.Adresse ");
				Template.Append(" and C.Ansprechpartner = TTable.Ansprechpartner");
				return Template.ToString();
			}
		}
	}
}
