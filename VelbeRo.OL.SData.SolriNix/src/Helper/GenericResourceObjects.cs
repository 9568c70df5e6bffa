/*
 * Declares two interfaces with the same twenty members: capability flags, batching mode, sync
 * settings, naming and documentation fields. Neither interface inherits from the other. A class
 * implementing one does not satisfy the other, and a member added to one is not added to the
 * other.
 */
using System;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper
{
    /// <summary>
    /// Every member is a read-write property, so an implementer needs both a getter and a setter
    /// for each.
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
        Boolean HasTemplate { get; set; }
        Boolean HasUuid { get; set; }
        Boolean IsSyncSource { get; set; }
        Boolean IsSyncTarget { get; set; }
        String Name { get; set; }
        String PluralName { get; set; }
        bool SupportsETag { get; set; }
        /// <summary>
        /// SyncConflictPriority is the only int member; the others are bool, string or
        /// BatchingMode.
        /// </summary>
        int SyncConflictPriority { get; set; }
        String Documentation { get; set; }
        String Path { get; set; }
    }

    /// <summary>
    /// Has exactly the same member list as IGenericResourceMarker, and the two must be changed in
    /// step to stay identical.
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
        Boolean HasTemplate { get; set; }
        Boolean HasUuid { get; set; }
        Boolean IsSyncSource { get; set; }
        Boolean IsSyncTarget { get; set; }
        String Name { get; set; }
        String PluralName { get; set; }
        bool SupportsETag { get; set; }
        int SyncConflictPriority { get; set; }
        String Documentation { get; set; }
        String Path { get; set; }
    }
}
