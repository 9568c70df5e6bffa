/*
 * Lets the user name a script step and edit its C# source in a monospace box. LoadStep reads both
 * values from the step's CSScriptOperation and SaveStep writes them back. While LoadStep fills the
 * boxes the Loading flag is set, so the TextChanged handlers stay quiet. After that, any keystroke
 * calls OnChanges(true), and a successful save calls OnChanges(false).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// Editor for one script step: the C# code of a class implementing ICSScript; a new step
    /// starts from the CSScriptTemplate resource.
    /// </summary>
    public class CSScriptControl : OperationControl
    {
        private TextBox tb_name = new TextBox { Dock = DockStyle.Fill };
        /// <summary>
        /// AcceptsTab and AcceptsReturn keep Tab and Enter inside the code box for indentation and
        /// new lines, and WordWrap is off so each code line stays on one row.
        /// </summary>
        private TextBox tb_code = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsTab = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f) };

        public CSScriptControl()
        {
            TableLayoutPanel tlp = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlp.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            tlp.Controls.Add(tb_name, 1, 0);
            tlp.Controls.Add(tb_code, 0, 1);
            tlp.SetColumnSpan(tb_code, 2);
            GroupBox groupBox1 = new GroupBox { Dock = DockStyle.Fill, Text = "C# code script" };
            groupBox1.Controls.Add(tlp);
            Controls.Add(groupBox1);
            tb_name.TextChanged += Editor_Changed;
            tb_code.TextChanged += Editor_Changed;
        }

        public CSScriptOperation ThisOperation
        {
            // The cast throws if Operation holds a different operation type; when Operation is
            // null the result is null.
            get { return (CSScriptOperation)Operation; }
            set { Operation = value; }
        }

        public override void LoadStep()
        {
            try
            {
                Loading = true;
                if (Operation != null)
                {
                    tb_name.Text = Operation.Name;
                    // A null or empty script shows the template instead. Loading is still true, so
                    // this does not count as an edit, but a later save stores the template text as
                    // the code.
                    tb_code.Text = string.IsNullOrEmpty(ThisOperation.CSScriptCode) ? Properties.Resources.CSScriptTemplate : ThisOperation.CSScriptCode;
                }
                Loading = false;
            }
            catch (Exception X)
            {
                // Loading is cleared here too; otherwise a failed load would silence every later
                // change notification.
                Loading = false;
                OnError(X);
            }
        }

        public override void SaveStep()
        {
            try
            {
                if (tb_name.Text.Trim() == "")
                {
                    MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
                }
                else
                {
                    // Only the name is trimmed and checked; the code is stored exactly as typed,
                    // even when empty.
                    ThisOperation.Name = tb_name.Text.Trim();
                    ThisOperation.CSScriptCode = tb_code.Text;
                    OnChanges(false);
                }
            }
            catch (Exception X)
            {
                OnError(X);
            }
        }

        private void Editor_Changed(object sender, EventArgs e)
        {
            if (!Loading)
                OnChanges(true);
        }
    }
}
