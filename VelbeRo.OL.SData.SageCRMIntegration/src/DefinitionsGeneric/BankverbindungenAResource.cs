/*
 * Describes the KHKBankverbindungenA table as an SData resource that supports read, search,
 * paging, create and update. Mandant and Adresse are declared as the unique-key properties. The
 * query in ResourceDataSourceQueryOrTable adds a SYS_CHANGE_VERSION column from SQL Server change
 * tracking, matched on ID and Mandant. Each property getter builds a new PropertyDefinition on
 * every access.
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

	public class BankverbindungenAResource : AbstractGenericResource
	{
		/// <summary>
		/// CanDelete is not set here, so whatever value the base constructor leaves applies.
		/// </summary>
		public BankverbindungenAResource()
			: base("BankverbindungenA", "BankverbindungenA", true)
		{
			this.CanPost = true;
			this.CanPut = true;
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		/// <summary>
		/// Int16 part of the unique key. It is read-only and non-nillable, and it is declared
		/// many-to-one.
		/// </summary>
		public PropertyDefinition Mandant
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "Mandant",
					Type = BasicType.BasicInt16Type,
					IsReadOnly = true,
					IsMandatory = true,
					IsUniqueKey = true,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
					CanSort = true,
					Relationship = Relationship.ManyToOne,
				};
			}
		}
		/// <summary>
		/// Int32 part of the unique key. Unlike Mandant it has CanPost set, so a posted bank record
		/// can carry its Adresse.
		/// </summary>
		public PropertyDefinition Adresse
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "Adresse",
					Type = BasicType.BasicInt32Type,
					CanPost=true,
					IsMandatory = true,
					IsUniqueKey = true,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
					CanSort = true,
					Relationship = Relationship.ManyToOne,
				};
			}
		}
		/// <summary>
		/// Read-only Int32 description of the SYS_CHANGE_VERSION alias produced by the query below.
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
				Template.Append("(Select Bankv.*, ");
				Template.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKBankverbindungenA, 0) C ");
				// The change entry is matched on ID and Mandant. A record never changed since
				// version 0 reads 0 because of ISNULL.
				Template.Append("where C.ID = Bankv.ID and C.Mandant = Bankv.Mandant ),0) as SYS_CHANGE_VERSION ");
				Template.Append(" from KHKBankverbindungenA Bankv )");

				return Template.ToString();
			}
		}
	}
}
