/*
 * Declares a read-only, searchable UserLicense resource without paging. Each user is keyed by
 * Mandant and UserName and carries Description, EMail and IsSysAdmin. A LicenseOptions collection
 * is attached through a one-to-many relationship, and that name equals the name given to
 * LicenseOptionsResource's base constructor. Each getter builds a new PropertyDefinition.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsSpecific
{
	using System;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.Shared.Data;
	using Sagede.Shared.SData.Schema;
	public class UserLicenseResource : AbstractSpecificResource
	{
		public UserLicenseResource()
			: base("UserLicense", "UserLicense", true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;

			// Paging is disabled, so results are not served in pages.
			this.CanPageIndex = false;
			this.CanPageNext = false;
			this.CanPagePrevious = false;
		}

		/// <summary>
		/// Int16 key part. It is read-only, cannot be nil, and can be filtered, grouped and sorted.
		/// </summary>
		public PropertyDefinition Mandant
		{
			get
			{
				return new PropertyDefinition()
				{
					Name = "Mandant",
					Type = BasicType.BasicInt16Type,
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

		/// <summary>
		/// String key part. Together with Mandant it identifies one user, and it cannot be posted.
		/// </summary>
		public PropertyDefinition UserName
		{
			get
			{
				return new PropertyDefinition()
				{
					Name = "UserName",
					Type = BasicType.BasicStringType,
					CanPost = false,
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

		/// <summary>
		/// Optional, non-unique string. It is declared non-nillable even though IsMandatory is
		/// false.
		/// </summary>
		public PropertyDefinition Description
		{
			get
			{
				return new PropertyDefinition()
				{
					Name = "Description",
					Type = BasicType.BasicStringType,
					CanPost = false,
					IsMandatory = false,
					IsUniqueKey = false,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
					CanSort = true,
				};
			}
		}

		public PropertyDefinition EMail
		{
			get
			{
				return new PropertyDefinition()
				{
					Name = "EMail",
					Type = BasicType.BasicStringType,
					CanPost = false,
					IsMandatory = false,
					IsUniqueKey = false,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
					CanSort = true,
				};
			}
		}

		/// <summary>
		/// Boolean flag that clients can read but not post.
		/// </summary>
		public PropertyDefinition IsSysAdmin
		{
			get
			{
				return new PropertyDefinition()
				{
					Name = "IsSysAdmin",
					Type = BasicType.BasicBooleanType,
					CanPost = false,
					IsMandatory = false,
					IsUniqueKey = false,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
					CanSort = true,
				};
			}
		}

		/// <summary>
		/// Both the attribute and the definition mark this property as one-to-many, and
		/// IsCollection declares it as a list. Clients can read it but cannot post or put it.
		/// </summary>
		[VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes.RelationshipAttribute(Relationship.OneToMany)]
		public PropertyDefinition LicenseOptions
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name = "LicenseOptions",
					Label = "LicenseOptions",
					CanPut=false,
					CanPost=false,
					CanGet = true,
					Relationship = Relationship.OneToMany,
					IsCollection = true,
				};
			}
		}
	}
}
