/*
 * Declares a set of settable SData resource settings: which operations the resource allows (get,
 * post, put, delete, search), paging directions, sync source and target roles, ETag, UUID and
 * template support, batching mode, names, documentation and path.
 */
using Sagede.Shared.SData.Schema;
namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  /// <summary>
  /// Has the same 20 members as the other three resource marker interfaces, but inherits from none
  /// of them, so a change here is not shared.
  /// </summary>
  public interface IGenericResourceMarker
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
