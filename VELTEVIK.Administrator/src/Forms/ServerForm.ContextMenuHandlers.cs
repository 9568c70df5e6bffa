/*
 * These handlers back the server form's context menu items, and each follows the same path. It
 * reads the viewer control or domain object from the clicked MenuItem's Tag, asks for confirmation
 * before deleting, and calls Server.ServiceProxy. It then reports progress through OnAction or
 * OnLocalMessage and refreshes the control or tree node. The local lists ProcessInstances,
 * DataServiceInstances and ConnectionInstances are shared state, kept in step by hand after each
 * server call. Work passed to RunAsynch goes back through this.Invoke for message boxes and tree
 * refreshes. Most handlers report errors through OnLocalError, but the connection and process
 * dialogs have no try, so their exceptions leave the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.ScsServices.Service;

using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Controls;
using System.IO;
using VELTEVIK.Administrator.Controls;
using VELTEVIK.Common;

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm : Form
    {
        #region Actions Queue Menu

        /// <summary>
        /// The menu item's Tag holds the queue viewer it was built for. A null ForProcessId marks a
        /// viewer over every process, so the null branch passes null as the process argument and
        /// clears the local flag on every process.
        /// </summary>
        private void ActionQueue_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                // A Tag of any other type makes this cast throw, and the catch below reports it
                // through OnLocalError.
                ActionQueueControl ViewerControl = (ActionQueueControl)((MenuItem)sender).Tag;
                if (ViewerControl.ForProcessId != null)
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteQueue"), GlobalLocalizedStrings.Localize("CONF_Queue"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteQueue"));
                        Server.ServiceProxy.DELETE_Actions(ViewerControl.ForProcessId.Value, null, null, null, null, null, "");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();

                        // The server deletion does not touch the local process objects, so the
                        // flag is cleared by hand here. Otherwise the tree would still mark the
                        // process as having scheduled actions. Find gives null when the process is
                        // not in the local list, and then only the tree refresh runs.
                        ProcessBase procInstance = ProcessInstances.Find(p => p.ID == ViewerControl.ForProcessId.Value);
                        if (procInstance != null)
                        {
                            procInstance.HasScheduledActions = false;
                        }
                        // The refresh comes after the flag change, so the tree is redrawn from the
                        // updated objects.
                        Refresh_TreeNode_Processes();
                    }
                }
                else
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteQueue"), GlobalLocalizedStrings.Localize("CONF_Queue"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteQueue"));
                        // Unlike the branch above, no single process is matched here, so the
                        // clearing below runs over the whole local list.
                        Server.ServiceProxy.DELETE_Actions(null, null, null, null, null, null, "");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();
                        //set scheduled to false
                        ProcessInstances.ForEach(p => { p.HasScheduledActions = false; });
                        Refresh_TreeNode_Processes();
                    }
                }
            }
            catch (Exception ex) { OnLocalError(ex); }
        }

        /// <summary>
        /// Works like ActionQueue_Delete_Click but for the data-service queue. It uses
        /// ForDataServiceId, DELETE_ServiceActions, DataServiceInstances and the data-service tree
        /// node in place of their process counterparts.
        /// </summary>
        private void ServiceActionQueue_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                DataServiceQueueControl ViewerControl = (DataServiceQueueControl)((MenuItem)sender).Tag;
                if (ViewerControl.ForDataServiceId != null)
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteQueue"), GlobalLocalizedStrings.Localize("CONF_Queue"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteQueue"));
                        Server.ServiceProxy.DELETE_ServiceActions(ViewerControl.ForDataServiceId.Value, null, null, null, null, null, "");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();

                        // The local HasScheduledActions flag is cleared so the data-service tree
                        // no longer shows pending actions for this service. A null result from
                        // Find skips the flag and only refreshes.
                        DataServiceBase servInstance = DataServiceInstances.Find(s => s.ID == ViewerControl.ForDataServiceId.Value);
                        if (servInstance != null)
                        {
                            servInstance.HasScheduledActions = false;
                        }
                        Refresh_TreeNode_DataServices();
                    }
                }
                else
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteQueue"), GlobalLocalizedStrings.Localize("CONF_Queue"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteQueue"));
                        Server.ServiceProxy.DELETE_ServiceActions(null, null, null, null, null, null, "");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();
                        DataServiceInstances.ForEach(s => { s.HasScheduledActions = false; });
                        Refresh_TreeNode_DataServices();
                    }
                }
            }
            catch (Exception ex) { OnLocalError(ex); }
        }

        #endregion

        #region Message Log Menu

        /// <summary>
        /// The process ID goes in the fourth argument of DELETE_Logs, while
        /// DataServiceLog_Delete_Click fills the fifth with a data-service ID. The two handlers
        /// share one server call and differ only in which slot and which condition text they fill.
        /// </summary>
        private void ProcessLog_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                LogViewerControl ViewerControl = (LogViewerControl)((MenuItem)sender).Tag;

                if (ViewerControl.ForProcessId != null)
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteLogs"), GlobalLocalizedStrings.Localize("CAPT_Logs"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteLogs"));
                        // Only the process slot is filled and the condition text is empty, so the
                        // call is scoped by that single ID.
                        Server.ServiceProxy.DELETE_Logs(null, null, null, ViewerControl.ForProcessId.Value, null, null, null, "");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();
                    }
                }
                else
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteLogs"), GlobalLocalizedStrings.Localize("CAPT_Logs"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteLogs"));
                        // With no process ID to pass, the last argument carries the condition text
                        // log_procid IS NOT NULL. Read as SQL, it limits the delete to log rows
                        // that have a process ID instead of passing no filter at all.
                        Server.ServiceProxy.DELETE_Logs(null, null, null, null, null, null, null, "log_procid IS NOT NULL");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();
                    }
                }

            }
            catch (Exception ex) { OnLocalError(ex); }
        }

        /// <summary>
        /// The data-service twin of ProcessLog_Delete_Click, driven by the viewer's
        /// ForDataServiceId.
        /// </summary>
        private void DataServiceLog_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                LogViewerControl ViewerControl = (LogViewerControl)((MenuItem)sender).Tag;

                if (ViewerControl.ForDataServiceId != null)
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteLogs"), GlobalLocalizedStrings.Localize("CAPT_Logs"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteQueue"));
                        // The data-service ID goes in the fifth argument, the slot next to the
                        // process ID used by the process log handler.
                        Server.ServiceProxy.DELETE_Logs(null, null, null, null, ViewerControl.ForDataServiceId.Value, null, null, "");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();
                    }
                }
                else
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteLogs"), GlobalLocalizedStrings.Localize("CAPT_Logs"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteQueue"));
                        // In the all-services view, the condition text log_serviceid IS NOT NULL,
                        // read as SQL, limits the delete to rows that carry a data-service ID.
                        Server.ServiceProxy.DELETE_Logs(null, null, null, null, null, null, null, "log_serviceid IS NOT NULL");
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        ViewerControl.Refresh();
                    }
                }

            }
            catch (Exception ex) { OnLocalError(ex); }
        }

        #endregion
        #region Data Mapping Menu

        /// <summary>
        /// Here ForProcessId is compared without .Value, so the lookup runs before the
        /// confirmation. If no local process matches, ProcInstance is null. The ID access below
        /// then throws only after the user answers Yes, and the error is reported through
        /// OnLocalError.
        /// </summary>
        private void DataMapping_Reset_Click(object sender, EventArgs e)
        {
            try
            {
                MenuItem AddButton = (MenuItem)sender;
                DataMappingViewerControl DataMappingControl = (DataMappingViewerControl)AddButton.Tag;
                ProcessBase ProcInstance = ProcessInstances.Find(p => p.ID == DataMappingControl.ForProcessId);

                if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_ResetSync"), GlobalLocalizedStrings.Localize("CAPT_DataMapping"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    OnAction(GlobalLocalizedStrings.Localize("MSG_ResetSync"));
                    // The reset is keyed by the process ID found in the local list, not by the ID
                    // held on the control.
                    Server.ServiceProxy.RESET_DataMappings_ByProcessId(ProcInstance.ID);
                    OnAction(GlobalLocalizedStrings.Localize("Ready"));
                    // The viewer is refreshed after the server call returns so it shows the
                    // mappings as they stand after the reset.
                    DataMappingControl.Refresh();
                }
            }
            catch (Exception ex) { OnLocalError(ex); }
        }

        /// <summary>
        /// Asks for a source and target record ID and stores them as a new data mapping for the
        /// process shown by the clicked viewer.
        /// </summary>
        private void DataMapping_Add_Click(object sender, EventArgs e)
        {
            try
            {
                MenuItem AddButton = (MenuItem)sender;
                DataMappingViewerControl DataMappingControl = (DataMappingViewerControl)AddButton.Tag;
                ProcessBase ProcInstance = ProcessInstances.Find(p => p.ID == DataMappingControl.ForProcessId);

                // The column names SourceId and TargetId are looked up again by name after the
                // prompt closes. Renaming one here without changing the Find calls below leaves
                // Find returning null, and the .Value access then throws.
                List<VeltevikColumn> Pars = new List<VeltevikColumn>();
                Pars.Add(new VeltevikColumn("SourceId", ColumnTypes.Integer));
                Pars.Add(new VeltevikColumn("TargetId", ColumnTypes.Integer));

                // The prompt fills the Value of the VeltevikColumn objects in Pars itself, so the
                // values are read back from the same list after OK.
                ParameterPrompt frm = new ParameterPrompt(Pars);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // The feedback line is written before the server call, so it appears even if
                    // the save then fails or finds a duplicate.
                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_SaveDataMapping") + ": '{0}' (ID={1})", ProcInstance.ToString(), ProcInstance.ID)));

                    VeltevikDataMapping dm = new VeltevikDataMapping();

                    dm.ProcessId = ProcInstance.ID;
                    // Both IDs are typed as integers in the prompt but stored as text through
                    // ToVeltevikString, so the mapping keeps record IDs as strings.
                    dm.SourceRecordId = Pars.Find(c => c.Name == "SourceId").Value.ToVeltevikString();
                    dm.TargetRecordId = Pars.Find(c => c.Name == "TargetId").Value.ToVeltevikString();
                    // The returned object replaces dm. A null return is reported as
                    // ERR_DataMappingExists, so this handler reads null as an existing mapping for
                    // the same pair. In that case the viewer is not refreshed.
                    dm = Server.ServiceProxy.ADD_DataMapping(dm);

                    if (dm != null)
                    {
                        OnResult(GlobalLocalizedStrings.Localize("MSG_DataMappingSaved"));
                        DataMappingControl.Refresh();
                    }
                    else
                    {
                        OnResult(GlobalLocalizedStrings.Localize("ERR_DataMappingExists"));
                    }

                }


            }
            catch (Exception ex) { OnLocalError(ex); }
        }
        #endregion

        #region Store Data Menu

        /// <summary>
        /// With a process ID on the viewer, only that process's stored data is deleted by process
        /// ID. Without one, DELETE_IntData is called with null.
        /// </summary>
        private void DataStore_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                IntDataViewerControl DisplayControl = (IntDataViewerControl)((MenuItem)sender).Tag;

                if (DisplayControl.ForProcessId != null)
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteIntData"), GlobalLocalizedStrings.Localize("CAPT_IntData"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteIntData"));
                        Server.ServiceProxy.DELETE_IntData_by_ProcessId(DisplayControl.ForProcessId.Value);
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        DisplayControl.Refresh();
                    }
                }
                else
                {
                    if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteIntData"), GlobalLocalizedStrings.Localize("CAPT_IntData"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_DeleteIntData"));
                        Server.ServiceProxy.DELETE_IntData(null);
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                        DisplayControl.Refresh();
                    }
                }
            }
            catch (Exception ex) { OnLocalError(ex); }
        }

        #endregion

        #region Connections Menu

        /// <summary>
        /// The Tag holds an instance of a connection plugin type, used only as a template for its
        /// type. After the type check a fresh instance is built, so the Tag object itself is never
        /// edited. Activator.CreateInstance needs the type to have a public parameterless
        /// constructor.
        /// </summary>
        private void Connection_New_Clicked(object sender, EventArgs e)
        {
            MenuItem newbutton = (MenuItem)sender;
            if (newbutton.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(newbutton.Tag, typeof(ConnectionBase)))
            {
                ConnectionBase Conn = (ConnectionBase)Activator.CreateInstance(newbutton.Tag.GetType());
                ClassPropertyForm<ConnectionBase> frm = new ClassPropertyForm<ConnectionBase>(Conn);
                // The property form calls SaveConnection and ValidateConnection itself, so the
                // save happens inside the dialog and not in this handler.
                frm.SaveMethod = SaveConnection;
                frm.ValidateMethod = ValidateConnection;
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // The connection is re-read by the ID the edited object carries after the
                    // dialog. The local list then holds the server's copy rather than the edited
                    // instance. Exceptions from this call are not caught here.
                    Conn = Server.ServiceProxy.GET_Connection(Conn.ID);
                    ConnectionInstances.Add(Conn);
                    Refresh_TreeNode_Connections();
                }
            }
        }

        /// <summary>
        /// Here the Tag is a stored connection itself, not a template. Its ID is sent to the
        /// server, which returns the version text shown to the user.
        /// </summary>
        private void Connection_Get_Version(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(menuItem.Tag, typeof(ConnectionBase)))
            {
                ConnectionBase Conn = (ConnectionBase)((MenuItem)sender).Tag;

                // The server call runs inside RunAsynch, so the message box is raised through
                // this.Invoke on the form's UI thread. Errors from the call go to OnLocalError
                // inside the lambda.
                RunAsynch(() =>
                {
                    try
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_GetVersion"));

                        string SystemVersion = Server.ServiceProxy.GET_ConnectionVersion(Conn.ID);

                        OnAction(GlobalLocalizedStrings.Localize("Ready"));

                        this.Invoke(new MethodInvoker(() => { MessageBox.Show(SystemVersion, "Version", MessageBoxButtons.OK, MessageBoxIcon.Information); }));
                    }
                    catch (Exception ex) { OnLocalError(ex); }
                }, true);
            }
        }

        /// <summary>
        /// Unlike Connection_Get_Version, no server call is made. A new instance of the Tag's type
        /// is created locally and asked for its version, so the result comes from the plugin type
        /// loaded in this application and not from any stored connection.
        /// </summary>
        private void ConnectionPlugin_Get_Version(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(menuItem.Tag, typeof(ConnectionBase)))
            {
                ConnectionBase Conn = (ConnectionBase)Activator.CreateInstance(menuItem.Tag.GetType());
                MessageBox.Show(Conn.GetVersion(), "Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The original is copied, and the copy's ID is set to 0 so it carries no link to the
        /// original's ID. For example, a connection named Sales DB becomes Sales DB followed by " -
        /// " and the localized CopyAttach text.
        /// </summary>
        private void Connection_Copy_Clicked(object sender, EventArgs e)
        {
            ConnectionBase oldConn = (ConnectionBase)((MenuItem)sender).Tag;
            ConnectionBase Conn = oldConn.Copy();
            Conn.ID = 0;
            // InternalName is assigned from the original on purpose instead of relying on what
            // Copy carries over.
            Conn.InternalName = oldConn.InternalName;
            Conn.Name = oldConn.Name + " - " + GlobalLocalizedStrings.Localize("CopyAttach");

            ClassPropertyForm<ConnectionBase> frm = new ClassPropertyForm<ConnectionBase>(Conn);
            frm.SaveMethod = SaveConnection;
            frm.ValidateMethod = ValidateConnection;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // Unlike Connection_New_Clicked, the edited copy itself is added without
                // re-reading it from the server. The tree is refreshed whether the dialog was
                // confirmed or cancelled.
                ConnectionInstances.Add(Conn);
            }
            Refresh_TreeNode_Connections();
        }

        private void Connection_Properties_Clicked(object sender, EventArgs e)
        {
            ConnectionBase Conn = (ConnectionBase)((MenuItem)sender).Tag;
            // The connection is fetched fresh before editing, so the form shows the server's
            // current values and not the possibly older object held by the tree node.
            Conn = Server.ServiceProxy.GET_Connection(Conn.ID);
            ClassPropertyForm<ConnectionBase> frm = new ClassPropertyForm<ConnectionBase>(Conn);
            frm.SaveMethod = SaveConnection;
            frm.ValidateMethod = ValidateConnection;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // After saving, the server copy is read again, and the local entry with the
                    // same ID is replaced. Because the old entry is removed and the new one
                    // appended, the connection moves to the end of ConnectionInstances.
                    ConnectionBase refreshed = Server.ServiceProxy.GET_Connection(Conn.ID);
                    //remove from list
                    int i = ConnectionInstances.FindIndex(item => item.ID == Conn.ID);
                    // FindIndex gives -1 when the connection is not in the local list, and RemoveAt
                    // then throws; the error is reported like a failed server call.
                    ConnectionInstances.RemoveAt(i);

                    Conn = refreshed;
                    ConnectionInstances.Add(Conn);
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
            }
            Refresh_TreeNode_Connections();
        }

        private void Connection_Delete_Clicked(object sender, EventArgs e)
        {
            // Button2 (No) is the default, so pressing Enter at the prompt does not delete.
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteConnection"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            ConnectionBase Conn = (ConnectionBase)((MenuItem)sender).Tag;

            RunAsynch(() =>
            {
                try
                {
                    // The server delete runs first. If it throws, the catch skips the local
                    // removal, so the list still matches the server.
                    Server.ServiceProxy.DELETE_Connection(Conn.ID);

                    int i = ConnectionInstances.FindIndex(p => p.ID == Conn.ID);
                    // A connection that is absent from the local list is skipped silently here,
                    // unlike in Connection_Properties_Clicked.
                    if (i > -1)
                    {
                        ConnectionInstances.RemoveAt(i);
                    }


                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
                // The tree refresh runs outside the try, through Invoke on the UI thread, whether
                // or not the delete succeeded.
                this.Invoke(new MethodInvoker(Refresh_TreeNode_Connections));

            }, true);
        }

        #endregion
        #region Process Menu

        /// <summary>
        /// Writes the clicked process as XML to a user-chosen file. A copy is cleared first, so the
        /// file holds no database ID, no connection IDs and no parameters. The object shown in the
        /// tree stays unchanged.
        /// </summary>
        private void Process_Export_Clicked(object sender, EventArgs e)
        {
            ProcessBase proc = (ProcessBase)((MenuItem)sender).Tag;

            SaveFileDialog frm = new SaveFileDialog();
            frm.DefaultExt = "xml";
            frm.Filter = "XML |*.xml";
            // The suggested file name is the process's display text, for example Nightly Import
            // gives Nightly Import.xml.
            frm.FileName = proc.ToString() + ".xml";

            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProcessBase Proc = proc.Copy();

                Proc.ID = 0;
                Proc.SourceConnectionId = 0;
                Proc.TargetConnectionId = 0;
                Proc.Params = new List<VeltevikParam>();

                string FileName = "";
                // The extension check ignores case, so report.XML is kept as it is while report
                // becomes report.xml.
                if (!frm.FileName.ToLower().EndsWith(".xml"))
                {
                    FileName = frm.FileName + ".xml";
                }
                else
                {
                    FileName = frm.FileName;
                }

                // WriteAllText overwrites an existing file of the same name. Errors from it are
                // not caught in this handler.
                File.WriteAllText(FileName, Proc.ToXml());
            }
        }

        /// <summary>
        /// Creates a blank process of the Tag's type and opens its property dialog. Only after OK
        /// is the process marked with SetLocalObject(false) and added to ProcessInstances. The tree
        /// refreshes in either case.
        /// </summary>
        private void Process_New_Clicked(object sender, EventArgs e)
        {
            MenuItem newbutton = (MenuItem)sender;
            if (newbutton.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(newbutton.Tag, typeof(ProcessBase)))
            {
                ProcessBase Proc = (ProcessBase)Activator.CreateInstance(newbutton.Tag.GetType());

                if (ShowProcessProperties(Proc) == System.Windows.Forms.DialogResult.OK)
                {
                    Proc.SetLocalObject(false);
                    ProcessInstances.Add(Proc);
                }
                Refresh_TreeNode_Processes();
            }
        }

        /// <summary>
        /// Reads a process from an XML file, resets its server-bound fields, and opens it in the
        /// property dialog like a new process. File and deserialization errors are not caught here.
        /// </summary>
        private void Process_Import_Clicked()
        {
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "XML|*.xml";
            open.Multiselect = false;

            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<OperationBase> operationTypes = VeltevikGlobalConfig.Instance.OperationTypes;
                List<ProcessBase> processTypes = VeltevikGlobalConfig.Instance.ProcessTypes;
                List<DataServiceBase> serviceTypes = VeltevikGlobalConfig.Instance.DataServiceTypes;
                // The known-types array is laid out as operation types, then process types, then
                // data-service types, then two slots for the property-grid choice types. For
                // example, 3 operations, 2 processes and 1 service give a length of 8: indices
                // 0–2, 3–4 and 5, then 6 and 7.
                Type[] types = new Type[processTypes.Count + operationTypes.Count + serviceTypes.Count + 2];

                for (int i = 0; i < operationTypes.Count; i++)
                {
                    types[i] = operationTypes[i].GetType();
                }
                for (int i = 0; i < processTypes.Count; i++)
                {
                    types[i + operationTypes.Count] = processTypes[i].GetType();
                }
                for (int i = 0; i < serviceTypes.Count; i++)
                {
                    types[i + operationTypes.Count + processTypes.Count] = serviceTypes[i].GetType();
                }
                types[types.Length - 2] = typeof(VELTEVIK.Types.PropertyGridEditors.ProcessChoice);
                types[types.Length - 1] = typeof(VELTEVIK.Types.PropertyGridEditors.ServerChoice);

                // The array lets the XML deserializer accept any registered derived operation,
                // process or service type under the ProcessBase root. A type missing from the
                // configuration lists cannot be read.
                ProcessBase Proc = VeltevikUtils.DeserializeFromXml<ProcessBase>(File.ReadAllText(open.FileName), types);

                // Only the operation types are kept on the process as AdditionalTypes, not the
                // process or service types.
                Proc.AdditionalTypes = new Type[operationTypes.Count];
                for (int i = 0; i < operationTypes.Count; i++)
                {
                    Proc.AdditionalTypes[i] = operationTypes[i].GetType();
                }

                Proc.ID = 0;
                // The connection IDs are set to null here, while the export wrote 0. The imported
                // process starts with no source or target connection chosen.
                Proc.SourceConnectionId = null;
                Proc.TargetConnectionId = null;
                // A post-process that carries a stored ID above 0 is dropped. One with ID 0 or
                // less stays as part of the imported definition.
                if (Proc.PostProcess != null && Proc.PostProcess.ID > 0)
                {
                    Proc.PostProcess = null;
                }

                if (ShowProcessProperties(Proc) == System.Windows.Forms.DialogResult.OK)
                {
                    Proc.SetLocalObject(false);
                    ProcessInstances.Add(Proc);
                }
                Refresh_TreeNode_Processes();
            }
        }

        #endregion
        #region Processes Menu

        /// <summary>
        /// Walks every local process. For each one with an active schedule and no pending scheduled
        /// action, it adds one scheduled action at the next due date and marks the process
        /// scheduled. Processes with an inactive schedule are skipped silently.
        /// </summary>
        private void Processes_Start_Schedule_Clicked()
        {
            RunAsynch(() =>
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_ActivateSchedules"));

                foreach (ProcessBase Proc in ProcessInstances)
                {
                    // Each process has its own try, so an error on one process is reported and the
                    // loop moves on to the next.
                    try
                    {
                        if (Proc.ProcessSchedule != null)
                        {
                            if (Proc.ProcessSchedule.Active)
                            {
                                // Counting pending scheduled actions first keeps a second one from
                                // being added when the schedule is already running. Any count
                                // above 0 skips the process.
                                int CountActions = Server.ServiceProxy.GET_Action_List(Proc.ID, null, ActionStatus.Pending, ActionStartTypes.Scheduled, null, null, null, null, null, null).Count;

                                if (CountActions <= 0)
                                {
                                    Proc.ProcessSchedule.Validate(true);
                                    DateTime? nextdate = Proc.ProcessSchedule.GetNextActionDate(true);

                                    // A schedule that passes Validate but yields no next date is
                                    // raised as an error for this process only.
                                    if (nextdate == null)
                                    {
                                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + Proc.ToString());
                                    }

                                    OnLocalMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", Proc.ToString(), Proc.ID)));

                                    // With no ServerConstraint, serverguid stays null in the
                                    // ADD_Action call.
                                    string serverguid = null;
                                    if (Proc.ServerConstraint != null)
                                    {
                                        serverguid = Proc.ServerConstraint.ServerGuid;
                                    }
                                    Server.ServiceProxy.ADD_Action(Proc.ID, ActionStartTypes.Scheduled, nextdate.Value, null, serverguid);
                                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));

                                    OnLocalMessage(new VeltevikMessageMessage(String.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), Proc.ToString())));
                                    // The scheduled flag is saved on the server after the action
                                    // is added. The local flags are set only once both calls have
                                    // returned.
                                    Server.ServiceProxy.SAVE_ProcessScheduled(Proc.ID, true);
                                    Proc.IsScheduled = true;
                                    Proc.HasScheduledActions = true;
                                }
                            }
                        }
                        else
                        {
                            // A process with no schedule at all is reported as an error rather
                            // than skipped like an inactive one.
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + Proc.ToString());
                        }
                    }
                    catch (Exception ex) { OnLocalError(ex); }
                }
                // The tree is refreshed through Invoke once after the loop, not once per process.
                this.Invoke(new MethodInvoker(Refresh_TreeNode_Processes));
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        /// <summary>
        /// Clears the scheduled flag on the server and locally for every process, whatever its
        /// schedule. HasScheduledActions is left unchanged, and no pending actions are deleted
        /// here.
        /// </summary>
        private void Processes_Stop_Schedule_Clicked()
        {
            RunAsynch(() =>
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_DisableSchedule"));

                foreach (ProcessBase Proc in ProcessInstances)
                {
                     try
                    {
                        OnLocalMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_DisableSchedule") + " '{0}' (ID={1})", Proc.ToString(), Proc.ID)));
                        Server.ServiceProxy.SAVE_ProcessScheduled(Proc.ID, false);
                        Proc.IsScheduled = false;
                        OnLocalMessage(new VeltevikMessageMessage(String.Format(GlobalLocalizedStrings.Localize("MSG_ScheduleDisabled"), Proc.ToString())));

                    }
                    catch (Exception ex) { OnLocalError(ex); }
                }
                this.Invoke(new MethodInvoker(Refresh_TreeNode_Processes));
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        /// <summary>
        /// Adds one single-run action starting at DateTime.Now for every local process, without
        /// checking schedules or pending actions. Unlike the schedule handlers, it does not refresh
        /// the tree afterwards.
        /// </summary>
        private void Processes_Start_Clicked()
        {
            RunAsynch(() =>
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartProcesses"));

                foreach (ProcessBase Proc in ProcessInstances)
                {
                     try
                    {

                        OnLocalMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", Proc.ToString(), Proc.ID)));

                        string serverguid = null;
                        if (Proc.ServerConstraint != null)
                        {
                            serverguid = Proc.ServerConstraint.ServerGuid;
                        }
                        // As in the schedule path, a ServerConstraint passes its ServerGuid, and
                        // without one serverguid stays null.
                        Server.ServiceProxy.ADD_Action(Proc.ID, ActionStartTypes.Single, DateTime.Now, null, serverguid);
                        OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));

                        OnLocalMessage(new VeltevikMessageMessage(String.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), Proc.ToString())));
                    }
                    catch (Exception ex) { OnLocalError(ex); }

                }
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        #endregion
    }
}
