/*
 * Records which property-definition settings a class property or parameter overrides, together
 * with the value of each. Every public setter stores its value in a private field and also marks
 * that setting's name as true in AttributePropertySet, so a reader can tell an explicit value from
 * a default. For example, CanGet = false leaves the getter returning false but turns the CanGet
 * entry to true. The constructor fills the dictionary first, and C# applies attribute named
 * arguments after the constructor, so the setters always find their keys.
 */
using System;
using System.Collections.Generic;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes
{
/// <summary>
/// A property or parameter can carry at most one instance of this attribute, and overriding members
/// do not inherit it.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
public class PropertyDefinitionOverrideDataresourcePartsAttribute : Attribute
{
    /// <summary>
    /// Maps each setting name to whether it was assigned. The property setter is private, but the
    /// dictionary itself can still be changed through the reference this getter returns.
    /// </summary>
    public IDictionary<string, bool> AttributePropertySet { get; private set; }

    /// <summary>
    /// Each backing field keeps its C# default (false, null or 0) until its setter runs, and the
    /// getters return it without consulting AttributePropertySet.
    /// </summary>
    private bool _canDelete;

    /// <summary>
    /// Assigning through the indexer overwrites the existing entry rather than adding a new one, so
    /// setting the same value twice leaves a single key holding true and the field holding the last
    /// value.
    /// </summary>
    public bool CanDelete
    {
        get { return _canDelete; }
        set { AttributePropertySet["CanDelete"] = true; _canDelete = value; }
    }

    private bool _canFilter;

    public bool CanFilter
    {
        get { return _canFilter; }
        set { AttributePropertySet["CanFilter"] = true; _canFilter = value; }
    }

    private bool _canGet;

    public bool CanGet
    {
        get { return _canGet; }
        set { AttributePropertySet["CanGet"] = true; _canGet = value; }
    }

    private bool _canGroup;

    public bool CanGroup
    {
        get { return _canGroup; }
        set { AttributePropertySet["CanGroup"] = true; _canGroup = value; }
    }

    private bool _canPost;

    public bool CanPost
    {
        get { return _canPost; }
        set { AttributePropertySet["CanPost"] = true; _canPost = value; }
    }

    private bool _canPut;

    public bool CanPut
    {
        get { return _canPut; }
        set { AttributePropertySet["CanPut"] = true; _canPut = value; }
    }

    private bool _canSort;

    public bool CanSort
    {
        get { return _canSort; }
        set { AttributePropertySet["CanSort"] = true; _canSort = value; }
    }

    /// <summary>
    /// String settings are marked as set even when they are assigned null, so a true entry does not
    /// mean the value is non-null.
    /// </summary>
    private string _copiedFrom;

    public string CopiedFrom
    {
        get { return _copiedFrom; }
        set { AttributePropertySet["CopiedFrom"] = true; _copiedFrom = value; }
    }

    private string _defaultValue;

    public string DefaultValue
    {
        get { return _defaultValue; }
        set { AttributePropertySet["DefaultValue"] = true; _defaultValue = value; }
    }

    private string _documentation;

    public string Documentation
    {
        get { return _documentation; }
        set { AttributePropertySet["Documentation"] = true; _documentation = value; }
    }

    /// <summary>
    /// Numeric settings follow the same rule. FractionDigits = 0 is flagged as set, while an
    /// untouched FractionDigits also reads 0 but stays unflagged.
    /// </summary>
    private int _fractionDigits;

    public int FractionDigits
    {
        get { return _fractionDigits; }
        set { AttributePropertySet["FractionDigits"] = true; _fractionDigits = value; }
    }

    private string _groupName;

    public string GroupName
    {
        get { return _groupName; }
        set { AttributePropertySet["GroupName"] = true; _groupName = value; }
    }

    private bool _isCollection;

    public bool IsCollection
    {
        get { return _isCollection; }
        set { AttributePropertySet["IsCollection"] = true; _isCollection = value; }
    }

    private bool _isDescriptor;

    public bool IsDescriptor
    {
        get { return _isDescriptor; }
        set { AttributePropertySet["IsDescriptor"] = true; _isDescriptor = value; }
    }

    private bool _isExtension;

    public bool IsExtension
    {
        get { return _isExtension; }
        set { AttributePropertySet["IsExtension"] = true; _isExtension = value; }
    }

    private bool _isGlobalId;

    public bool IsGlobalId
    {
        get { return _isGlobalId; }
        set { AttributePropertySet["IsGlobalId"] = true; _isGlobalId = value; }
    }

    private bool _isLocalized;

    public bool IsLocalized
    {
        get { return _isLocalized; }
        set { AttributePropertySet["IsLocalized"] = true; _isLocalized = value; }
    }

    private bool _isMandatory;

    public bool IsMandatory
    {
        get { return _isMandatory; }
        set { AttributePropertySet["IsMandatory"] = true; _isMandatory = value; }
    }

    private bool _isNillable;

    public bool IsNillable
    {
        get { return _isNillable; }
        set { AttributePropertySet["IsNillable"] = true; _isNillable = value; }
    }

    private bool _isReadOnly;

    public bool IsReadOnly
    {
        get { return _isReadOnly; }
        set { AttributePropertySet["IsReadOnly"] = true; _isReadOnly = value; }
    }

    private bool _isUniqueKey;

    public bool IsUniqueKey
    {
        get { return _isUniqueKey; }
        set { AttributePropertySet["IsUniqueKey"] = true; _isUniqueKey = value; }
    }

    private string _label;

    public string Label
    {
        get { return _label; }
        set { AttributePropertySet["Label"] = true; _label = value; }
    }

    private int _maxLength;

    public int MaxLength
    {
        get { return _maxLength; }
        set { AttributePropertySet["MaxLength"] = true; _maxLength = value; }
    }

    private int _minOccurs;

    public int MinOccurs
    {
        get { return _minOccurs; }
        set { AttributePropertySet["MinOccurs"] = true; _minOccurs = value; }
    }

    /// <summary>
    /// Assigning Name flags only the Name key; the stored string is independent of the member the
    /// attribute is attached to.
    /// </summary>
    private string _name;

    public string Name
    {
        get { return _name; }
        set { AttributePropertySet["Name"] = true; _name = value; }
    }

    private string _tags;

    public string Tags
    {
        get { return _tags; }
        set { AttributePropertySet["Tags"] = true; _tags = value; }
    }

    private int _totalDigits;

    public int TotalDigits
    {
        get { return _totalDigits; }
        set { AttributePropertySet["TotalDigits"] = true; _totalDigits = value; }
    }

    private bool _unsupported;

    public bool Unsupported
    {
        get { return _unsupported; }
        set { AttributePropertySet["Unsupported"] = true; _unsupported = value; }
    }


    /// <summary>
    /// Seeds one false entry for each setting name. Precedence, Relationship, Type and TypeName
    /// have keys here but no setter in this class, so they stay false unless a caller edits
    /// AttributePropertySet directly.
    /// </summary>
    public PropertyDefinitionOverrideDataresourcePartsAttribute()
    {
        AttributePropertySet = new Dictionary<string, bool>
        {
            {"CanDelete", false},
            {"CanFilter", false},
            {"CanGet", false},
            {"CanGroup", false},
            {"CanPost", false},
            {"CanPut", false},
            {"CanSort", false},
            {"CopiedFrom", false},
            {"DefaultValue", false},
            {"Documentation", false},
            {"FractionDigits", false},
            {"GroupName", false},
            {"IsCollection", false},
            {"IsDescriptor", false},
            {"IsExtension", false},
            {"IsGlobalId", false},
            {"IsLocalized", false},
            {"IsMandatory", false},
            {"IsNillable", false},
            {"IsReadOnly", false},
            {"IsUniqueKey", false},
            {"Label", false},
            {"MaxLength", false},
            {"MinOccurs", false},
            {"Name", false},
            {"Precedence", false },
            {"Relationship", false},
            {"Tags", false},
            {"TotalDigits", false},
            {"Type", false},
            {"TypeName", false},
            {"Unsupported", false}
        };
    }
}
}
