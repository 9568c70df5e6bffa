using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The tree-node page of one data service: its name and status above, its console
    /// below. Tag holds the data service; Refresh takes the current instance through GetObjectMethod.
    /// </summary>
    public class DataServiceTracingControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private Label lblTitle = new Label() { Dock = DockStyle.Top, Height = 26, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };
        private Label lblStatus = new Label() { Dock = DockStyle.Top, Height = 44, TextAlign = ContentAlignment.MiddleLeft };
        private OutputConsole Console = new OutputConsole() { Dock = DockStyle.Fill };

        public ReturnValueDelegate<DataServiceBase, int> GetObjectMethod { get; set; }

        public DataServiceTracingControl(IScsServiceClient<IGarriVio> serviceClient, DataServiceBase DataService)
        {
            ServiceClient = serviceClient;
            Tag = DataService;
            Controls.Add(Console);
            Controls.Add(lblStatus);
            Controls.Add(lblTitle);
            ShowObject();
        }

        public void AddMessages(List<VeltevikMessage> Messages)
        {
            Console.AddMessages(Messages);
        }

        public override void Refresh()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Refresh));
                return;
            }
            if (GetObjectMethod != null)
            {
                DataServiceBase current = GetObjectMethod(((DataServiceBase)Tag).ID);
                if (current != null)
                    Tag = current;
            }
            ShowObject();
            base.Refresh();
        }

        private void ShowObject()
        {
            DataServiceBase obj = (DataServiceBase)Tag;
            lblTitle.Text = obj.ToString() + " (ID=" + obj.ID + ")";
            lblStatus.Text = GetStatusText(obj);
        }

        /// <summary>Status and counts of the last run, or the schedule state when no run is known.</summary>
        internal static string GetStatusText(DataServiceBase obj)
        {
            string schedule = obj.IsScheduled ? GlobalLocalizedStrings.Localize("MSG_ScheduleIsActive") : GlobalLocalizedStrings.Localize("MSG_ScheduleIsInactive");
            if (obj.ServiceStatus == null)
                return schedule;
            return obj.ServiceStatus.StatusName + " - " + GlobalLocalizedStrings.Localize("COL_Total") + ": " + obj.ServiceStatus.CountTotal
                + ", " + GlobalLocalizedStrings.Localize("COL_Successful") + ": " + obj.ServiceStatus.CountSuccessful
                + ", " + GlobalLocalizedStrings.Localize("Error") + ": " + obj.ServiceStatus.CountFailed
                + ", " + GlobalLocalizedStrings.Localize("COL_Remaining") + ": " + obj.ServiceStatus.CountRemaining
                + Environment.NewLine + schedule;
        }
    }
}
