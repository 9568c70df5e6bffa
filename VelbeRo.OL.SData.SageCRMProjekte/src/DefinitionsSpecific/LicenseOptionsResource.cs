/*
 * Declares the searchable SData resource "LicenseOptions". It allows neither POST nor PUT and has
 * no paging, and each row is keyed by the pair Mandant and OptionName. Each property getter builds
 * a new PropertyDefinition on every access, so changing a returned definition has no effect on the
 * resource.
 */
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsSpecific
{
    public class LicenseOptionsResource : AbstractSpecificResource
    {
        public LicenseOptionsResource()
            : base("LicenseOptions", "LicenseOptions", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = false;
            CanPageNext = false;
            CanPagePrevious = false;
        }

        /// <summary>
        /// Mandant is a read-only, non-nillable Int16 and forms the unique key with OptionName; it
        /// can be filtered and grouped on, but unlike in UserLicense it is not flagged as sortable.
        /// </summary>
        public PropertyDefinition Mandant
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true
                };
            }
        }

        /// <summary>
        /// OptionName is the second key part and is not postable, which matches CanPost being false
        /// for the whole resource.
        /// </summary>
        public PropertyDefinition OptionName
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "OptionName",
                    Type = BasicType.BasicStringType,
                    CanPost = false,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true
                };
            }
        }

        /// <summary>
        /// IsLicenseOptionValid and MaxUsers can't be set through PUT or POST, but both can be
        /// filtered and grouped on, so a search can select by validity or user count.
        /// </summary>
        public PropertyDefinition IsLicenseOptionValid
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "IsLicenseOptionValid",
                    Type = BasicType.BasicBooleanType,
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true
                };
            }
        }

        public PropertyDefinition MaxUsers
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "MaxUsers",
                    Type = BasicType.BasicInt32Type,
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true
                };
            }
        }
    }
}
