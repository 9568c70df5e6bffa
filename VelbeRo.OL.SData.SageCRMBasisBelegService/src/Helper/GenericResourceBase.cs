/*
 * Defines abstract base classes that carry the schema description of SData resources and services:
 * names, allowed HTTP operations, paging, sync and template flags. Four resource bases (generic,
 * generic tracking, service resource DTO, specific) repeat the same member set and differ mainly
 * in their default flags and marker interface. In each resource base, PluralName falls back to
 * Name and HasTemplate falls back to CanPost until set explicitly. AbstractServiceResourceDTO also
 * derives from DataContainer, so one object carries both the schema flags and the field data.
 */
using System;
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  /// <summary>
  /// Base for generic resources; the two-argument and three-argument constructors allow only GET
  /// and index paging by default.
  /// </summary>
  public abstract class AbstractGenericResource : IGenericResourceMarker
  {
    private bool? _hasTemplate;
    private string _pluralName;
    public bool CreateList { get; set; }
    public bool CanDelete { get; set; }
    public bool CanGet { get; set; }
    public bool CanPost { get; set; }
    public bool CanPut { get; set; }
    public bool CanSearch { get; set; }
    public bool CanPageIndex { get; set; }
    public bool CanPageNext { get; set; }
    public bool CanPagePrevious { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Returns Name whenever the stored plural is null or empty, so a resource built with
    /// pluralName null and Name "Kontokorrent" reports "Kontokorrent" as its plural.
    /// </summary>
    public string PluralName {
      get
      {
        if (String.IsNullOrEmpty(_pluralName))
        {
          return Name;
        }
        return _pluralName;
      }
      set
      {
        _pluralName = value;
      }
    }
    public bool SupportsETag { get; set; }
    public int SyncConflictPriority { get; set; }
    public BatchingMode BatchingMode { get; set; }
    /// <summary>
    /// Until a value is assigned, the template flag follows CanPost, so enabling CanPost later also
    /// turns it on; once assigned, for example to false, it stays false whatever CanPost becomes.
    /// </summary>
    public bool HasTemplate
    {
      get
      {
        if (_hasTemplate.HasValue)
        {
          return _hasTemplate.Value;
        }
        return CanPost;
      }
      set
      {
        _hasTemplate = value;
      }
    }
    public bool HasUuid { get; set; }
    public bool IsSyncSource { get; set; }
    public bool IsSyncTarget { get; set; }
    public string Documentation { get; set; }
    public string Path { get; set; }

    /// <summary>
    /// Leaves every flag at its default of false and Name null, unlike the named constructors,
    /// which turn on CanGet and CanPageIndex.
    /// </summary>
    protected AbstractGenericResource()
    {
    }

    protected AbstractGenericResource(string name, string pluralName) : this(name, pluralName, false)
    {
    }

    /// <summary>
    /// Every capability flag is set here, so a subclass only has to switch on what it adds, such as
    /// CanPost or CanPut.
    /// </summary>
    protected AbstractGenericResource(string name, string pluralName, bool createList)
    {
      CanDelete = false;
      CanGet = true;
      CanPost = false;
      CanPut = false;
      CanSearch = false;
      CanPageIndex = true;
      CanPageNext = false;
      CanPagePrevious = false;
      Name = name;
      PluralName = pluralName;
      CreateList = createList;
    }
  }
  /// <summary>
  /// Same member set as AbstractGenericResource but with the tracking marker interface and
  /// different default flags.
  /// </summary>
  public abstract class AbstractGenericResourceTracking : IGenericResourceTrackingMarker
  {
    private bool? _hasTemplate;
    private string _pluralName;
    public bool CreateList { get; set; }
    public bool CanDelete { get; set; }
    public bool CanGet { get; set; }
    public bool CanPost { get; set; }
    public bool CanPut { get; set; }
    public bool CanSearch { get; set; }
    public bool CanPageIndex { get; set; }
    public bool CanPageNext { get; set; }
    public bool CanPagePrevious { get; set; }
    public string Name { get; set; }
    public string PluralName {
      get
      {
        if (String.IsNullOrEmpty(_pluralName))
        {
          return Name;
        }
        return _pluralName;
      }
      set
      {
        _pluralName = value;
      }
    }
    public bool SupportsETag { get; set; }
    public int SyncConflictPriority { get; set; }
    public BatchingMode BatchingMode { get; set; }
    public bool HasTemplate
    {
      get
      {
        if (_hasTemplate.HasValue)
        {
          return _hasTemplate.Value;
        }
        return CanPost;
      }
      set
      {
        _hasTemplate = value;
      }
    }
    public bool HasUuid { get; set; }
    public bool IsSyncSource { get; set; }
    public bool IsSyncTarget { get; set; }
    public string Documentation { get; set; }
    public string Path { get; set; }

    protected AbstractGenericResourceTracking()
    {
    }

    protected AbstractGenericResourceTracking(string name, string pluralName)
      : this(name, pluralName, false)
    {
    }

    /// <summary>
    /// Unlike the plain generic resource, searching is on and index paging is off by default; GET
    /// is the only other operation enabled.
    /// </summary>
    protected AbstractGenericResourceTracking(string name, string pluralName, bool createList)
    {
      CanDelete = false;
      CanGet = true;
      CanPost = false;
      CanPut = false;
      CanSearch = true;
      CanPageIndex = false;
      CanPageNext = false;
      CanPagePrevious = false;
      Name = name;
      PluralName = pluralName;
      CreateList = createList;
    }
  }
  /// <summary>
  /// Services have no capability or paging flags; they describe request and response properties and
  /// an invocation mode instead.
  /// </summary>
  public abstract class AbstractService : IServiceMarker
  {
    public string Name { get; set; }
    public BatchingMode BatchingMode { get; set; }
    public bool HasTemplate { get; set; }
    public InvocationMode InvocationMode { get; set; }
    public PropertyDefinitionCollection RequestPropertyDefinitions { get; set; }
    public PropertyDefinitionCollection ResponsePropertyDefinitions { get; set; }
    public string Documentation { get; set; }
    public string Path { get; set; }

    protected AbstractService(string name)
    {
      Name = name;

      // Services typically only have a template.
      HasTemplate = true;
    }
  }
  /// <summary>
  /// Resource description that is also a DataContainer, so the same instance can hold the field
  /// values being sent or received.
  /// </summary>
  public abstract class AbstractServiceResourceDTO : DataContainer, IServiceResourceMarker
  {
    private bool? _hasTemplate;
    private string _pluralName;
    public bool CreateList { get; set; }
    public bool CanDelete { get; set; }
    public bool CanGet { get; set; }
    public bool CanPost { get; set; }
    public bool CanPut { get; set; }
    public bool CanSearch { get; set; }
    public bool CanPageIndex { get; set; }
    public bool CanPageNext { get; set; }
    public bool CanPagePrevious { get; set; }
    public string Name { get; set; }
    public string PluralName {
      get
      {
        if (String.IsNullOrEmpty(_pluralName))
        {
          return Name;
        }
        return _pluralName;
      }
      set
      {
        _pluralName = value;
      }
    }
    public bool SupportsETag { get; set; }
    public int SyncConflictPriority { get; set; }
    public BatchingMode BatchingMode { get; set; }
    /// <summary>
    /// Same fallback as in the other bases, written with the null-coalescing operator: the explicit
    /// value wins, otherwise CanPost.
    /// </summary>
    public bool HasTemplate
    {
      get
      {
        bool? flag = _hasTemplate;
        return flag ?? CanPost;
      }
      set
      {
        _hasTemplate = value;
      }
    }
    public bool HasUuid { get; set; }
    public bool IsSyncSource { get; set; }
    public bool IsSyncTarget { get; set; }
    public string Documentation { get; set; }
    public string Path { get; set; }

    protected AbstractServiceResourceDTO()
    {
    }

    /// <summary>
    /// Only wraps the given container; all capability flags stay false and Name stays null.
    /// </summary>
    protected AbstractServiceResourceDTO(IDataContainerElement dataContainer)
      : base(dataContainer)
    {
    }

    protected AbstractServiceResourceDTO(string name, string pluralName) 
      : this(name, pluralName, false)
    {
    }

    protected AbstractServiceResourceDTO(string name, string pluralName, bool createList)
    {
      CanDelete = false;
      CanGet = true;
      CanPost = false;
      CanPut = false;
      CanSearch = false;
      CanPageIndex = true;
      CanPageNext = false;
      CanPagePrevious = false;
      Name = name;
      PluralName = pluralName;
      CreateList = createList;
    }

    /// <summary>
    /// Applies the same defaults as the three-argument constructor while also passing the container
    /// to DataContainer.
    /// </summary>
    protected AbstractServiceResourceDTO(string name, string pluralName, bool createList, IDataContainerElement dataContainer)
      : base(dataContainer)
    {
      CanDelete = false;
      CanGet = true;
      CanPost = false;
      CanPut = false;
      CanSearch = false;
      CanPageIndex = true;
      CanPageNext = false;
      CanPagePrevious = false;
      Name = name;
      PluralName = pluralName;
      CreateList = createList;
    }
  }
  /// <summary>
  /// Has no parameterless constructor, so every subclass must supply a name and plural name.
  /// </summary>
  public abstract class AbstractSpecificResource : ISpecificResourceMarker
  {
    private bool? _hasTemplate;
    private string _pluralName;
    public bool CreateList { get; set; }
    public bool CanDelete { get; set; }
    public bool CanGet { get; set; }
    public bool CanPost { get; set; }
    public bool CanPut { get; set; }
    public bool CanSearch { get; set; }
    public bool CanPageIndex { get; set; }
    public bool CanPageNext { get; set; }
    public bool CanPagePrevious { get; set; }
    public string Name { get; set; }
    public string PluralName {
      get
      {
        if (String.IsNullOrEmpty(_pluralName))
        {
          return Name;
        }
        return _pluralName;
      }
      set
      {
        _pluralName = value;
      }
    }
    public bool SupportsETag { get; set; }
    public int SyncConflictPriority { get; set; }
    public BatchingMode BatchingMode { get; set; }
    public bool HasTemplate
    {
      get
      {
        if (_hasTemplate.HasValue)
        {
          return _hasTemplate.Value;
        }
        return CanPost;
      }
      set
      {
        _hasTemplate = value;
      }
    }
    public bool HasUuid { get; set; }
    public bool IsSyncSource { get; set; }
    public bool IsSyncTarget { get; set; }
    public string Documentation { get; set; }
    public string Path { get; set; }

    protected AbstractSpecificResource(string name, string pluralName)
      : this(name, pluralName, false)
    {
    }

    protected AbstractSpecificResource(string name, string pluralName, bool createList)
    {
      CanDelete = false;
      CanGet = true;
      CanPost = false;
      CanPut = false;
      CanSearch = false;
      CanPageIndex = true;
      CanPageNext = false;
      CanPagePrevious = false;
      Name = name;
      PluralName = pluralName;
      CreateList = createList;
    }
  }
}
