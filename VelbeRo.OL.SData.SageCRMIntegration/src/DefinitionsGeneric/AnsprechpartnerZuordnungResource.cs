/*
 * Describes the KHKAnsprechpartnerZuordnung table as an SData resource that supports read, search,
 * paging, create, update and delete. Its rows are read through a subquery aliased AnspZu. That
 * subquery adds each row's SQL Server change-tracking version, and the SYS_CHANGE_VERSION property
 * exposes the version as a read-only column.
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

	public class AnsprechpartnerZuordnungResource : AbstractGenericResource
	{
		public AnsprechpartnerZuordnungResource()
			: base("AnsprechpartnerZuordnung", "AnsprechpartnerZuordnung", true)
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
		/// Matches the SYS_CHANGE_VERSION alias in the query. The property cannot be posted or put.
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
				Template.Append("(Select AnspZu.*, ");
				// A row with no change-tracking entry since version 0 reads 0 through ISNULL.
				Template.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAnsprechpartnerZuordnung, 0) C ");
				// Correlated on Mandant, Typ and Adresse, so each assignment row picks up its own
				// version.
				Template.Append("where C.Mandant = AnspZu.Mandant and C.Typ = AnspZu.Typ and C.Adresse = AnspZu.Adresse),0) as SYS_CHANGE_VERSION ");
				Template.Append(" from KHKAnsprechpartnerZuordnung AnspZu )");

				return Template.ToString();
			}
		}
	}
}
