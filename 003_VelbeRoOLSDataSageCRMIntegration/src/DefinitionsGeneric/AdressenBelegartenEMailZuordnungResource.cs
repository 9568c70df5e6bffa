namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGeneric
{
	using System;
	using System.Collections.Generic;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Devices.Main.DevicesRecordSets;
	using Sagede.Shared.ServiceModel.Data;
	using Sagede.Shared.Core.Contracts;
	using Sagede.Shared.Core.Configurations;
	using Sagede.OfficeLine.Data.Service.SDataRecordSets;
	using Sagede.Shared.Core.Service.Main;
	using Sagede.Shared.Data.Provider.MsSql.Enumerator;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.OfficeLine.Data.Main.Constants;
	using Sagede.Shared.Data;
	using Sagede.Shared.Data.Columns;
	using Sagede.Shared.Data.Conditions;
	using Sagede.Shared.Data.Queries;
	using Sagede.Shared.Data.Stores;
	using System.Text;
	using Sagede.Shared.SData.Context;
	using Sagede.Shared.SData.Contracts;
	using Sagede.Shared.SData.Interfaces;
	using Sagede.Shared.SData.Schema;
	using Sagede.Shared.SData.Service;
	using Sagede.Shared.SData.Service.Query;
	using Sagede.Shared.SData.Service.Schema;
	using Sagede.Shared.SData.Utils;
	using System.Linq;

	/// <summary>
	/// Writable resource for the table that assigns contact email addresses to document types; it
	/// can be created, updated, deleted and paged.
	/// </summary>
	public class AdressenBelegartenEMailZuordnungResource : AbstractGenericResource
	{
		public AdressenBelegartenEMailZuordnungResource()
			: base("AdressenBelegartenEMailZuordnung", "AdressenBelegartenEMailZuordnung", true)
		{
			this.CanPost = true;
			this.CanPut = true;
			this.CanDelete = true;
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}
		/// <summary>
		/// This value is computed in the data source query below and has no table column of its
		/// own, so it can only be read.
		/// </summary>
		[VelbeRo.OL.SData.Shared.Attributes.QueryComputedColumnAttribute]
		public PropertyDefinition SYS_CHANGE_VERSION
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "SYS_CHANGE_VERSION",
					Label = "SYS_CHANGE_VERSION",
					CanPut=false,
					CanPost=false,
					CanGet = true,
					Type = BasicType.BasicInt32Type,
					TypeName=BasicType.BasicInt32Type.Name,
					IsReadOnly=true,
				};
			}
		}
		
		/// <summary>
		/// An empty map means this resource defines no child resources.
		/// </summary>
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
		{
			get 
			{
				return new Dictionary<string, ParentToChildFields>();
			}
		}

		public bool IsMandantInDependentTan
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// The whole source is wrapped in parentheses so it can be used as a derived table.
		/// </summary>
		public string ResourceDataSourceQueryOrTable
		{
			get
			{
				var Template = new StringBuilder();
				Template.Append("(Select MTab.*, ");
				// CHANGETABLE from version 0 lists every tracked row. ISNULL gives 0 for rows with
				// no tracked change, so 0 means "no change recorded".
				Template.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAdressenBelegartenEMailZuordnung, 0) C ");
				// The subquery joins on all four key columns: Mandant, TypBelegart, Adresse and
				// Ansprechpartner. Dropping one could match several change rows and fail the
				// scalar subquery.
				Template.Append("where C.Mandant = MTab.Mandant and C.TypBelegart = MTab.TypBelegart and C.Adresse = MTab.Adresse ");
				Template.Append("and C.Ansprechpartner = MTab.Ansprechpartner),0) as SYS_CHANGE_VERSION ");
				Template.Append(" from KHKAdressenBelegartenEMailZuordnung MTab )");

				return Template.ToString();
			}
		}
	}
}
