/*
 * Lists the server's log files in a DynamicListView whose data source is the FileList field.
 * Refresh reloads that field from the service on a background task and sorts it newest first.
 * RefresFileList is raised with false before loading and with true afterwards, also when loading
 * fails. Show and download fetch the file bytes through GET_FILE each time, and delete calls
 * DELETE_FILE on a background task and then reloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using ListViewEmbeddedControls;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The server's log files: show, download and delete in the context menu; a double click
    /// shows the file.
    /// </summary>
    public class LogFilesControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<VeltevikResourceFile> DynamicFileList;
        public List<VeltevikResourceFile> FileList = new List<VeltevikResourceFile>();

        public event LocalEventDelegate<bool> RefresFileList;

        public LogFilesControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicFileList = new DynamicListView<VeltevikResourceFile>();
            // The lambda reads FileList when it is called, so the list assigned in Refresh is seen
            // without rebinding.
            DynamicFileList.GetDataMethod = () => { return FileList; };
            DynamicFileList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_FileName"), "FileName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ModifiedDate"), "ModifiedDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_Size"), "FileSizeDisplay")
            });
            DynamicFileList.GetContexMenuDelegate = file => new ContextMenu(new MenuItem[]
            {
                new MenuItem("Show", (s, e) => ShowFile(file)),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Download"), (s, e) => DownloadFile(file)),
                new MenuItem("-"),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) =>
                {
                    // Deleting runs on a background task, and Refresh follows DELETE_FILE in the
                    // same task, so the list reloads only after the delete has returned. If
                    // DELETE_FILE throws, the reload is skipped.
                    Task.Factory.StartNew(() =>
                    {
                        ServiceClient.ServiceProxy.DELETE_FILE(file.FullName);
                        Refresh();
                    });
                })
            });
            DynamicFileList.ItemDoubleClick = ShowFile;
            DynamicFileList.Dock = DockStyle.Fill;
            DynamicFileList.Title = GlobalLocalizedStrings.Localize("CAPT_LogFiles");
            Controls.Add(DynamicFileList);
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                // False signals that loading starts; the finally block sends true whether or not
                // loading failed.
                if (RefresFileList != null) RefresFileList(this, false);
                try
                {
                    FileList = ServiceClient.ServiceProxy.GET_LogFiles_List();
                    // Comparing F2 to F1 reverses the order, so a file changed today comes before
                    // one changed yesterday.
                    FileList.Sort((F1, F2) => F2.ModifiedDate.CompareTo(F1.ModifiedDate));
                    DynamicFileList.Refresh();
                }
                catch (Exception ex)
                {
                    // Errors from the service call or the sort are shown as a message and not
                    // rethrown, so the task ends normally.
                    MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    if (RefresFileList != null) RefresFileList(this, true);
                }
            });
            // This runs immediately, while the task above may still be loading.
            base.Refresh();
        }

        private void ShowFile(VeltevikResourceFile File)
        {
            Form form = new Form() { Text = File.FileName, Size = new Size(900, 600), StartPosition = FormStartPosition.CenterParent, ShowIcon = false };
            ReadOnlyRichTextBox text = new ReadOnlyRichTextBox() { Dock = DockStyle.Fill, WordWrap = false };
            // The bytes are decoded with Encoding.Default, and word wrap is off so log lines keep
            // their width.
            text.Text = Encoding.Default.GetString(ServiceClient.ServiceProxy.GET_FILE(File.FullName));
            form.Controls.Add(text);
            form.ShowDialog();
        }

        private void DownloadFile(VeltevikResourceFile File)
        {
            FolderBrowserDialog FBD = new FolderBrowserDialog();
            // Cancelling the dialog skips the download. On OK, the file is written under its own
            // name into the chosen folder, replacing any file of that name there.
            if (FBD.ShowDialog() == DialogResult.OK)
                System.IO.File.WriteAllBytes(Path.Combine(FBD.SelectedPath, File.FileName), ServiceClient.ServiceProxy.GET_FILE(File.FullName));
        }
    }
}
