/*
 * Describes a read-only, searchable list resource for users, keyed by Mandant plus UserName, with
 * descriptive fields and a collection link to license options. As in LicenseOptionsResource, the
 * constructor disables writes and paging. Every property getter returns a newly built
 * PropertyDefinition, so a change made to a returned instance is lost on the next read.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.Definitions
{
using System;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;

public class UserLicenseResource : AbstractSpecificResource
{ 
    public UserLicenseResource()
        : base("UserLicense", "UserLicense", createList: true)
    {
        CanPost = false;
        CanPut = false;
        CanSearch = true;
        CanPageIndex = false;
        CanPageNext = false;
        CanPagePrevious = false;
    }

    /// <summary>
    /// Mandant and UserName are both marked as unique keys, so a row is identified by the two
    /// together; Mandant alone is also read-only.
    /// </summary>
    public PropertyDefinition Mandant => new PropertyDefinition { Name = $"{nameof(Mandant)}", Type = BasicType.BasicInt16Type, IsReadOnly = true, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    public PropertyDefinition UserName => new PropertyDefinition { Name = $"{nameof(UserName)}", Type = BasicType.BasicStringType, CanPost = false, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    public PropertyDefinition Description => new PropertyDefinition { Name = $"{nameof(Description)}", Type = BasicType.BasicStringType, CanPost = false, IsMandatory = false, IsUniqueKey = false, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    public PropertyDefinition EMail => new PropertyDefinition { Name = $"{nameof(EMail)}", Type = BasicType.BasicStringType, CanPost = false, IsMandatory = false, IsUniqueKey = false, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    public PropertyDefinition IsSysAdmin => new PropertyDefinition { Name = $"{nameof(IsSysAdmin)}", Type = BasicType.BasicBooleanType, CanPost = false, IsMandatory = false, IsUniqueKey = false, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    /// <summary>
    /// The link is declared twice, once by the attribute and once by the Relationship field, and it
    /// sets no Type; IsCollection marks it as holding many license options for each user.
    /// </summary>
    [Relationship(Relationship.LinkTo)] 
    public PropertyDefinition LicenseOptions => new PropertyDefinition { Name = $"{nameof(LicenseOptions)}", Label = "LicenseOptions", CanPut = false, CanPost = false, CanGet = true, Relationship = Relationship.LinkTo, IsCollection = true };
}

}
