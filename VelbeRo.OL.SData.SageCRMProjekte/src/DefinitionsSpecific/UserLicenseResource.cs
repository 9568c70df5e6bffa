/*
 * Declares the searchable SData resource "UserLicense", which gives per Mandant the user name,
 * description, e-mail and sysadmin flag. It allows neither POST nor PUT and has no paging. Mandant
 * and UserName together form the unique key, and every scalar property can be filtered, grouped
 * and sorted. LicenseOptions is a collection property with relationship MD. Each getter returns a
 * new PropertyDefinition on every access.
 */
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsSpecific
{
    public class UserLicenseResource : AbstractSpecificResource
    {
        public UserLicenseResource()
            : base("UserLicense", "UserLicense", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = false;
            CanPageNext = false;
            CanPagePrevious = false;
        }

        /// <summary>
        /// Read-only and mandatory; together with UserName it identifies one row.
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
                    CanSort = true
                };
            }
        }

        /// <summary>
        /// Description, EMail and IsSysAdmin are optional and not postable, but IsNillable is
        /// false, so they are still declared as never null.
        /// </summary>
        public PropertyDefinition Description
        {
            get
            {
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
                    CanSort = true
                };
            }
        }

        /// <summary>
        /// MD is set twice, once by the attribute and once in the definition's Relationship field,
        /// so changing only one of them leaves the two in disagreement. The definition has no Type
        /// because it is a collection, and unlike the scalar properties it is not flagged as
        /// filterable, groupable or sortable.
        /// </summary>
        [Relationship(Relationship.MD)]
        public PropertyDefinition LicenseOptions
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "LicenseOptions",
                    Label = "LicenseOptions",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Relationship = Relationship.MD,
                    IsCollection = true
                };
            }
        }
    }
}
