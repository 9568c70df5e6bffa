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
    /// The tree-node page of one data service: its name and status above, its console
    /// below (TracingPage). Tag holds the data service; Refresh takes the current instance through GetObjectMethod.
    /// </summary>
    public class DataServiceTracingControl : UserControl
    {
        private TracingPage<DataServiceBase> Tracing;

        public ReturnValueDelegate<DataServiceBase, int> GetObjectMethod { get; set; }

        public DataServiceTracingControl(IScsServiceClient<IGarriVio> serviceClient, DataServiceBase DataService)
        {
            Tracing = new TracingPage<DataServiceBase>(this, DataService, p => p.ID, GetStatusText);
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
        internal static string GetStatusText(DataServiceBase obj)
        {
            VeltevikDataServiceStatus s = obj.ServiceStatus;
            if (s == null)
                return TracingPage<DataServiceBase>.StatusText(obj.IsScheduled);
            return TracingPage<DataServiceBase>.StatusText(obj.IsScheduled, s.StatusName, s.CountTotal, s.CountSuccessful, s.CountFailed, s.CountRemaining);
        }
    }
}
