/*
 * Wires the host delegates on a ServerForm, then runs it as the main form, so closing it through
 * DisconnectServer ends the program.
 */
using System;
using System.Windows.Forms;
using VELTEVIK.Administrator.Forms;

namespace VELTEVIK.Administrator
{
    /// <summary>
    /// Starts the Administrator: the ServerForm with the delegates its host sets.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ServerForm form = new ServerForm();
            // Keeps the title before the first " - v" and appends the new version, so "Admin -
            // v1.0" given "2.0" becomes "Admin - v2.0", and repeated calls replace the suffix
            // instead of adding another.
            form.SetVersionLabel = version => { form.Text = form.Text.Split(new string[] { " - v" }, StringSplitOptions.None)[0] + " - v" + version; };
            form.SetOnlineLabel = online => { };
            form.DisconnectServer = () => { form.Close(); };
            Application.Run(form);
        }
    }
}
