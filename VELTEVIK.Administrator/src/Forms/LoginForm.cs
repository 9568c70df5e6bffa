/*
 * Builds a small modal dialog that collects a server host, port, user name and password, and
 * exposes them as read-only properties after it closes. The host and port start from the
 * VELTEVIK_SERVER and VELTEVIK_PORT environment variables. The fields sit in a two-column table
 * with the buttons on a fifth row. OK and Cancel end the dialog through their DialogResult values,
 * which the caller reads from ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VELTEVIK.Administrator.Forms
{
    /// <summary>
    /// Asks for the server (host and port) and the user's logon and password. The host and port
    /// start from the settings VELTEVIK_SERVER and VELTEVIK_PORT, else localhost and 3000.
    /// </summary>
    public class LoginForm : Form
    {
        private TextBox tbHost = new TextBox() { Dock = DockStyle.Fill, Name = "tbHost" };
        private NumericUpDown nudPort = new NumericUpDown() { Dock = DockStyle.Fill, Minimum = 1, Maximum = 65535, Name = "nudPort" };
        private TextBox tbUser = new TextBox() { Dock = DockStyle.Fill, Name = "tbUser", Text = "admin" };
        private TextBox tbPassword = new TextBox() { Dock = DockStyle.Fill, Name = "tbPassword", UseSystemPasswordChar = true };

        public LoginForm()
        {
            Text = "Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ClientSize = new Size(340, 170);

            tbHost.Text = Environment.GetEnvironmentVariable("VELTEVIK_SERVER") ?? "localhost";
            int port;
            // Example: VELTEVIK_PORT=8080 gives 8080; an unset or non-numeric variable makes
            // TryParse fail and gives 3000.
            nudPort.Value = int.TryParse(Environment.GetEnvironmentVariable("VELTEVIK_PORT"), out port) ? port : 3000;

            // Five rows: four label/field pairs filled by AddRow, and row index 4 for the buttons.
            TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(table, "Server", tbHost);
            AddRow(table, "Port", nudPort);
            AddRow(table, "User", tbUser);
            AddRow(table, "Password", tbPassword);

            Button btnOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            // A RightToLeft flow puts the first added control at the right edge, so Cancel ends up
            // to the right of OK.
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            table.Controls.Add(buttons, 0, 4);
            table.SetColumnSpan(buttons, 2);

            Controls.Add(table);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Adds the label and then the control without naming cells; with two columns the table
        /// fills cells row by row, so each label lands in column 0 and its control in column 1 of
        /// the next free row.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            table.Controls.Add(new Label() { Text = caption, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
            table.Controls.Add(control);
        }

        /// <summary>Shows the password field focused when a host and user are given.</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            tbPassword.Focus();
        }

        /// <summary>
        /// The host is trimmed of surrounding spaces, while the user name and password are returned
        /// exactly as typed.
        /// </summary>
        public string IPAddress { get { return tbHost.Text.Trim(); } }
        public int Port { get { return (int)nudPort.Value; } }
        public string Username { get { return tbUser.Text; } }
        public string Password { get { return tbPassword.Text; } }
    }
}
