/*
 * Describes the KHKBankverbindungenL table as an SData resource that supports read, search,
 * paging, create and update. Mandant and Adresse are declared as unique-key properties. The
 * subquery in ResourceDataSourceQueryOrTable attaches each record's SQL Server change-tracking
 * version as SYS_CHANGE_VERSION, matched on ID and Mandant. A new PropertyDefinition is created on
 * every getter call.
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

	public class BankverbindungenLResource : AbstractGenericResource
	{
		/// <summary>
		/// CanDelete is left at the value set by the base constructor.
		/// </summary>
		public BankverbindungenLResource()
			: base("BankverbindungenL", "BankverbindungenL", true)
		{
			this.CanPost = true;
			this.CanPut = true;
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		/// <summary>
		/// Int16 key part. It is read-only, cannot be nil and is declared many-to-one.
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
		/// Int32 key part. CanPost lets a posted record supply its Adresse.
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
		/// Read-only Int32 description of the SYS_CHANGE_VERSION column that the query computes.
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
				Template.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKBankverbindungenL, 0) C ");
				// Matched on ID and Mandant. ISNULL yields 0 for a record that has no change since
				// version 0, so a record changed at version 42 reads 42 and an untouched one reads
				// 0.
				Template.Append("where C.ID = Bankv.ID and C.Mandant = Bankv.Mandant ),0) as SYS_CHANGE_VERSION ");
				Template.Append(" from KHKBankverbindungenL Bankv )");

				return Template.ToString();
			}
		}
	}
}
