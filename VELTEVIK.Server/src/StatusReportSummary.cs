/*
 * Condenses one process's list of actions into counts: how many runs there were, how they ended,
 * and how many record ids they reported in each result list.
 */
using System.Collections.Generic;
using System.Linq;
using VELTEVIK.Types;

namespace VELTEVIK.Server
{
    /// <summary>
    /// One process's line in the status report mail (StatusReportSummaryMail.htm): its runs and
    /// the records they handled.
    /// </summary>
    public class StatusReportSummary
    {
        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
        public int Executions { get; set; }
        public int Completed { get; set; }
        public int Failed { get; set; }
        public int Canceled { get; set; }
        public int SuccessfulRecords { get; set; }
        public int FailedRecords { get; set; }
        public int WarnedRecords { get; set; }
        public int SkippedRecords { get; set; }

        /// <summary>
        /// Every count is computed once here and is not updated if the list changes later.
        /// Executions counts every action, so a run that is neither Complete, Failed nor Canceled
        /// (for example Pending) shows up only there. Example: three actions, two Complete and one
        /// Failed, give Executions 3, Completed 2 and Failed 1.
        /// </summary>
        public StatusReportSummary(string processName, int processId, List<VeltevikAction> actions)
        {
            ProcessName = processName;
            ProcessId = processId;
            Executions = actions.Count;
            Completed = actions.Count(a => a.Status == ActionStatus.Complete);
            Failed = actions.Count(a => a.Status == ActionStatus.Failed);
            Canceled = actions.Count(a => a.Status == ActionStatus.Canceled);
            // Record counts are the summed lengths of each action's id lists, so an id reported by
            // two runs is counted twice.
            SuccessfulRecords = actions.Sum(a => a.SuccessfullRecordIds.Count);
            FailedRecords = actions.Sum(a => a.FailedRecordIds.Count);
            WarnedRecords = actions.Sum(a => a.WarnedRecordIds.Count);
            SkippedRecords = actions.Sum(a => a.SkippedRecordIds.Count);
        }
    }
}
