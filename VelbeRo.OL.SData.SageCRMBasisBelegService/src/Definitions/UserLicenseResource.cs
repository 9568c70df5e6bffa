/*
 * Defines the schema of a searchable, non-writable user resource keyed by Mandant and UserName,
 * with three optional descriptive fields and a nested LicenseOptions collection. The constructor
 * turns off posting, putting and all paging but allows search. Every property getter returns a
 * newly built PropertyDefinition, so the schema stays as written here whatever a caller does to a
 * returned object.
 */
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class UserLicenseResource : AbstractSpecificResource
    {
        /// <summary>
        /// The same flag set as the license options resource: only search is enabled, with no
        /// writes and no paging.
        /// </summary>
        public UserLicenseResource() : base("UserLicense", "UserLicense", true)
        {
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = false;
            this.CanPageNext = false;
            this.CanPagePrevious = false;
        }
        
        /// <summary>
        /// This first half of the composite key is read-only, mandatory and unique key, and is
        /// typed as a 16-bit integer.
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
        
        /// <summary>
        /// This second key part is not read-only as Mandant is, but post is off. Together with
        /// Mandant it identifies one user entry.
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
                    CanSort = true
                };
            }
        }
        
        /// <summary>
        /// Description, EMail and IsSysAdmin share the same flags: optional, not part of the key,
        /// post off, and declared not nillable. They can be filtered, grouped and sorted like the
        /// key fields.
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
                    CanSort = true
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
                    CanSort = true
                };
            }
        }
        
        /// <summary>
        /// This is the only boolean field on the user. Like the text fields, it cannot be set by
        /// post.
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
                    CanSort = true
                };
            }
        }
        
        /// <summary>
        /// The children relationship is declared twice, once in the attribute and once in the
        /// definition's Relationship value, and both must say Children. Unlike the scalar fields,
        /// this one has no Type and no filter, group or sort flags. IsCollection marks it as a list
        /// of entries rather than a single value.
        /// </summary>
        [Relationship(Sagede.Shared.SData.Schema.Relationship.Children)]
        public PropertyDefinition LicenseOptions
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LicenseOptions",
                    Label = "LicenseOptions",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Relationship = Sagede.Shared.SData.Schema.Relationship.Children,
                    IsCollection = true
                };
            }
        }
    }
}
