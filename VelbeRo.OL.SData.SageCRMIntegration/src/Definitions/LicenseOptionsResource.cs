/*
 * Describes a read-only, searchable list resource keyed by the pair Mandant and OptionName, with a
 * boolean validity flag for each option. The constructor fixes which operations the resource
 * allows. Each property getter builds a fresh PropertyDefinition on every read.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.Definitions
{
using System;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

public class LicenseOptionsResource : AbstractSpecificResource
{
    /// <summary>
    /// Posting and updating are switched off and all three paging modes are disabled, which leaves
    /// search as the only capability this constructor turns on.
    /// </summary>
    public LicenseOptionsResource()
        : base("LicenseOptions", "LicenseOptions", createList: true)
    {
        CanPost = false;
        CanPut = false;
        CanSearch = true;
        CanPageIndex = false;
        CanPageNext = false;
        CanPagePrevious = false;
    }

    public PropertyDefinition Mandant => new PropertyDefinition { Name = nameof(Mandant), Type = BasicType.BasicInt16Type, IsReadOnly = true, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    public PropertyDefinition OptionName => new PropertyDefinition { Name = $"{nameof(OptionName)}", Type = BasicType.BasicStringType, CanPost = false, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };
    public PropertyDefinition IsLicenseOptionValid => new PropertyDefinition { Name = $"{nameof(IsLicenseOptionValid)}", Type = BasicType.BasicBooleanType, CanPut = false, CanPost = false, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true };

    }
}
