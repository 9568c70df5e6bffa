/*
 * Declares a search-only resource of users per Mandant, keyed by Mandant and UserName. Each user
 * carries description and email text, an administrator flag and an embedded collection of license
 * options. The class only describes schema and capabilities, with each getter returning a new
 * PropertyDefinition. Every scalar property here allows filtering, grouping and sorting.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;

using Sagede.OfficeLine.Wawi.Tools;

using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsSpecific
{
    /// <summary>
    /// Ausgabe der VELTEVIK-Benutzer. Beinhaltet den Namen, die Description und die Email.
    /// Zusätzlich werden die Lizenzoptionen zu jedem VELTEVIK-Benutzer eingebettet ausgegeben.
    /// </summary>
    public class UserLicenseResource : AbstractSpecificResource
    {
        /// <summary>
        /// Reading is the only operation; post and put are both turned off.
        /// </summary>
        public UserLicenseResource()
            : base("UserLicense", "UserLicense", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;

            CanPageIndex = false; // "not supported for Ressource: osSearch - enumeratorProvider is null" nach beenden des Sessionthreads.
            // Next and previous paging are disabled along with index paging.
            CanPageNext = false;
            CanPagePrevious = false;
        }

        /// <summary>
        /// First part of the composite key. Unlike in LicenseOptionsResource, it is also sortable.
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
                    CanGroup = true,
                    CanSort = true
                };
            }
        }

        /// <summary>
        /// Together with Mandant it forms the row key. It cannot be posted but is not flagged
        /// read-only.
        /// </summary>
        public PropertyDefinition UserName
        {
            get
            {
                return new PropertyDefinition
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

        public PropertyDefinition Description
        {
            get
            {
                // Optional and not a key, yet marked not nillable, so the schema allows no null
                // value for it.
                return new PropertyDefinition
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
                    CanSort = true
                };
            }

        }

        public PropertyDefinition EMail
        {
            get 
            {
                // Same flags as Description: optional, not a key and not nillable.
                return new PropertyDefinition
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
                    CanSort = true
                };
            }
        }

        public PropertyDefinition IsSysAdmin
        {
            get 
            {
                // Boolean administrator flag. It is optional in the schema but never null.
                return new PropertyDefinition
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
        /// The attribute and the Relationship setting below both say Embedded. Each states it
        /// separately, so keep them in step when the relationship changes.
        /// </summary>
        [RelationshipAttribute(Sagede.Shared.SData.Schema.Relationship.Embedded)]
        public PropertyDefinition LicenseOptions
        {
            get
            {
                // No Type is set. IsCollection and Embedded mark the value as a list of nested
                // entries delivered inside each user record.
                PropertyDefinition prop = new PropertyDefinition
                {
                    Name = "LicenseOptions",
                    Label = "LicenseOptions",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,

                    Relationship = Sagede.Shared.SData.Schema.Relationship.Embedded,
                    IsCollection = true
                };

                return prop;
            }
        }
    }
}
