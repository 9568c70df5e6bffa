/*
 * Administers a remote server from a Windows Forms window whose left tree holds the features: a
 * node's Tag is either a UserControl that is hosted on selection or a template object that
 * double-click turns into an edit dialog. Local feedback goes through OnAction, OnLocalMessage(s)
 * and OnLocalError to the local console and log file. Server callbacks (messages, errors, process
 * and data service progress) go to the server, process or service consoles and logs, mirror
 * low-level messages locally, and refresh the matching controls in ControlRegistry. Menu handlers
 * call the server through Server.ServiceProxy, then reload the global config and rebuild the tree,
 * keeping the ProcessInstances, DataServiceInstances and ConnectionInstances lists in step.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq;
using System.Timers;
using System.Reflection;
using System.Threading;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.ScsServices.Client.Implementations;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Communication.Messages;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Administrator.Controls;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using VELTEVIK.Common.Licence;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.ClientServer.Classes;

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm : Form
    {

        #region Controls
        /// <summary>
        /// Receives everything sent through OnLocalMessages; serverConsole receives only the output
        /// of Server_Message.
        /// </summary>
        OutputConsole localConsole = new OutputConsole();
        OutputConsole serverConsole = new OutputConsole();
        #endregion

        #region Treenodes
        /// <summary>
        /// Root of the tree; its icon index and context menu items are switched by the job timer
        /// state reported by the server.
        /// </summary>
        TreeNode rootNode;
        TreeNode NodeDatabase;
        TreeNode NodeServer;
        TreeNode NodeUsers;
        TreeNode NodeConnections;
        TreeNode NodeProcesses;
        TreeNode NodeDataServices;
        TreeNode NodePlugins;
        TreeNode NodePluginsConnections;
        TreeNode NodePluginsProcesses;
        TreeNode NodePluginsDataServices;
        TreeNode NodeActionQueue;
        TreeNode NodeDataServiceQueue;
        TreeNode NodeProcessLogViewer;
        TreeNode NodeDataServiceLogViewer;
        TreeNode NodeDataStore;
        TreeNode NodeDataServiceStore;
        TreeNode NodeChangedData;
        TreeNode NodeDataMapping;
        TreeNode NodeResourcesFiles;
        TreeNode NodeLogFiles;
        #endregion

        bool DialogIsDisabled = false;
        System.Timers.Timer RefreshProcessListTimer;

        DynamicListView<ProcessBase> processList;

        /// <summary>
        /// Remote service client; every ServiceProxy call is a synchronous remote call, so a
        /// handler that makes one waits for the server's reply or its exception.
        /// </summary>
        private IScsServiceClient<IGarriVio> Server;
        private ClientServer.Classes.HostInfo ServerInfo;

        /// <summary>
        /// Passed to SetOnlineLabel by ChangeVersionLabel whenever that callback is set.
        /// </summary>
        public bool GarriVioOnlineStatus = false;

        #region Designer Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel PnlFeatures;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel PnlStatus;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpLocalOutput;
        private System.Windows.Forms.TabPage tpServerConsole;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox2;
        #endregion



        #region LOCAL INFO & ERROR HANDLE

        /// <summary>
        /// Sets the status to the localized error text, writes the exception chain to the local
        /// console and log, then shows a modal message box built by FormatException.
        /// </summary>
        private void OnLocalError(Exception Exp)
        {
            OnAction(GlobalLocalizedStrings.Localize("Error"));
            
            Exception exp = Exp;
            List<VeltevikMessage> messages = new List<VeltevikMessage>();
            // A 160-dash separator opens and closes the block, so one error stays grouped in the
            // console however many inner exceptions it has.
            messages.Add(new VeltevikMessageError("".PadLeft(160, '-')));
            // Walks the InnerException chain to its end; an exception with two nested inner ones
            // yields three message lines, plus up to three stack traces in debug mode.
            while (exp != null)
            {
                messages.Add(new VeltevikMessageError(exp.Message));
                if (_DebugMode && !string.IsNullOrEmpty(exp.StackTrace))
                    messages.Add(new VeltevikMessageError(exp.StackTrace));
                exp = exp.InnerException;
            }
            messages.Add(new VeltevikMessageError("".PadLeft(160, '-')));
            OnLocalMessages(messages);

            MessageBox.Show(VeltevikUtils.FormatException(Exp), 
                            GlobalLocalizedStrings.Localize("Error"), 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Error);
        }
        /// <summary>
        /// Wraps one message in a list so single messages and batches share the same console and
        /// log path.
        /// </summary>
        private void OnLocalMessage(VeltevikMessage Message)
        {
            OnLocalMessages(new List<VeltevikMessage>() { Message });
        }
        private void OnLocalMessages(List<VeltevikMessage> Messages)
        {
            // Writes to the console first, then to the log file, in the order received.
            OUTPUT_TO_LOCAL_CONSOLE(Messages);
            OUTPUT_TO_LOCAL_LOGFILE(Messages);
        }
        /// <summary>
        /// Logs the result as a normal message, then resets the status line to the localized ready
        /// text.
        /// </summary>
        private void OnResult(string message)
        {
            OnLocalMessage(new VeltevikMessageMessage(message));
            OnAction(GlobalLocalizedStrings.Localize("Ready"));
        }
        /// <summary>
        /// Can be called from any thread; both the job report handlers and the UI thread use it.
        /// </summary>
        private void OnAction(string action)
        {
            // Invoke blocks the calling thread until the UI thread has run the re-entrant call, so
            // the status text is set before the caller goes on.
            if (this.lblStatus.InvokeRequired || this.PnlStatus.InvokeRequired)
            {
                this.Invoke(new VoidDelegate<string>(OnAction), new object[] { action });
                return;
            }
            // Each status change is also logged as a feedback message, so the local console holds
            // a trail of every action.
            OnLocalMessage(new VeltevikMessageFeedback(action));
            this.lblStatus.Text = action;
            // Refresh repaints the panel at once, so the new text shows even while a blocking
            // server call follows on the UI thread.
            this.PnlStatus.Refresh();
        }

        #endregion

        #region SERVER INFO & ERROR HANDLE

        private void Server_Connected(object sender, System.EventArgs e)
        {
            OnLocalMessage(new VeltevikMessage(GlobalLocalizedStrings.Localize("MSG_ServerConnected")));
        }
        private void Server_Disconnected(object sender, EventArgs e)
        {
            OnLocalMessage(new VeltevikMessage(GlobalLocalizedStrings.Localize("MSG_ServerDisconnected")));
        }
        /// <summary>
        /// Returns without output when ServerDebugLevel is below 1, so server errors are only shown
        /// at debug level 1 or higher.
        /// </summary>
        private void Server_Error(Exception Exp)
        {
            if (ServerDebugLevel < 1) return;

            Exception exp;
            // A remote exception is unwrapped one level to the exception raised on the server; the
            // exact type test means subclasses of it are not unwrapped.
            if (Exp.GetType() == typeof(Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException))
                exp = Exp.InnerException;
            else
                exp = Exp;

            // Unlike OnLocalError, a separator precedes every exception in the chain: a remote
            // error whose inner exception has one inner yields two separators and two messages; if
            // the remote wrapper has no inner exception nothing is printed.
            while (exp != null)
            {
                Server_Message(new VeltevikMessageError("".PadLeft(160, '-')));
                Server_Message(new VeltevikMessageError(exp.Message));
                if (_DebugMode && !string.IsNullOrEmpty(exp.StackTrace))
                    Server_Message(new VeltevikMessageError(exp.StackTrace));
                exp = exp.InnerException;
            }
        }
        /// <summary>
        /// Tags the message as coming from the server, mirrors it locally when its level is at or
        /// below Debug, and always writes it to the server console and server log.
        /// </summary>
        private void Server_Message(VeltevikMessage Message)
        {
            Message.Sender = "SERVER";
            // Levels are compared by value, so every level ordered at or below Debug passes and
            // the more detailed ones stay server-only.
            if (Message.Level <= Const.MessageLevels.Debug)
                OnLocalMessages(new List<VeltevikMessage>() { Message });
            OUTPUT_TO_SERVER_CONSOLE(new List<VeltevikMessage>() { Message });
            OUTPUT_TO_SERVER_LOGFILE(new List<VeltevikMessage>() { Message });
        }
        /// <summary>
        /// Updates the cached status of the matching process and repaints the controls bound to it;
        /// a status for a process not in ProcessInstances is ignored.
        /// </summary>
        private void Process_Progress(VeltevikProcessStatus Status)
        {
            ProcessBase proc = ProcessInstances.Find(p => p.ID == Status.ProcessId);
            if (proc == null)
                return;

            proc.ProcessStatus = Status;
            foreach (Control ctrl in ControlRegistry)
            {
                // Matches controls whose tag passes the ProcessBase subtype check but not the
                // exact-type check, and whose process ID equals the reported one.
                if (ctrl.Tag != null 
                    && !VeltevikUtils.IsTypeOf(ctrl.Tag, typeof(ProcessBase))
                    && VeltevikUtils.IsTypeOrSubclassOf(ctrl.Tag, typeof(ProcessBase))
                    && (ctrl.Tag as ProcessBase).ID == proc.ID)
                {
                    ctrl.Refresh();
                }
            }
        }
        /// <summary>
        /// Splits one batch by process, writes each part to that process's console and log, mirrors
        /// low-level messages locally, then refreshes the affected controls.
        /// </summary>
        private void Process_Messages(List<VeltevikMessage> Messages)
        {
            if (Messages.Count == 0)
                return;

            // Distinct IDs: a batch for processes 3, 5 and 3 gives two groups, with process 3
            // receiving its two messages sorted by CreatedDate.
            List<int> ProcessIDs = Messages.Select<VeltevikMessage, int>(m => m.ProcessId).Distinct().ToList();

            foreach (int ProcessId in ProcessIDs)
            {
                // The filter and sort are evaluated separately for the console and the log file,
                // so both receive the same ordered list.
                OUTPUT_TO_PROCESS_CONSOLE(ProcessId, Messages.Where(m => m.ProcessId == ProcessId).OrderBy(m => m.CreatedDate).ToList());
                OUTPUT_TO_PROCESS_LOGFILE(ProcessId, Messages.Where(m => m.ProcessId == ProcessId).OrderBy(m => m.CreatedDate).ToList());
            }

            // The local mirror is sorted by CreatedDate across all processes, so messages of
            // different processes interleave by time.
            List<VeltevikMessage> messages = Messages.Where(m => m.Level <= Const.MessageLevels.Debug).OrderBy(m => m.CreatedDate).ToList();
            if (messages.Count > 0)
                OnLocalMessages(messages);

            // Only controls bound to a process that had messages in this batch are repainted.
            foreach (Control ctrl in ControlRegistry)
            {
                if (ctrl.Tag != null
                    && !VeltevikUtils.IsTypeOf(ctrl.Tag, typeof(ProcessBase))
                    && VeltevikUtils.IsTypeOrSubclassOf(ctrl.Tag, typeof(ProcessBase))
                    && ProcessIDs.Contains((ctrl.Tag as ProcessBase).ID))
                {
                    ctrl.Refresh();
                }
            }
        }
        /// <summary>
        /// Stores the new status on the matching cached service; a status for an unknown service ID
        /// is dropped before any control is touched.
        /// </summary>
        private void DataService_Progress(VeltevikDataServiceStatus Status)
        {
            DataServiceBase ser = DataServiceInstances.Find(p => p.ID == Status.ServiceId);
            if (ser == null)
                return;

            ser.ServiceStatus = Status;
            // A control whose tag passes the exact DataServiceBase check is refreshed for any
            // service; others only when their service ID matches.
            foreach (Control ctrl in ControlRegistry)
            {
                if (ctrl.Tag != null)
                {
                    if (VeltevikUtils.IsTypeOf(ctrl.Tag, typeof(DataServiceBase)))
                    {
                        //Refresh ganze Tabelle
                        ctrl.Refresh();
                    }
                    else if (VeltevikUtils.IsTypeOrSubclassOf(ctrl.Tag, typeof(DataServiceBase))
                            && (ctrl.Tag as DataServiceBase).ID == ser.ID)
                    {
                        //Refresh nur das eine Element
                        ctrl.Refresh();
                    };
                }
            }
        }
        /// <summary>
        /// Same flow as Process_Messages, grouped by ServiceId instead of ProcessId.
        /// </summary>
        private void DataService_Messages(List<VeltevikMessage> Messages)
        {
            if (Messages.Count == 0)
                return;

            // Each distinct service ID gets one console write and one log write with its own
            // messages in CreatedDate order.
            List<int> ServiceIDs = Messages.Select<VeltevikMessage, int>(m => m.ServiceId).Distinct().ToList();

            foreach (int ServiceId in ServiceIDs)
            {
                OUTPUT_TO_DATASERVICE_CONSOLE(ServiceId, Messages.Where(m => m.ServiceId == ServiceId).OrderBy(m => m.CreatedDate).ToList());
                OUTPUT_TO_DATASERVICE_LOGFILE(ServiceId, Messages.Where(m => m.ServiceId == ServiceId).OrderBy(m => m.CreatedDate).ToList());
            }

            // Only messages at or below Debug level reach the local console and log, in time order
            // across all services.
            List<VeltevikMessage> messages = Messages.Where(m => m.Level <= Const.MessageLevels.Debug).OrderBy(m => m.CreatedDate).ToList();
            if (messages.Count > 0)
                OnLocalMessages(messages);

            foreach (Control ctrl in ControlRegistry)
            {
                // Repaints controls bound to a specific service that appeared in the batch; a
                // control with the exact-type tag is not refreshed here.
                if (ctrl.Tag != null
                    && !VeltevikUtils.IsTypeOf(ctrl.Tag, typeof(DataServiceBase))
                    && VeltevikUtils.IsTypeOrSubclassOf(ctrl.Tag, typeof(DataServiceBase))
                    && ServiceIDs.Contains((ctrl.Tag as DataServiceBase).ID))
                {
                    ctrl.Refresh();
                }
            }
        }

        #endregion

        #region GUI HANDLER

        /// <summary>
        /// Resolves an object of type T from an event sender: the sender itself when it is a T,
        /// otherwise the value of its public instance Tag property when that is a T.
        /// </summary>
        private T GetSenderTag<T>(object sender)
        {
            object result = null;

            if (VeltevikUtils.IsTypeOrSubclassOf(sender, typeof(T)))
            {
                result = (T)sender;
            }
            else
            {   
                // Reflection lets any sender type with a Tag property work, such as a tree node
                // Tag holding a tracing control.
                PropertyInfo pi = sender.GetType().GetProperty("Tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);
                if (pi != null)
                {
                    object val = pi.GetValue(sender, null);
                    if (val != null && VeltevikUtils.IsTypeOrSubclassOf(val, typeof(T)))
                        result = (T)val;
                }
            }
            // A sender that is neither a T nor carries one in Tag raises a localized exception
            // instead of returning null.
            if (result == null)
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoProcessInfo"));

            return (T)result;
        }
        /// <summary>
        /// Replaces the right-hand panel content with the selected node's control; the panel is
        /// cleared first, so a node without a usable tag leaves it empty.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            splitContainer2.Panel1.Controls.Clear();
            if (e.Node.Tag != null)
            {
                // Only a tag whose type is UserControl itself or whose direct base type is
                // UserControl is hosted.
                if (e.Node.Tag.GetType().BaseType == typeof(UserControl) || e.Node.Tag.GetType() == typeof(UserControl))
                {
                    UserControl userCtrl = (UserControl)e.Node.Tag;

                    splitContainer2.Panel1.Controls.Add(userCtrl);
                    // Fill docking after adding makes the control take the whole panel.
                    userCtrl.Dock = DockStyle.Fill;
                    userCtrl.Refresh();
                }
            }
        }
        /// <summary>
        /// Each check below is a separate if, not else-if, so a tag passing several type checks
        /// runs every matching branch in turn.
        /// </summary>
        private void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A tracing control tag opens the properties of the data service stored in the
            // control's own Tag; on OK the data service branch is rebuilt.
            if (e.Node.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(e.Node.Tag, typeof(DataServiceTracingControl)))
            {
                DataServiceBase dbase = GetSenderTag<DataServiceBase>(e.Node.Tag);
                if (ShowDataServiceProperties(dbase) == System.Windows.Forms.DialogResult.OK)
                    Refresh_TreeNode_DataServices();
            }

            if (e.Node.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(e.Node.Tag, typeof(ProcessTracingControl)))
            {
                // Same for a process tracing control: the process is read from the control's Tag
                // and the process branch is rebuilt after OK.
                ProcessBase pbase = GetSenderTag<ProcessBase>(e.Node.Tag);
                if (ShowProcessProperties(pbase) == System.Windows.Forms.DialogResult.OK)
                    Refresh_TreeNode_Processes();
            }

            // bei Verbindungen
            if (e.Node.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(e.Node.Tag, typeof(ConnectionBase)))
            {
                // A connection ID above zero marks an existing connection; zero or less marks the
                // tree's template for a new connection of that type.
                if ((e.Node.Tag as ConnectionBase).ID > 0)
                {
                    // Edits the cached instance rather than the node tag, so the dialog starts
                    // from the copy held in ConnectionInstances.
                    ConnectionBase conn = ConnectionInstances.Find(item => item.ID == (e.Node.Tag as ConnectionBase).ID);
                    if (conn != null)
                    {
                        ClassPropertyForm<ConnectionBase> editConnectionForm = new ClassPropertyForm<ConnectionBase>(conn);
                        editConnectionForm.SaveMethod = new ReturnValueDelegateWithProgress<int, ConnectionBase>(SaveConnection);
                        editConnectionForm.ValidateMethod = new ReturnValueDelegate<Exception, ConnectionBase>(ValidateConnection);
                        
                        if (editConnectionForm.ShowDialog() == DialogResult.OK)
                        {
                            try
                            {
                                //refresh connection
                                // The proxy call runs on the UI thread, so the form blocks until the
                                // server answers.
                                ConnectionBase refreshed = Server.ServiceProxy.GET_Connection(conn.ID);
                                // The stale copy is removed by ID before the fresh one is added,
                                // so the list keeps one entry per ID; the refreshed one moves to
                                // the end.
                                int index = ConnectionInstances.FindIndex(item => item.ID == conn.ID);
                                if (index > -1)
                                    ConnectionInstances.RemoveAt(index);
                                conn = refreshed;
                                ConnectionInstances.Add(conn);
                                Refresh_TreeNode_Connections();
                            }
                            catch (Exception exp)
                            {
                                OnLocalError(exp);
                            }
                        }
                    }
                }
                else
                {
                    // The node tag only provides the type: a fresh instance of the same concrete
                    // type is created, which requires a parameterless constructor.
                    ConnectionBase newconn = (ConnectionBase)Activator.CreateInstance(e.Node.Tag.GetType());
                    ClassPropertyForm<ConnectionBase> editConnectionForm = new ClassPropertyForm<ConnectionBase>(newconn);
                    editConnectionForm.SaveMethod = new ReturnValueDelegateWithProgress<int, ConnectionBase>(SaveConnection);
                    editConnectionForm.ValidateMethod = new ReturnValueDelegate<Exception, ConnectionBase>(ValidateConnection);

                    if (editConnectionForm.ShowDialog() == DialogResult.OK)
                    {
                        //refresh connection
                        newconn = Server.ServiceProxy.GET_Connection(newconn.ID);
                        ConnectionInstances.Add(newconn);
                        Refresh_TreeNode_Connections();
                    }
                }
            }
            // bei Datenquellen
            if (e.Node.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(e.Node.Tag, typeof(DataServiceBase)))
            {
                // A data service template node yields a new instance of its concrete type, edited
                // in the properties dialog.
                DataServiceBase newdbase = (DataServiceBase)Activator.CreateInstance(e.Node.Tag.GetType());
                if (ShowDataServiceProperties(newdbase) == System.Windows.Forms.DialogResult.OK)
                {
                    // The new service is marked as not local before it joins the shared list and
                    // the tree is rebuilt.
                    newdbase.SetLocalObject(false);
                    DataServiceInstances.Add(newdbase);
                    Refresh_TreeNode_DataServices();
                }
            }
            // bei Prozessen
            if (e.Node.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(e.Node.Tag, typeof(ProcessBase)))
            {
                // Same flow for processes: new instance of the template's type, marked not local
                // after OK, then cached and shown.
                ProcessBase newpbase = (ProcessBase)Activator.CreateInstance(e.Node.Tag.GetType());
                if (ShowProcessProperties(newpbase) == System.Windows.Forms.DialogResult.OK)
                {
                    newpbase.SetLocalObject(false);
                    ProcessInstances.Add(newpbase);
                    Refresh_TreeNode_Processes();
                }
            }
        }

        #endregion

        #region CONTROL MENU HANDLER
        #region Startseite
        /// <summary>
        /// Pushes the local global config to the server, reads the stored config back, requeries
        /// the licence state, and rebuilds everything except plugins.
        /// </summary>
        private void NodeDatabase_Update_Click(object sender, EventArgs e)
        {
            try
            {
                Server.ServiceProxy.SET_GlobalConfig(VeltevikGlobalConfig.Instance.Params, false, true);
                // Reading back after the push makes the local copy match what the server kept,
                // including values it changed itself.
                VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();
                VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                Refresh_All_Without_Plugins();
            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        #endregion
        #region Server
        #region MenuItems

        /// <summary>
        /// Updates the version and online labels through their callbacks when set, then sets the
        /// root icon from the job timer state.
        /// </summary>
        private void ChangeVersionLabel()
        {
            if (SetVersionLabel != null)
            {
                string sVersion = VeltevikGlobalConfig.Instance.CurrentVersion;
                if (sVersion.Length > 2)
                    sVersion = sVersion.Substring(0, sVersion.Length - 2);
                sVersion = sVersion + " - " + VeltevikGlobalConfig.Instance.LicenceType;
                SetVersionLabel(sVersion);
            }
            if (SetOnlineLabel != null)
            {
                SetOnlineLabel(GarriVioOnlineStatus);
            }

            // Any reply other than this fixed literal, null included, selects icon 18; the literal
            // selects icon 0, matching the start and stop handlers.
            if (Server.ServiceProxy.GET_Jobtimer_Status() != "gestartet")
            {
                rootNode.SelectedImageIndex = 18;
                rootNode.ImageIndex = 18;
            }
            else
            {
                rootNode.SelectedImageIndex = 0;
                rootNode.ImageIndex = 0;
            }
        }
        private void rootNode_Disconnect_Click(object sender, EventArgs e)
        {
            DisconnectServer();            
        }
        /// <summary>
        /// Asks the server for both timer states each time the menu opens, so the start and stop
        /// items reflect the live state.
        /// </summary>
        private void rootNode_ContextMenu_Popup(object sender, EventArgs e)
        {
            bool jobTimerStarted = Server.ServiceProxy.GET_Jobtimer_Status() == "gestartet";

            // Positions 2 and 3 are the job timer start and stop items, 5 and 6 the data service
            // ones; these indexes must match the menu's build order.
            rootNode.ContextMenu.MenuItems[2].Enabled = !jobTimerStarted;
            rootNode.ContextMenu.MenuItems[3].Enabled = jobTimerStarted;

            bool dataServiceTimerStarted = Server.ServiceProxy.GET_DataServicetimer_Status() == "gestartet";

            rootNode.ContextMenu.MenuItems[5].Enabled = !dataServiceTimerStarted;
            rootNode.ContextMenu.MenuItems[6].Enabled = dataServiceTimerStarted;
        }
        private void rootNode_ProcessStarten_Click(object sender, EventArgs e)
        {
            try
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartJobRunner"));
                // The configured interval is multiplied by 1000 before sending: a setting of 30
                // sends 30000.
                Server.ServiceProxy.START_Jobtimer(VeltevikGlobalConfig.Instance.JobTimerInterval * 1000);
                OnResult(GlobalLocalizedStrings.Localize("MSG_JobRunnerStarted"));
                // Sets the same icon that ChangeVersionLabel picks for a running timer, without
                // asking the server again.
                rootNode.SelectedImageIndex = 0;
                rootNode.ImageIndex = 0;

            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        private void rootNode_ProcessStoppen_Click(object sender, EventArgs e)
        {
            try
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StopJobRunner"));
                Server.ServiceProxy.STOP_Jobtimer();
                OnResult(GlobalLocalizedStrings.Localize("MSG_JobRunnerStopped"));
                // Icon 18 is the one ChangeVersionLabel shows when the timer does not report the
                // started literal.
                rootNode.SelectedImageIndex = 18;
                rootNode.ImageIndex = 18;
            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        private void rootNode_DataServiceStarten_Click(object sender, EventArgs e)
        {
            try
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartServiceRunner"));
                // Same scaling as the job timer: the configured value times 1000.
                Server.ServiceProxy.START_DataServicetimer(VeltevikGlobalConfig.Instance.DataServiceTimerInterval * 1000);
                OnResult(GlobalLocalizedStrings.Localize("MSG_ServiceRunnerStarted"));
            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        private void rootNode_DataServiceStoppen_Click(object sender, EventArgs e)
        {
            try
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StopServiceRunner"));
                Server.ServiceProxy.STOP_DataServicetimer();
                OnResult(GlobalLocalizedStrings.Localize("MSG_ServiceRunnerStopped"));
            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        /// <summary>
        /// Loads the current server config into the shared instance, edits it in a property dialog,
        /// saves through the server, and reloads it all on OK.
        /// </summary>
        private void rootNode_Eigenschaften_Click(object sender, EventArgs e)
        {
            try
            {
                // Loading first makes the dialog show the server's stored values rather than an
                // outdated local copy.
                VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();
                ClassPropertyForm<VeltevikGlobalConfig> editForm = new ClassPropertyForm<VeltevikGlobalConfig>(VeltevikGlobalConfig.Instance);
                editForm.SaveMethod = new ReturnValueDelegateWithProgress<int, VeltevikGlobalConfig>((config, ProgressMessage) =>
                {
                    // The save callback pushes the edited params with both flags false, unlike the
                    // database update handlers which pass true as the third argument.
                    Server.ServiceProxy.SET_GlobalConfig(config.Params, false, false);
                    return 0;
                });
                editForm.ValidateMethod = new ReturnValueDelegate<Exception, VeltevikGlobalConfig>(ValidateConfig);

                if (editForm.ShowDialog() == DialogResult.OK)
                {
                    // After OK the server's copy is read back, so the shared instance holds
                    // exactly what was stored.
                    VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();
                    VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                    Refresh_All_Without_Plugins();
                }
            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        /// <summary>
        /// Asks for confirmation, then runs the send in the background; OnAction marshals its
        /// status updates onto the UI thread.
        /// </summary>
        private void rootNode_SendErrorReport_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_ReportSending"), GlobalLocalizedStrings.Localize("MSG_ReportSending"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                RunAsynch(() =>
                {
                    try
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_SendMail"));
                        // The cutoff is the moment three days before the current local time.
                        Server.ServiceProxy.SEND_ErrorReportMail(DateTime.Now.AddDays(-3));
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));

                    }
                    catch (Exception exp)
                    {
                        OnLocalError(exp);
                    }
                }, true);
        }
        /// <summary>
        /// Same flow as the error report, but sending the warning report for the same three-day
        /// window.
        /// </summary>
        private void rootNode_SendWarningReport_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_ReportSending"), GlobalLocalizedStrings.Localize("MSG_ReportSending"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                RunAsynch(() =>
                {
                    try
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_SendMail"));
                        Server.ServiceProxy.SEND_WarningReportMail(DateTime.Now.AddDays(-3));
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                    }
                    catch (Exception exp)
                    {
                        OnLocalError(exp);
                    }
                }, true);
        }
        /// <summary>
        /// Same flow again for the status report with the same cutoff.
        /// </summary>
        private void rootNode_SendStatusReport_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_ReportSending"), GlobalLocalizedStrings.Localize("MSG_ReportSending"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                RunAsynch(() =>
                {
                    try
                    {
                        OnAction(GlobalLocalizedStrings.Localize("MSG_SendMail"));
                        Server.ServiceProxy.SEND_StatusReportMail(DateTime.Now.AddDays(-3));
                        OnAction(GlobalLocalizedStrings.Localize("Ready"));
                    }
                    catch (Exception exp)
                    {
                        OnLocalError(exp);
                    }
                }, true);
        }
        /// <summary>
        /// After confirmation, runs the same push, reload, licence query and refresh sequence as
        /// NodeDatabase_Update_Click, but without its try/catch.
        /// </summary>
        private void rootNode_UpdateDatabase_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_UpdateDatabaseShort"), GlobalLocalizedStrings.Localize("Refresh"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                Server.ServiceProxy.SET_GlobalConfig(VeltevikGlobalConfig.Instance.Params, false, true);
                VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();
                VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                Refresh_All_Without_Plugins();
            }
        }
        #endregion
        #endregion
        #region User
        /// <summary>
        /// Opens a property dialog for a new user wrapped in a user config; saving and validation
        /// go through SaveUser and ValidateUser.
        /// </summary>
        private void User_Add_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog only opens when the sender is a menu item whose Tag is set; a sender
                // that is not a MenuItem throws here and lands in the outer catch.
                if ((sender as MenuItem).Tag != null)
                {
                    VeltevikUserConfig newuserConfig = new VeltevikUserConfig(new VeltevikUser());
                    ClassPropertyForm<VeltevikUserConfig> editForm = new ClassPropertyForm<VeltevikUserConfig>(newuserConfig);
                    editForm.SaveMethod = new ReturnValueDelegateWithProgress<int, VeltevikUserConfig>(SaveUser);
                    editForm.ValidateMethod = new ReturnValueDelegate<Exception, VeltevikUserConfig>(ValidateUser);
                    if (editForm.ShowDialog() == DialogResult.OK)
                    {
                        // On OK the users node's control is refreshed; the cast and refresh are
                        // wrapped so any failure there is ignored and the dialog result stands.
                        try
                        {
                            ((VeltevikUserControl)NodeUsers.Tag).Refresh();
                        }
                        catch { }
                    }
                }
            }
            catch (Exception exp)
            {
                OnLocalError(exp);
            }
        }
        #endregion
        #endregion
    }
}
