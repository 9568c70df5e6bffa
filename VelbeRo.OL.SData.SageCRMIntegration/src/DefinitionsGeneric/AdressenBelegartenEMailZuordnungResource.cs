/*
 * Describes the KHKAdressenBelegartenEMailZuordnung table as an SData resource that clients can
 * read, search, page through, create, update and delete. Rows are read through the subquery in
 * ResourceDataSourceQueryOrTable. That subquery adds a SYS_CHANGE_VERSION column taken from SQL
 * Server change tracking, and the SYS_CHANGE_VERSION property declares that column as a read-only
 * Int32.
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
		/// Describes the column that the query below aliases as SYS_CHANGE_VERSION. CanPut and
		/// CanPost are false, so clients can only read it.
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
				// Passing 0 to CHANGETABLE asks for changes since version 0. ISNULL turns a
				// missing entry into 0, so a row with no tracked change reads 0, while a row last
				// changed at version 57 reads 57.
				Template.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAdressenBelegartenEMailZuordnung, 0) C ");
				// The lookup is correlated on Mandant, TypBelegart, Adresse and Ansprechpartner,
				// so each table row finds its own change entry.
				Template.Append("where C.Mandant = MTab.Mandant and C.TypBelegart = MTab.TypBelegart and C.Adresse = MTab.Adresse ");
				Template.Append("and C.Ansprechpartner = MTab.Ansprechpartner),0) as SYS_CHANGE_VERSION ");
				Template.Append(" from KHKAdressenBelegartenEMailZuordnung MTab )");

				return Template.ToString();
			}
		}
	}
}
