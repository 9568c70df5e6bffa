/*
 * Describes the KHKAdressenBelegartenKommunikation table as an SData resource that supports read,
 * search, paging, create, update and delete. Rows come from the subquery in
 * ResourceDataSourceQueryOrTable, which joins each row to its SQL Server change-tracking version.
 * The SYS_CHANGE_VERSION property exposes that version as a read-only Int32 column.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGeneric
{
	using System;
	using System.Collections.Generic;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.Shared.Data;
	using System.Text;
	using Sagede.Shared.SData.Schema;
	using System.Linq;

	public class AdressenBelegartenKommunikationResource : AbstractGenericResource
	{
		public AdressenBelegartenKommunikationResource()
			: base("AdressenBelegartenKommunikation", "AdressenBelegartenKommunikation", true)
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
		/// Read-only description of the computed column that the query aliases as
		/// SYS_CHANGE_VERSION.
		/// </summary>
		[VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes.QueryComputedColumnAttribute]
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
				Template.Append("(Select MTab.*, ");
				// CHANGETABLE with version 0 lists changes since version 0. ISNULL gives 0 to rows
				// that have no entry there, so unchanged rows still appear in the result.
				Template.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAdressenBelegartenKommunikation, 0) C ");
				// The lookup is correlated on Mandant, TypBelegart and Adresse only.
				Template.Append("where C.Mandant = MTab.Mandant and C.TypBelegart = MTab.TypBelegart and C.Adresse = MTab.Adresse),0) as SYS_CHANGE_VERSION ");
				Template.Append(" from KHKAdressenBelegartenKommunikation MTab )");

				return Template.ToString();
			}
		}
	}
}
