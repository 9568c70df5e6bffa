/*
 * Declares the shape of a LicenseOptions resource through property definitions only. The resource
 * is read-only and searchable, without paging, and its rows are keyed by Mandant and OptionName.
 * Each option reports IsLicenseOptionValid and MaxUsers. Unlike the generic resources, it supplies
 * no SQL query.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsSpecific
{
	using System;
	using VelbeRo.OL.SData.Shared;
	using Sagede.OfficeLine.Data.Entities.Main;
	using Sagede.Shared.Data;
	using Sagede.Shared.SData.Schema;
	public class LicenseOptionsResource : AbstractSpecificResource
	{
		public LicenseOptionsResource()
			: base("LicenseOptions", "LicenseOptions", true)
		{
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = true;

			// Paging is turned off, so the result is not served in pages.
			this.CanPageIndex = false;
			this.CanPageNext = false;
			this.CanPagePrevious = false;
		}

		/// <summary>
		/// Int16 key part, declared read-only and non-nillable.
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
				};
			}
		}

		/// <summary>
		/// String key part. Together with Mandant it identifies one option, and CanPost is false.
		/// </summary>
		public PropertyDefinition OptionName	
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "OptionName",
					Type = BasicType.BasicStringType,
					CanPost=false,
					IsMandatory = true,
					IsUniqueKey = true,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
				};
			}
		}

		/// <summary>
		/// Non-nillable Boolean that clients can only read.
		/// </summary>
		public PropertyDefinition IsLicenseOptionValid
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "IsLicenseOptionValid",
					Type = BasicType.BasicBooleanType,
					CanPut=false,
					CanPost=false,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
				};
			}
		}

		/// <summary>
		/// Int32 count, read-only to clients and non-nillable.
		/// </summary>
		public PropertyDefinition MaxUsers
		{
			get 
			{
				return new PropertyDefinition()
				{
					Name  = "MaxUsers",
					Type = BasicType.BasicInt32Type,
					CanPut=false,
					CanPost=false,
					CanGet = true,
					IsNillable = false,
					CanFilter = true,
					CanGroup = true,
				};
			}
		}
	}
}
