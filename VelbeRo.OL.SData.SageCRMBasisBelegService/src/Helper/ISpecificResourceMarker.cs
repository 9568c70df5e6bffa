/*
 * Declares the same 20 settable resource settings as the other resource marker interfaces: allowed
 * operations, paging directions, sync source and target roles with a conflict priority, ETag, UUID
 * and template support, batching mode, names, documentation and path.
 */
using System.Diagnostics.CodeAnalysis;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  /// <summary>
  /// Member-for-member equal to IGenericResourceMarker, but a separate type.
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
}
