/*
 * Declares, for service resources, the same 20 settable members as the other resource marker
 * interfaces: operation and paging flags, sync roles with conflict priority, ETag, UUID and
 * template support, batching mode, names, documentation and path.
 */
using System.Diagnostics.CodeAnalysis;
using Sagede.Shared.SData.Schema;


namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  /// <summary>
  /// Kept separate from IServiceMarker, which has invocation and request/response members instead
  /// of these flags.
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
}
