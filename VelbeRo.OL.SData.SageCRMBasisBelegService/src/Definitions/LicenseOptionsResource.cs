/*
 * Defines the schema of a read-only, searchable resource that pairs a Mandant and an OptionName
 * with an IsLicenseOptionValid flag. The constructor turns off posting, putting and all paging but
 * leaves search on. Each property getter builds a PropertyDefinition that sets one field's type
 * and what clients may do with it.
 */
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class LicenseOptionsResource : AbstractSpecificResource
    {
        /// <summary>
        /// With index, next and previous paging all off, a search has no page navigation to offer.
        /// </summary>
        public LicenseOptionsResource() : base("LicenseOptions", "LicenseOptions", true)
        {
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = false;
            this.CanPageNext = false;
            this.CanPagePrevious = false;
        }
        
        /// <summary>
        /// Mandant and OptionName are both marked mandatory and unique key, so the two together
        /// identify one option entry. Every read builds a new definition object, so changing a
        /// returned instance does not affect later reads.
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
                    CanSort = true
                };
            }
        }
        
        public PropertyDefinition OptionName
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "OptionName",
                    Type = BasicType.BasicStringType,
                    CanPost = false,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true, 
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        
        /// <summary>
        /// This field is neither key nor mandatory. Put and post are both off, so clients can only
        /// get, filter, group and sort on it.
        /// </summary>
        public PropertyDefinition IsLicenseOptionValid
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "IsLicenseOptionValid",
                    Type = BasicType.BasicBooleanType,
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true, 
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
    }
}
