using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The tree-node page of one process: its name and status above, its console
    /// below (TracingPage). Tag holds the process; Refresh takes the current instance through GetObjectMethod.
    /// </summary>
    public class ProcessTracingControl : UserControl
    {
        private TracingPage<ProcessBase> Tracing;

        public ReturnValueDelegate<ProcessBase, int> GetObjectMethod { get; set; }

        public ProcessTracingControl(IScsServiceClient<IGarriVio> serviceClient, ProcessBase Process)
        {
            Tracing = new TracingPage<ProcessBase>(this, Process, p => p.ID, GetStatusText);
        }

        public void AddMessages(List<VeltevikMessage> Messages)
        {
            Tracing.Console.AddMessages(Messages);
        }

        public override void Refresh()
        {
            if (Tracing.Refresh(GetObjectMethod))
                base.Refresh();
        }

        /// <summary>Status and counts of the last run, or the schedule state when no run is known.</summary>
        internal static string GetStatusText(ProcessBase obj)
        {
            VeltevikProcessStatus s = obj.ProcessStatus;
            if (s == null)
                return TracingPage<ProcessBase>.StatusText(obj.IsScheduled);
            return TracingPage<ProcessBase>.StatusText(obj.IsScheduled, s.StatusName, s.CountTotal, s.CountSuccessful, s.CountFailed, s.CountRemaining);
        }
    }
}
