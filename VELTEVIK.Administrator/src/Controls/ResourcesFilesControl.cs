/*
 * Shows the resource files that a server connection reports in a grouped list. From that list the
 * user can start a new process or data service from a template file, or save a file's bytes to a
 * chosen folder. Refresh fetches the list in a background task, sorts it, stores it in FileList
 * and redraws the list view, which reads FileList back through its data delegate. RefresFileList
 * brackets every refresh with false and then true. The context menu and a double click both raise
 * the creation events with the result of the template's Copy().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;


using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Controls;
using System.IO;
using System.Threading.Tasks;



namespace VELTEVIK.Administrator.Controls
{
    public partial class ResourcesFilesControl: UserControl
    {
        /// <summary>
        /// The connection whose ServiceProxy supplies both the file list and each file's contents;
        /// it is set once, in the constructor.
        /// </summary>
        private IScsServiceClient<IGarriVio> ServiceClient;

        /// <summary>
        /// Each successful refresh replaces this list with a new one instead of filling it in
        /// place.
        /// </summary>
        public List<VeltevikResourceFile> FileList = new List<VeltevikResourceFile>();

        private DynamicListView<VeltevikResourceFile> DynamicFileList;

        /// <summary>
        /// Raised with false when a refresh starts and with true when it ends, including after an
        /// error.
        /// </summary>
        public event LocalEventDelegate<bool> RefresFileList;

        public event LocalEventDelegate<ProcessBase> NewProcessByResourceFile;
        public event LocalEventDelegate<DataServiceBase> NewDataServiceByResourceFile;

        /// <summary>
        /// Inicializa o controle de gerenciamento de componentes carregaveis em um server.
        /// </summary>
        public ResourcesFilesControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            InitializeComponent();

            this.ServiceClient = serviceClient;

            this.panelList.Controls.Clear();
            this.DynamicFileList = new DynamicListView<VeltevikResourceFile>();
            // Groups rows by FileTypeName, the same property that the Type column shows.
            this.DynamicFileList.GroupMember = "FileTypeName";
            // Reads the field when it is called, so the list view sees the list that Refresh
            // assigns without this delegate being set again.
            this.DynamicFileList.GetDataMethod = delegate { return this.FileList; };

            // Each pair maps a localized column header to the name of the property shown in that
            // column.
            this.DynamicFileList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            { new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_FileName"),"FileName"),
              new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_Description"),"Description"),
              new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_Type"),"FileTypeName"),
            });

            this.DynamicFileList.GetContexMenuDelegate = GetFileContextMenu;

            // A double click creates from the template without opening the menu; for other file
            // types it does nothing.
            this.DynamicFileList.ItemDoubleClick += Create_New_From_Template;

            this.DynamicFileList.Dock = DockStyle.Fill;
            this.DynamicFileList.Title = GlobalLocalizedStrings.Localize("CAPT_Files");
            this.panelList.Controls.Add(this.DynamicFileList);
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
                {
                    // Raised on the background task's thread, not on the caller's thread.
                    if (RefresFileList != null)
                        RefresFileList(this, false);

                    try
                    {
                        // If this call throws, FileList keeps its previous contents and the
                        // formatted error is shown instead.
                        this.FileList = this.ServiceClient.ServiceProxy.GET_ResourceFiles_List();

                        this.FileList.Sort((F1, F2) => F1.FileName.CompareTo(F2.FileName));

                        this.DynamicFileList.Refresh();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        if (RefresFileList != null)
                            RefresFileList(this, true);
                    }

                }
                );
            // Runs at once, without waiting for the task, so this redraw can happen before the new
            // list arrives.
            base.Refresh();
        }

        private void btn_refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private ContextMenu GetFileContextMenu(VeltevikResourceFile ResourceFile)
        {
            var NewMenu = new ContextMenu();
            // The menu and every item carry the file in Tag, so each click handler reads the file
            // back from the clicked item.
            NewMenu.Tag = ResourceFile;

            //E um arquivo de processo
            if (ResourceFile.ResourceFileType == ResourceFileTypes.ProcessTemplate)
            {

                NewMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ResourceNewProcess"), File_NewProcess_Click) { Tag = ResourceFile });

            }

            //E um arquivo de dataservice
            if (ResourceFile.ResourceFileType == ResourceFileTypes.ServiceTemplate)
            {

                NewMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ResourceNewDataservice"), File_NewService_Click) { Tag = ResourceFile });

            }

            // Download is added for every file, so a file that is not a template gets a menu with
            // this single item.
            NewMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Download"), File_Download_Clicked) { Tag = ResourceFile });

            return NewMenu;
        }


        private void File_NewProcess_Click(object sender, EventArgs e)
        {
            var ResourceFile = ((VeltevikResourceFile)((MenuItem)sender).Tag);
            // Nothing happens when no listener is attached or the file has no process template.
            if (NewProcessByResourceFile != null && ResourceFile.ProcessTemplate != null)
                NewProcessByResourceFile(this, ResourceFile.ProcessTemplate.Copy());
        }

        private void File_NewService_Click(object sender, EventArgs e)
        {
            var ResourceFile = ((VeltevikResourceFile)((MenuItem)sender).Tag);
            if (NewDataServiceByResourceFile != null && ResourceFile.DataServiceTemplate != null)
                NewDataServiceByResourceFile(this, ResourceFile.DataServiceTemplate.Copy());
        }

        private void File_Download_Clicked(object sender, EventArgs e)
        {
            var ResourceFile = ((VeltevikResourceFile)((MenuItem)sender).Tag);

            FolderBrowserDialog FBD = new FolderBrowserDialog();
            // Cancelling the dialog skips the server request entirely.
            if (FBD.ShowDialog() == DialogResult.OK)
            {
                // The server is asked for the file by FullName, but only FileName names the saved
                // copy, and WriteAllBytes replaces an existing file of that name.
                var Content = ServiceClient.ServiceProxy.GET_FILE(ResourceFile.FullName);
                File.WriteAllBytes(FBD.SelectedPath + @"\" + ResourceFile.FileName, Content);
            }
        }

        /// <summary>
        /// Combines the type check with the same listener and template checks that the menu
        /// handlers use.
        /// </summary>
        private void Create_New_From_Template(VeltevikResourceFile ResourceFile)
        {


            //E um arquivo de processo
            if (ResourceFile.ResourceFileType == ResourceFileTypes.ProcessTemplate && NewProcessByResourceFile != null && ResourceFile.ProcessTemplate != null)
            {

                NewProcessByResourceFile(this, ResourceFile.ProcessTemplate.Copy());

            }

            //E um arquivo de dataservice
            if (ResourceFile.ResourceFileType == ResourceFileTypes.ServiceTemplate && NewDataServiceByResourceFile != null && ResourceFile.DataServiceTemplate != null)
            {


                NewDataServiceByResourceFile(this, ResourceFile.DataServiceTemplate.Copy());


            }
        }

    }
}
