using System.Collections.Generic;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.Shared
{
    /// <summary>
    /// Resource description for the separately defined resources built by SpecificResourceFactory.
    /// </summary>
    public interface ISpecificResourceMarker
    {
        bool CreateList { get; set; }
        bool CanDelete { get; set; }
        bool CanGet { get; set; }
        bool CanPost { get; set; }
        bool CanPut { get; set; }
        bool CanSearch { get; set; }
        bool CanPageIndex { get; set; }
        bool CanPageNext { get; set; }
        bool CanPagePrevious { get; set; }
        BatchingMode BatchingMode { get; set; }
        bool HasTemplate { get; set; }
        bool HasUuid { get; set; }
        bool IsSyncSource { get; set; }
        bool IsSyncTarget { get; set; }
        string Name { get; set; }
        string PluralName { get; set; }
        bool SupportsETag { get; set; }
        int SyncConflictPriority { get; set; }
        string Documentation { get; set; }
        string Path { get; set; }
    }

    /// <summary>
    /// Resource description for resources served through the service resource endpoint.
    /// </summary>
    public interface IServiceResourceMarker
    {
        bool CreateList { get; set; }
        bool CanDelete { get; set; }
        bool CanGet { get; set; }
        bool CanPost { get; set; }
        bool CanPut { get; set; }
        bool CanSearch { get; set; }
        bool CanPageIndex { get; set; }
        bool CanPageNext { get; set; }
        bool CanPagePrevious { get; set; }
        BatchingMode BatchingMode { get; set; }
        bool HasTemplate { get; set; }
        bool HasUuid { get; set; }
        bool IsSyncSource { get; set; }
        bool IsSyncTarget { get; set; }
        string Name { get; set; }
        string PluralName { get; set; }
        bool SupportsETag { get; set; }
        int SyncConflictPriority { get; set; }
        string Documentation { get; set; }
        string Path { get; set; }
    }

    /// <summary>
    /// Service description: invocation mode and separate request and response property definitions.
    /// </summary>
    public interface IServiceMarker
    {
        BatchingMode BatchingMode { get; set; }
        bool HasTemplate { get; set; }
        InvocationMode InvocationMode { get; set; }
        PropertyDefinitionCollection RequestPropertyDefinitions { get; set; }
        PropertyDefinitionCollection ResponsePropertyDefinitions { get; set; }
        string Name { get; set; }
        string Documentation { get; set; }
        string Path { get; set; }
    }

    /// <summary>
    /// Where a generic resource's rows come from; the factories read these members by name.
    /// </summary>
    public interface IGenericResourceDeclaration : IResourceDataSource
    {
        bool IsMandantInDependentTan { get; }
    }
}
