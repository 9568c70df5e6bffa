/*
 * Describes a search-only resource that lists license options per Mandant. Each entry is keyed by
 * Mandant together with OptionName and carries a validity flag and a user limit. The class only
 * declares capability flags and property schemas. Every getter builds a new PropertyDefinition on
 * each call, so edits to a returned object are not seen by later calls.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;

using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsSpecific
{
    /// <summary>
    /// Abfrage der Lizenzoptionen- und -limits.
    /// - Der zugehörige Mandant wird zurückgeliefert.
    /// - IsLicenseOptionValid gibt an, ob die Option gültig ist.
    /// - MaxUsers spiegelt das Gesamtlimit wider.
    /// </summary>
    public class LicenseOptionsResource : AbstractSpecificResource
    {
        /// <summary>
        /// Only searching is enabled; creating and updating entries are switched off.
        /// </summary>
        public LicenseOptionsResource()
            : base("LicenseOptions", "LicenseOptions", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
          
            CanPageIndex = false; // "not supported for Ressource: osSearch - enumeratorProvider is null" nach beenden des Sessionthreads.
            // Next and previous paging are off together with index paging, for the same reason.
            CanPageNext = false;
            CanPagePrevious = false;
        }

        /// <summary>
        /// Int16, read-only and one of the two unique-key properties. Together with OptionName it
        /// identifies an entry.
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
        /// Second key part. Posting is off, but unlike Mandant it is not marked read-only.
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

        public PropertyDefinition IsLicenseOptionValid
        {
            get 
            {
                // Neither put nor post is allowed. Because it is not nillable, each entry reports
                // true or false.
                PropertyDefinition prop = new PropertyDefinition
                {
                    Name = "IsLicenseOptionValid",
                    Type = BasicType.BasicBooleanType,
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,

                };

                return prop;
            }

        }

        public PropertyDefinition MaxUsers
        {
            get
            {
                // Int32, not part of the key and not nillable, so every entry carries a number; no
                // range is enforced here.
                PropertyDefinition prop = new PropertyDefinition
                {
                    Name = "MaxUsers",
                    Type = BasicType.BasicInt32Type,
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,

                };

                return prop;
            }

        }
    }
}
