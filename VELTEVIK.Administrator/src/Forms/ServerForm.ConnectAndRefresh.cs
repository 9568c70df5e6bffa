/*
 * Logs the administrator in to a server and loads its configuration and plugin data into this
 * form, keeping slow server calls off the UI thread. ConnectAndLogin loops on LoginForm until a
 * login succeeds or the user cancels, and it sets Server and ServerInfo, which every other method
 * here calls through. The Refresh_* methods wrap their work in RunAsynch, which starts a
 * background task, disables the dialog while it runs and logs failures. Each step fetches data
 * from the server and then rebuilds its tree nodes through Invoke on the UI thread. Refresh_All
 * chains the steps in order by waiting on each returned task, while the Deactivate methods walk
 * the static instance lists and clear schedules item by item.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using System.Text.RegularExpressions;

using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.Scs.Client;
using Hik.Communication.Scs.Communication.Messengers;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.ScsServices.Communication.Messages;

using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.ClientServer.Classes;

using VELTEVIK.Types.Delegates;
using VELTEVIK.Types;
using VELTEVIK.ClientServer;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;
using VELTEVIK.Administrator.Classes;

#endregion
namespace VELTEVIK.Administrator.Forms
{
	public partial class ServerForm : Form
	{
        #region Members
		/// <summary>
		/// These lists are static, so each one is shared by every ServerForm and by any class that
		/// reads ServerForm's fields; the Deactivate methods below iterate the Instances lists.
		/// </summary>
		public static List<ConnectionBase> ConnectionTemplates = new List<ConnectionBase>();
		public static List<ConnectionBase> ConnectionInstances = new List<ConnectionBase>();

		public static List<ProcessBase> ProcessTemplates = new List<ProcessBase>();
		public static List<ProcessBase> ProcessInstances = new List<ProcessBase>();

		public static List<DataServiceBase> DataServiceTemplates = new List<DataServiceBase>();
		public static List<DataServiceBase> DataServiceInstances = new List<DataServiceBase>();

        /// <summary>
        /// Refresh_All and Refresh_All_Without_Plugins overwrite the server, process and data
        /// service levels from the global config; no method here changes LocalDebugLevel.
        /// </summary>
        public static int LocalDebugLevel = 4;
        public static int ServerDebugLevel = 4;
        public static int ProcessDebugLevel = 5;
        public static int DataserviceDebugLevel = 5;
        #endregion

        /// <summary>
        /// Returns true once a login succeeds, after showing the form, and returns false when the
        /// user cancels. On success, Server and ServerInfo hold the live connection and its host
        /// info.
        /// </summary>
        private bool ConnectAndLogin()
		{
			bool validLogin = false;
			// One dialog instance is reused for every attempt, so a retry shows the values typed
			// before.
			LoginForm F = new LoginForm() { StartPosition = FormStartPosition.CenterParent };

			// Keeps prompting until a login succeeds or the dialog is cancelled. Every failure is
			// shown below and the loop asks again.
			while (!validLogin)
			{
				// Get username and password
				if (F.ShowDialog() != DialogResult.OK)
					break;

				try
				{
					// Create a client
					VeltevikClient Client = new VeltevikClient();
					// A new client and connection are built on each attempt, so handlers are
					// attached again each time.
					Client.ServerError += new VoidDelegate<ScsRemoteException>(Server_Error);
					Client.ServerMessage += new VoidDelegate<VeltevikMessage>(Server_Message);
					Client.ProcessMessages += new VoidDelegate<List<VeltevikMessage>>(Process_Messages);
					Client.ProcessStatusChanged += Process_Progress;
					Client.DataServiceMessages += new VoidDelegate<List<VeltevikMessage>>(DataService_Messages);
					Client.DataServiceStatusChanged += DataService_Progress;

					// Get the server IP
					HostInfo hostInfo = HostInfo.FromHostnameOrAddress(F.IPAddress);
					// A null result is treated as a failed lookup and reported with the resolve
					// message.
					if(hostInfo == null)
						throw new Exception(GlobalLocalizedStrings.Localize("ERR_ResolvingServer"));

					// Connect
					Server = ScsServiceClientBuilder.CreateClient<IGarriVio>(new ScsTcpEndPoint(hostInfo.PrimaryIpAddress, F.Port), Client);
					// Both in milliseconds: 10 s to connect, 30 s per call.
					Server.ConnectTimeout = 10000;
					Server.Timeout = 30000;
					// The handlers are attached before Connect() so that the Connected event of
					// this connection is not missed.
					Server.Disconnected += new EventHandler(Server_Disconnected);
					Server.Connected += new EventHandler(Server_Connected);

					try 
					{
						// Exceptions other than a timeout pass straight to the outer catch with
						// their own message.
						Server.Connect();
					}
					catch (TimeoutException) 
					{
						// Turned into a localized message, which the outer catch shows before the
						// next attempt.
						throw new Exception(GlobalLocalizedStrings.Localize("ERR_ReachServer"));
					}

					if (Server.ServiceProxy.Login(F.Username, F.Password))
					{
						// Valid username and password
						ServerInfo = Server.ServiceProxy.GET_ServerHostInfo();
						this.Text = ServerInfo.DisplayString;
						// Exit loop
						validLogin = true;
					}
					else
					{
						// Disconnects before reporting bad credentials so the next attempt starts
						// on a new connection.
						Server.Disconnect();
						throw new Exception(GlobalLocalizedStrings.Localize("ERR_Credentials"));
					}
				}
				catch (Exception E)
				{
					// Inform user of the error
					MessageBox.Show(VeltevikUtils.FormatException(E), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// validLogin stays false only when the loop ended through a cancelled dialog, because
			// failed attempts are caught and the loop asks again. In that case Close is posted
			// with BeginInvoke, so it runs from the message queue after this method has returned
			// false.
			if (validLogin)
			{
				// Show form
				this.Show();
				return true;
			}
			else
			{
				// Close
				this.BeginInvoke((MethodInvoker)(() => this.Close()));
				
				return false;
			}
		}


		/// <summary>
		/// Runs the action on a thread-pool task and returns that task. The dialog is disabled only
		/// when DialogIsDisabled does not already report it, and it is re-enabled only by the call
		/// that disabled it. Example: if an outer call disabled the dialog and DialogIsDisabled
		/// reports that, an inner call it waits on skips both steps, and the dialog comes back only
		/// when the outer action ends.
		/// </summary>
		private Task RunAsynch(Action action, bool disableDialog = true)
        {
            return Task.Factory.StartNew(() =>
            {
                bool stateChanged = false;
                // Disable controls
                if (disableDialog && !DialogIsDisabled)
                {
                    stateChanged = true;
                    SetEnabledTo(false);
                }

                try
                {
                    // Execute action
                    action.Invoke();
                }
                catch (Exception E)
                {
                    // Write to local log
                    string method = Regex.Match(action.Method.Name, "<.*>").Value;
                    // The regex keeps the text from the first '<' to the last '>' of the
                    // delegate's method name, for example '<Refresh_All>' from
                    // '<Refresh_All>b__5'.
                    OnLocalError(new Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_Method"), method) + Environment.NewLine + E.Message));
                    // Rethrowing faults the returned task, so a caller's Wait() gets an
                    // AggregateException. The error is also logged here first, because callers
                    // that never wait would not see it.
                    throw new Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_Method"), method), E);
                }
                finally
                {
                    // Enable controls
                    if (stateChanged)
                        SetEnabledTo(true);
                }
            });
        }



        /// <summary>
        /// Starts the full reload and returns at once. The task is not kept, so failures surface
        /// only through OnLocalError. ForceExpandTreeView also expands the top-level nodes at the
        /// end.
        /// </summary>
        private void Refresh_All(bool ForceExpandTreeView = false)
		{
			RunAsynch(() =>
			{
				try
				{
					// Query global config
					VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();

                    // Until the first setup is done, the admin has to complete the config form
                    // before anything else loads.
                    if (!VeltevikGlobalConfig.Instance.FirstInitDone)
                    {
                        MessageBox.Show(GlobalLocalizedStrings.Localize("MSG_FirstInitRequired"), "",MessageBoxButtons.OK, MessageBoxIcon.Information);
                        VeltevikGlobalConfig F = VeltevikGlobalConfig.Instance; 
                        // Cancelling returns from the whole action, so nothing is loaded and
                        // ChangeVersionLabel below is not reached.
                        if (new ClassPropertyForm<VeltevikGlobalConfig>(F)
                        {
							ValidateMethod = ValidateConfig,
							SaveMethod = (VeltevikGlobalConfig config, VoidDelegate<string> ProgressMessage) =>
                        		{
                                    // Set version
                                    config.Version = VeltevikGlobalConfig.Instance.CurrentVersion;

                                    // Save Server
                                    Server.ServiceProxy.SET_GlobalConfig(config.Params, true, false);
                                    // Query
                                    VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();
                        			// The licence state is queried again after the saved config
                        			// has been read back from the server.
                        			VeltevikLicenceInfo.Instance.QueryLicenceState(false);

                                    return 0;
                        		}
                        }.ShowDialog() != DialogResult.OK)
                            return;
                    }

                    // Check if GarriVio is online
                    GarriVioOnlineStatus = Server.ServiceProxy.RUN_ConnectionCheck();

                    // Check for updates
                    if (VeltevikGlobalConfig.Instance.Version != VeltevikGlobalConfig.Instance.CurrentVersion)
                    {
                        // Declining leaves Version and CurrentVersion different, so the question
                        // is asked again on the next full refresh.
                        if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_UpdateDatabase"), "Version", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            // Version is updated locally and then sent with the Params. The flags
                            // passed to SET_GlobalConfig here are (false, true), the reverse of
                            // the first-time save.
                            VeltevikGlobalConfig.Instance.Version = VeltevikGlobalConfig.Instance.CurrentVersion;
                            // Save Server
                            Server.ServiceProxy.SET_GlobalConfig(VeltevikGlobalConfig.Instance.Params, false, true);
                            // Query
                            VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();
                        	VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                        }
                    }

                    // Get logging level
                    ServerDebugLevel = (int)VeltevikGlobalConfig.Instance.LogLevelServer;
                    ProcessDebugLevel = (int)VeltevikGlobalConfig.Instance.LogLevelProcesses;
                    DataserviceDebugLevel = (int)VeltevikGlobalConfig.Instance.LogLevelDataServices;

					// Sync assemblies
					Refresh_Connection_Assemblies(false).Wait();
					// Each Wait() makes these steps run one after another on this worker thread:
					// plugin assemblies first, then connections, processes and data services. A
					// failing step logs its own error, Wait rethrows it as an AggregateException,
					// and the catch below skips the remaining steps.
					Refresh_Process_Assemblies(false).Wait();
					// Refresh data
					Refresh_Connections(false).Wait();
					Refresh_Processes(false).Wait();
					Refresh_DataServices(false).Wait();

					// Tree nodes may only be touched on the UI thread, hence the Invoke.
					if (ForceExpandTreeView)
						this.Invoke((MethodInvoker)(() =>
						{
							this.rootNode.Expand();
							this.NodeDatabase.Expand();
							this.NodeConnections.Expand();
							this.NodeProcesses.Expand();
							this.NodeDataServices.Expand();
							this.NodePlugins.Expand();
						}));

					// Calls the AfterSelect handler with rootNode as if the root had been chosen;
					// the tree's SelectedNode is not changed by this.
					this.Invoke((MethodInvoker)(() => treeView1_AfterSelect(this.treeView1, new TreeViewEventArgs(rootNode))));
					// Sent only after every load step succeeded. Refresh_All_Without_Plugins never
					// sends it.
					Server.ServiceProxy.SET_ReadyForReceive();
					OnAction(GlobalLocalizedStrings.Localize("Ready"));

				}
				catch (Exception E)
				{
					// Error
					OnLocalError(E);
				}
                // Reached both after success and after a caught error, but not after a cancelled
                // first-time setup.
                this.Invoke((MethodInvoker)(() => ChangeVersionLabel()));
            }, true);
		}

        /// <summary>
        /// Uses the config already held locally. It neither queries the server config nor syncs
        /// assemblies, and only rebuilds the plugin nodes from the lists already loaded.
        /// </summary>
        private void Refresh_All_Without_Plugins()
		{
			RunAsynch(() =>
			{
				try
				{
					// Get logging level
					ServerDebugLevel = (int)VeltevikGlobalConfig.Instance.LogLevelServer;
					ProcessDebugLevel = (int)VeltevikGlobalConfig.Instance.LogLevelProcesses;
					DataserviceDebugLevel = (int)VeltevikGlobalConfig.Instance.LogLevelDataServices;

					// The plugin nodes are rebuilt from the lists already in memory, before the
					// connection, process and data service data is reloaded from the server.
					this.Invoke((MethodInvoker)(() => Refresh_TreeNode_ConnectionPlugins()));
					this.Invoke((MethodInvoker)(() => Refresh_TreeNode_ProcessPlugins()));
					this.Invoke((MethodInvoker)(() => Refresh_TreeNode_DataServicesPlugins()));

					// Refresh data
					Refresh_Connections(false).Wait();
					Refresh_Processes(false).Wait();
					Refresh_DataServices(false).Wait();
					OnAction(GlobalLocalizedStrings.Localize("Ready"));

				}
				catch (Exception E)
				{
					// Error
					OnLocalError(E);
				}
                // Runs after both success and a caught error, as in Refresh_All.
                this.Invoke((MethodInvoker)(() => ChangeVersionLabel()));
            }, true);
		}
		
        /// <summary>
        /// Syncs the connection plugin assemblies in the background and redraws their tree node;
        /// the returned task lets Refresh_All wait on it.
        /// </summary>
        private Task Refresh_Connection_Assemblies(bool IsSingleOperation = true)
		{
			return RunAsynch(new Action(() =>
			{
				OnAction(GlobalLocalizedStrings.Localize("MSG_SyncConnectionPlugins"));
				// SynchConnectionPlugins runs on the worker thread; only the tree update is sent
				// to the UI thread with Invoke.
				SynchConnectionPlugins();
				this.Invoke((MethodInvoker)(() => Refresh_TreeNode_ConnectionPlugins()));
				// Callers chaining several steps pass false so that "Ready" is shown once, at the
				// end of the chain.
				if (IsSingleOperation)
					OnAction(GlobalLocalizedStrings.Localize("Ready"));
			}), true);
		}

		private Task Refresh_Process_Assemblies(bool IsSingleOperation = true)
		{
			return RunAsynch(new Action(() =>
			{
				OnAction(GlobalLocalizedStrings.Localize("MSG_SyncProcessPlugins"));
				SynchProcessPlugins();
				// A process plugin sync is followed by rebuilding both the process and the data
				// service plugin nodes, so Refresh_All needs only these two sync steps.
				this.Invoke((MethodInvoker)(() => Refresh_TreeNode_ProcessPlugins()));
				this.Invoke((MethodInvoker)(() => Refresh_TreeNode_DataServicesPlugins()));
				if (IsSingleOperation)
					OnAction(GlobalLocalizedStrings.Localize("Ready"));
			}), true);
		}

		/// <summary>
		/// Loads connections from the server and then rebuilds their tree node; Refresh_Processes
		/// and Refresh_DataServices follow the same pattern.
		/// </summary>
		private Task Refresh_Connections(bool IsSingleOperation = true)
		{
			return RunAsynch(new Action(() =>
			{
                OnAction(GlobalLocalizedStrings.Localize("MSG_LoadConnections"));
                QueryConnections();
                this.Invoke((MethodInvoker)(() => Refresh_TreeNode_Connections()));
				if (IsSingleOperation)
					OnAction(GlobalLocalizedStrings.Localize("Ready"));
			}), true);
		}

		private Task Refresh_Processes(bool IsSingleOperation = true)
		{
			return RunAsynch(new Action(() =>
			{
                OnAction(GlobalLocalizedStrings.Localize("MSG_LoadProcesses"));
				QueryProcesses();
				this.Invoke((MethodInvoker)(() => Refresh_TreeNode_Processes()));
				if (IsSingleOperation)
					OnAction(GlobalLocalizedStrings.Localize("Ready"));
			}), true);
		}

		private Task Refresh_DataServices(bool IsSingleOperation = true)
		{
			return RunAsynch(new Action(() =>
			{
                OnAction(GlobalLocalizedStrings.Localize("MSG_LoadDataservices"));
                QueryDataServices();
                this.Invoke((MethodInvoker)(() => Refresh_TreeNode_DataServices()));
                if (IsSingleOperation)
                    OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }), true);
		}

		/// <summary>
		/// Runs on the calling thread without RunAsynch; the Invoke at the end works from either
		/// the UI thread or a worker.
		/// </summary>
		private void DeactivateProcessSchedules()
		{
			OnAction(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules"));
			// Each item is handled in its own try, so one failure is logged and the loop goes on
			// with the rest.
			foreach (ProcessBase process in ProcessInstances)
			{
				try
				{
					// Running actions prevent deactivation
					if (Server.ServiceProxy.GET_Action_List(process.ID, null, ActionStatus.InProgress, null, null, null, null, null, null, null).Count > 0)
						throw new Exception(GlobalLocalizedStrings.Localize("ERR_DeactivateProcessSchedules"));

					// Remove pending actions
					Server.ServiceProxy.DELETE_Actions(process.ID, null, ActionStatus.Pending, null, null, null, "");
					// Pending actions are deleted before the schedule flag is saved; if the delete
					// throws, the flag stays set on the server.
					Server.ServiceProxy.SAVE_ProcessScheduled(process.ID, false);
					// Local flags change only after both server calls succeeded, so the tree keeps
					// showing the server state for items that failed.
					process.IsScheduled = false;
					process.HasScheduledActions = false;
				}
				catch (Exception E)
				{
					OnLocalError(E);
				}
			}
			// The tree is rebuilt once after the loop, showing the items that succeeded and those
			// that failed together.
			this.Invoke((MethodInvoker)(() => Refresh_TreeNode_Processes()));
			OnAction(GlobalLocalizedStrings.Localize("Ready"));
		}

		/// <summary>
		/// Same steps as DeactivateProcessSchedules, applied to DataServiceInstances with the
		/// service action calls.
		/// </summary>
		private void DeactivateDataServiceSchedules()
		{
			OnAction(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules"));
			foreach (DataServiceBase dataService in DataServiceInstances)
			{
				try
				{
					// Running actions prevent deactivation
					if (Server.ServiceProxy.GET_ServiceAction_List(dataService.ID, ServiceActionStatus.InProgress, null, null, null, null, null, null, null).Count > 0)
						throw new Exception(GlobalLocalizedStrings.Localize("ERR_DeactivateServiceSchedules"));

					// Remove pending actions
					Server.ServiceProxy.DELETE_ServiceActions(dataService.ID, null, ServiceActionStatus.Pending, null, null, null, "");
					Server.ServiceProxy.SAVE_DataServiceScheduled(dataService.ID, false);
					dataService.IsScheduled = false;
					dataService.HasScheduledActions = false;
				}
				catch (Exception E)
				{
					OnLocalError(E);
				}
			}
			this.Invoke((MethodInvoker)(() => Refresh_TreeNode_DataServices()));
			OnAction(GlobalLocalizedStrings.Localize("Ready"));
		}


        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// components holds imageList1, which InitializeComponent creates with it, so disposing
			// components releases the image list; base.Dispose handles the child controls.
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerForm));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.PnlFeatures = new System.Windows.Forms.Panel();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.label1 = new System.Windows.Forms.Label();
			this.PnlStatus = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.panel5 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.panel6 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tpLocalOutput = new System.Windows.Forms.TabPage();
			this.tpServerConsole = new System.Windows.Forms.TabPage();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.PnlFeatures.SuspendLayout();
			this.PnlStatus.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.panel5.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
			this.splitContainer1.Panel1.Controls.Add(this.PnlFeatures);
			this.splitContainer1.Panel1.Controls.Add(this.PnlStatus);
			// 
			// splitContainer1.Panel2
			// 
			resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
			// 
			// PnlFeatures
			// 
			resources.ApplyResources(this.PnlFeatures, "PnlFeatures");
			this.PnlFeatures.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PnlFeatures.Controls.Add(this.treeView1);
			this.PnlFeatures.Controls.Add(this.label1);
			this.PnlFeatures.Name = "PnlFeatures";
			// 
			// treeView1
			// 
			resources.ApplyResources(this.treeView1, "treeView1");
			this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeView1.Name = "treeView1";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.label1.Name = "label1";
			// 
			// PnlStatus
			// 
			resources.ApplyResources(this.PnlStatus, "PnlStatus");
			this.PnlStatus.BackColor = System.Drawing.SystemColors.Window;
			this.PnlStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PnlStatus.Controls.Add(this.panel1);
			this.PnlStatus.Controls.Add(this.panel5);
			this.PnlStatus.Controls.Add(this.label3);
			this.PnlStatus.Name = "PnlStatus";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.pictureBox2);
			this.panel1.Name = "panel1";
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Image = global::VELTEVIK.Administrator.Properties.Resources.sage;
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// panel5
			// 
			resources.ApplyResources(this.panel5, "panel5");
			this.panel5.BackColor = System.Drawing.SystemColors.Window;
			this.panel5.Controls.Add(this.panel4);
			this.panel5.Name = "panel5";
			// 
			// panel4
			// 
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Controls.Add(this.lblStatus);
			this.panel4.Controls.Add(this.panel6);
			this.panel4.Name = "panel4";
			// 
			// lblStatus
			// 
			resources.ApplyResources(this.lblStatus, "lblStatus");
			this.lblStatus.Name = "lblStatus";
			// 
			// panel6
			// 
			resources.ApplyResources(this.panel6, "panel6");
			this.panel6.Controls.Add(this.pictureBox1);
			this.panel6.Name = "panel6";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Image = global::VELTEVIK.Administrator.Properties.Resources.Loader;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.label3.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.label3.Name = "label3";
			// 
			// splitContainer2
			// 
			resources.ApplyResources(this.splitContainer2, "splitContainer2");
			this.splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
			this.splitContainer2.Panel1.BackColor = System.Drawing.SystemColors.Control;
			// 
			// splitContainer2.Panel2
			// 
			resources.ApplyResources(this.splitContainer2.Panel2, "splitContainer2.Panel2");
			this.splitContainer2.Panel2.Controls.Add(this.tabControl1);
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.tpLocalOutput);
			this.tabControl1.Controls.Add(this.tpServerConsole);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// tpLocalOutput
			// 
			resources.ApplyResources(this.tpLocalOutput, "tpLocalOutput");
			this.tpLocalOutput.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tpLocalOutput.Name = "tpLocalOutput";
			// 
			// tpServerConsole
			// 
			resources.ApplyResources(this.tpServerConsole, "tpServerConsole");
			this.tpServerConsole.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tpServerConsole.Name = "tpServerConsole";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "VELTEVIK.png");
			this.imageList1.Images.SetKeyName(1, "folder.png");
			this.imageList1.Images.SetKeyName(2, "history.png");
			this.imageList1.Images.SetKeyName(3, "book.png");
			this.imageList1.Images.SetKeyName(4, "book_green.png");
			this.imageList1.Images.SetKeyName(5, "book_orange.png");
			this.imageList1.Images.SetKeyName(6, "puzzle.png");
			this.imageList1.Images.SetKeyName(7, "puzzle_grey.png");
			this.imageList1.Images.SetKeyName(8, "chart.png");
			this.imageList1.Images.SetKeyName(9, "chart_grey.png");
			this.imageList1.Images.SetKeyName(10, "warning.png");
			this.imageList1.Images.SetKeyName(11, "database.png");
			this.imageList1.Images.SetKeyName(12, "database_add.png");
			this.imageList1.Images.SetKeyName(13, "database_chart.png");
			this.imageList1.Images.SetKeyName(14, "arrow_refresh.png");
			this.imageList1.Images.SetKeyName(15, "globe.png");
			this.imageList1.Images.SetKeyName(16, "resources.png");
			this.imageList1.Images.SetKeyName(17, "info_button.png");
			this.imageList1.Images.SetKeyName(18, "VELTEVIK_Inactive.png");
			this.imageList1.Images.SetKeyName(19, "users.png");
			// 
			// ServerForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.DoubleBuffered = true;
			this.Name = "ServerForm";
			this.ShowIcon = false;
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.PnlFeatures.ResumeLayout(false);
			this.PnlStatus.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.panel5.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.splitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

        #endregion
	}
}
