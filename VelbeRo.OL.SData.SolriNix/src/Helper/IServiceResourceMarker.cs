/*
 * Declares the settable description of a service resource: list creation, permitted delete, get,
 * post, put and search, paging directions, batching, template and UUID support, sync roles and
 * conflict priority, ETag support, names, documentation and path.
 */
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper
{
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
}
