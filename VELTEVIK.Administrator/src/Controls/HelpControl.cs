/*
 * Shows a help text in a 10-point sans-serif label that Refresh rebuilds from the current version
 * and the localized tooltip text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VELTEVIK.Common;
using VELTEVIK.Types;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The help page: version of the Administrator and how the tree is used.
    /// </summary>
    public class HelpControl : UserControl
    {
        private Label lblText = new Label() { Dock = DockStyle.Fill, Padding = new Padding(12), Font = new Font(FontFamily.GenericSansSerif, 10) };

        public HelpControl()
        {
            Controls.Add(lblText);
        }

        public override void Refresh()
        {
            // The text is set on each Refresh rather than in the constructor, so the version and
            // localized text are those current at display time.
            lblText.Text = "VELTEVIK Administrator " + VeltevikGlobalConfig.Instance.CurrentVersion + Environment.NewLine + Environment.NewLine
                + GlobalLocalizedStrings.Localize("TooltipContext");
            base.Refresh();
        }
    }
}
