using System;
using System.Drawing;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// What the tree-node pages of a process and of a data service share: the object's name and status
    /// above, its console below. The page holds the object in Tag; Refresh takes the current instance
    /// through GetObjectMethod. The pages hold one each instead of deriving from a common class,
    /// because treeView1_AfterSelect shows only direct subclasses of UserControl.
    /// </summary>
    internal class TracingPage<T> where T : class
    {
        private Control Page;
        private Func<T, int> GetId;
        private Func<T, string> GetStatusText;
        private Label lblTitle = new Label() { Dock = DockStyle.Top, Height = 26, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };
        private Label lblStatus = new Label() { Dock = DockStyle.Top, Height = 44, TextAlign = ContentAlignment.MiddleLeft };
        public OutputConsole Console = new OutputConsole() { Dock = DockStyle.Fill };

        public TracingPage(Control page, T Obj, Func<T, int> getId, Func<T, string> getStatusText)
        {
            Page = page;
            GetId = getId;
            GetStatusText = getStatusText;
            Page.Tag = Obj;
            Page.Controls.Add(Console);
            Page.Controls.Add(lblStatus);
            Page.Controls.Add(lblTitle);
            ShowObject();
        }

        /// <summary>Shows the current instance. Called from another thread, it hands the page's Refresh
        /// to the UI thread and returns false.</summary>
        public bool Refresh(ReturnValueDelegate<T, int> GetObjectMethod)
        {
            if (Page.InvokeRequired)
            {
                Page.BeginInvoke(new MethodInvoker(Page.Refresh));
                return false;
            }
            if (GetObjectMethod != null)
            {
                T current = GetObjectMethod(GetId((T)Page.Tag));
                if (current != null)
                    Page.Tag = current;
            }
            ShowObject();
            return true;
        }

        private void ShowObject()
        {
            T obj = (T)Page.Tag;
            lblTitle.Text = obj.ToString() + " (ID=" + GetId(obj) + ")";
            lblStatus.Text = GetStatusText(obj);
        }

        /// <summary>The schedule state.</summary>
        internal static string StatusText(bool IsScheduled)
        {
            return IsScheduled ? GlobalLocalizedStrings.Localize("MSG_ScheduleIsActive") : GlobalLocalizedStrings.Localize("MSG_ScheduleIsInactive");
        }

        /// <summary>Status and counts of the last run, then the schedule state.</summary>
        internal static string StatusText(bool IsScheduled, string StatusName, int Total, int Successful, int Failed, int Remaining)
        {
            return StatusName + " - " + GlobalLocalizedStrings.Localize("COL_Total") + ": " + Total
                + ", " + GlobalLocalizedStrings.Localize("COL_Successful") + ": " + Successful
                + ", " + GlobalLocalizedStrings.Localize("Error") + ": " + Failed
                + ", " + GlobalLocalizedStrings.Localize("COL_Remaining") + ": " + Remaining
                + Environment.NewLine + StatusText(IsScheduled);
        }
    }
}
