/*
 * A dialog with one multi-line text box, exposed through Value, and OK and Cancel buttons that set
 * the form's DialogResult.
 */
using System;
using System.Windows.Forms;

namespace VELTEVIK.DataConversion.Controls
{
    /// <summary>
    /// Asks for one input value of the dry run; OK returns it in Value.
    /// </summary>
    public class InsertInputForm : Form
    {
        private TextBox tb_value = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };

        public InsertInputForm()
        {
            Button bt_ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button bt_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(bt_ok);
            buttons.Controls.Add(bt_cancel);
            // The fill box is added before the bottom panel so the panel docks first and takes its
            // strip. Enter adds new lines, so OK must be clicked, while Escape cancels.
            Controls.Add(tb_value);
            Controls.Add(buttons);
            Text = "Value";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(400, 150);
            CancelButton = bt_cancel;
        }

        public string Value
        {
            get { return tb_value.Text; }
            set { tb_value.Text = value; }
        }
    }
}
