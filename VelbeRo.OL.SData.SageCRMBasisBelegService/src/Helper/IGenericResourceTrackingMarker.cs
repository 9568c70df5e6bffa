/*
 * Declares the same settable resource settings as IGenericResourceMarker: operation flags, paging
 * flags, sync roles with a conflict priority, ETag, UUID and template support, batching mode,
 * singular and plural names, documentation and path.
 */
using Sagede.Shared.SData.Schema;
namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  /// <summary>
  /// Stands alone, not derived from the other marker interfaces, so a member added here must also
  /// be added to them.
  /// </summary>
  public interface IGenericResourceTrackingMarker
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
