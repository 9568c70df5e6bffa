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
    /// The tree-node page of one process: its name and status above, its console
    /// below. Tag holds the process; Refresh takes the current instance through GetObjectMethod.
    /// </summary>
    public class ProcessTracingControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private Label lblTitle = new Label() { Dock = DockStyle.Top, Height = 26, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };
        private Label lblStatus = new Label() { Dock = DockStyle.Top, Height = 44, TextAlign = ContentAlignment.MiddleLeft };
        private OutputConsole Console = new OutputConsole() { Dock = DockStyle.Fill };

        public ReturnValueDelegate<ProcessBase, int> GetObjectMethod { get; set; }

        public ProcessTracingControl(IScsServiceClient<IGarriVio> serviceClient, ProcessBase Process)
        {
            ServiceClient = serviceClient;
            Tag = Process;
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
                ProcessBase current = GetObjectMethod(((ProcessBase)Tag).ID);
                if (current != null)
                    Tag = current;
            }
            ShowObject();
            base.Refresh();
        }

        private void ShowObject()
        {
            ProcessBase obj = (ProcessBase)Tag;
            lblTitle.Text = obj.ToString() + " (ID=" + obj.ID + ")";
            lblStatus.Text = GetStatusText(obj);
        }

        /// <summary>Status and counts of the last run, or the schedule state when no run is known.</summary>
        internal static string GetStatusText(ProcessBase obj)
        {
            string schedule = obj.IsScheduled ? GlobalLocalizedStrings.Localize("MSG_ScheduleIsActive") : GlobalLocalizedStrings.Localize("MSG_ScheduleIsInactive");
            if (obj.ProcessStatus == null)
                return schedule;
            return obj.ProcessStatus.StatusName + " - " + GlobalLocalizedStrings.Localize("COL_Total") + ": " + obj.ProcessStatus.CountTotal
                + ", " + GlobalLocalizedStrings.Localize("COL_Successful") + ": " + obj.ProcessStatus.CountSuccessful
                + ", " + GlobalLocalizedStrings.Localize("Error") + ": " + obj.ProcessStatus.CountFailed
                + ", " + GlobalLocalizedStrings.Localize("COL_Remaining") + ": " + obj.ProcessStatus.CountRemaining
                + Environment.NewLine + schedule;
        }
    }
}
