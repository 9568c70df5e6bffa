/*
 * Declares the contracts for describing custom SData resources. The first two interfaces have
 * identical property sets covering list creation, allowed HTTP verbs, search and paging support,
 * batching mode, templates and UUIDs, sync source or target roles with a conflict priority, and
 * naming, documentation and path. Keeping them as separate types lets a class implement one or the
 * other independently. IResourceDataSource supplies the query or table text a resource reads from.
 * It also supplies a string-keyed map of ParentToChildFields field-name lists.
 */
using System.Collections.Generic;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.CyneVo.Interface
{
    public interface IGenericCustomResourceMarker 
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
    /// Same members as IGenericCustomResourceMarker, so changes to one must be mirrored by hand in
    /// the other.
    /// </summary>
    public interface IGenericCustomResourceTrackingMarker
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

    public interface IResourceDataSource
    {
        /// <summary>
        /// Each entry maps a string key to a list of field names.
        /// </summary>
        Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields { get; }
        string ResourceDataSourceQueryOrTable { get; }
    }
}
