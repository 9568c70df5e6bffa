/*
 * Builds the server form's navigation tree and the handlers that keep its views current.
 * InitTreeView creates a root node for the connected server and puts a view control on the Tag of
 * most nodes. It wires each control's refresh and change events back to methods of the form. Two
 * DynamicListView instances read the form's ProcessInstances and DataServiceInstances lists, and
 * the log, store and mapping views receive those same lists. Loading events report progress
 * through OnAction and pass their flag to SetEnabledTo. Scheduled-action events reload
 * HasScheduledActions from the server and then redraw the matching tree nodes on the form's
 * thread.
 */
namespace VELTEVIK.Administrator.Forms
{
	using System;
	using System.Windows.Forms;
	using VELTEVIK.Administrator.Controls;
	using System.Collections.Generic;
	using VELTEVIK.Types;
	using VELTEVIK.Types.Delegates;
	using System.Threading;
	using System.Reflection;

	using VELTEVIK.Common;
	using VELTEVIK.Common.Licence;
	using VELTEVIK.Common.Controls;
	using System.Timers;

	public partial class ServerForm : System.Windows.Forms.Form
	{

		/// <summary>
		/// Builds the whole tree in one pass and should run once, because each call adds another
		/// subscription to the tree view's events. Child nodes are attached to their parents as
		/// they are built, so the order of the regions is the order shown in the tree.
		/// </summary>
		private void InitTreeView()
		{
			// Any exception goes to OnLocalError and ends the build. Nodes already added stay in
			// the tree. For example, if the job timer status call throws, nothing is added at all,
			// because rootNode only joins the tree after the process list is set up.
			try
			{
				
				this.treeView1.AfterSelect += new TreeViewEventHandler(treeView1_AfterSelect);
				this.treeView1.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(treeView1_NodeMouseDoubleClick);

				// ImageList must be set before nodes are created with image indexes, or those
				// indexes have nothing to point at.
				treeView1.ImageList = imageList1;
				treeView1.ShowNodeToolTips = true;
				treeView1.ItemHeight = 24;

				#region Wurzelnode

				// The caption uses this.ServerInfo explicitly, because a local variable of the
				// same name, declared further down, hides the form member throughout this block.
				rootNode = new TreeNode(this.ServerInfo.DisplayString, 0, 0);       
				// One server round trip at build time. Any status string other than the compared
				// value switches the root to image 18. The icon is not changed again in this
				// method.
				if (Server.ServiceProxy.GET_Jobtimer_Status() != "gestartet")
				{
					rootNode.SelectedImageIndex = 18;
					rootNode.ImageIndex = 18;
				}
             
				// Separator items are created from the "-" caption. The groups in this menu are:
				// disconnect, job runner, service runner, reports, and then refresh, database
				// update and properties.
				rootNode.ContextMenu = new ContextMenu();

				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Disconnect"), new EventHandler(this.rootNode_Disconnect_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem("-"));

				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartJobRunner"), new EventHandler(this.rootNode_ProcessStarten_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopJobRunner"), new EventHandler(this.rootNode_ProcessStoppen_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem("-"));

				// The licence check is evaluated once, when the menu is built. These two items
				// keep that Enabled value unless something else changes it later.
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartServiceRunner"), new EventHandler(this.rootNode_DataServiceStarten_Click)) { Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion });
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopServiceRunner"), new EventHandler(this.rootNode_DataServiceStoppen_Click)) { Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion });
				rootNode.ContextMenu.MenuItems.Add(new MenuItem("-"));

				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_SendErrorReport"), new EventHandler(this.rootNode_SendErrorReport_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_SendWarningsReport"), new EventHandler(this.rootNode_SendWarningReport_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_SendStatusReport"), new EventHandler(this.rootNode_SendStatusReport_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem("-"));

				// This refresh item calls a method directly through an anonymous delegate, so it
				// has no named click handler.
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("Refresh"),
					delegate(object s, EventArgs e) { this.Refresh_All_Without_Plugins(); }));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_UpdateDatabase"), new EventHandler(this.rootNode_UpdateDatabase_Click)));
				rootNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), new EventHandler(this.rootNode_Eigenschaften_Click)));
				// Popup is raised each time the menu opens, so the handler can adjust items at
				// that moment rather than at build time.
				rootNode.ContextMenu.Popup += new EventHandler(rootNode_ContextMenu_Popup);

				rootNode.ToolTipText = TreeViewTooltip;


				#endregion

				#region ProcessNode (ListView)

				// This list is the view for both the root node and the Processes node. Its rows
				// come from ProcessInstances through GetDataMethod.
				processList = new DynamicListView<VELTEVIK.Types.ProcessBase>();

				// The lambda reads the field each time it is called, so the list sees whatever
				// collection ProcessInstances holds at refresh time.
				processList.GetDataMethod = () => { return ProcessInstances; };

				// The ID column identifies rows, which presumably lets a refresh match an existing
				// item to the same process.
				processList.IdColumns.Add("ID");

				// Rows are grouped by each process's SourceAdapterName value.
				processList.GroupMember = "SourceAdapterName";

				// Each pair maps a column header to a member path. Dotted paths such as
				// ProcessStatus.CountTotal reach into the nested status object, so these columns
				// depend on ProcessStatus being loaded.
				processList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
				{
					new KeyValuePair<string,string>("ID", "ID"),
					new KeyValuePair<string,string>("Name", "Name"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Description"), "InternalName"),
					new KeyValuePair<string,string>("Status", "ProcessStatus.StatusName"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Total"), "ProcessStatus.CountTotal"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Successful"), "ProcessStatus.CountSuccessful"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Repeat"), "ProcessStatus.CountRepeat"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("Error"), "ProcessStatus.CountFailed"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Done"), "ProcessStatus.CountDone"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Remaining"), "ProcessStatus.CountRemaining")
				});

				// The default action opens the properties dialog for one process. The tree node is
				// refreshed only when that dialog returns OK.
				processList.DefaultAction = (s, proc) =>
				{
					if (ShowProcessProperties(proc) == DialogResult.OK)
					{
						Refresh_TreeNode_Processes();
					}
				};

				processList.GetContexMenuDelegate = GetProcessContextMenu;

				processList.GetMultiContexMenuDelegate = GetMultiProcessContextMenu;

				// MultiSelect is on, so a selection of several rows uses
				// GetMultiContexMenuDelegate instead of the single-item menu.
				processList.MultiSelect = true;
				
				// Status is loaded lazily, one server call per item, and only while it is null.
				// After that the cached status is reused on later refreshes unless it is reset to
				// null.
				processList.BeforeItemRefresh = (proc, li) =>
				{
					if (proc.ProcessStatus == null)
						proc.ProcessStatus = Server.ServiceProxy.GET_ProcessStatus(proc.ID);
				};

				processList.Dock = DockStyle.Fill;

				
				// Sort column 1 is the second ColumnMember entry, Name, if Sort counts columns in
				// that order. The false argument is passed as given.
				processList.Sort(1, false);

				// The same processList instance is also placed on NodeProcesses. Sorting,
				// selection and grouping are therefore shared by both nodes.
				rootNode.Tag = processList;

				ControlRegistry.Add(processList);

				#endregion

				// The interval is 3000 ms. The timer is created and subscribed but not started
				// here. Because no SynchronizingObject is set, Elapsed runs on a thread-pool
				// thread.
				this.RefreshProcessListTimer = new System.Timers.Timer(3000);
				this.RefreshProcessListTimer.Elapsed += this.RefreshProcessListTimer_Elapsed;
				

				treeView1.Nodes.Add(rootNode);

				#region Datenbank Node

				// The Database node groups the server info, users, queue, log, store, mapping and
				// changed-data views. It is added under the root once all its children exist.
				this.NodeDatabase = new TreeNode(GlobalLocalizedStrings.Localize("Database"), 1, 1);
				NodeDatabase.ContextMenu = new ContextMenu();
				NodeDatabase.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("Refresh"), new EventHandler(this.NodeDatabase_Update_Click)));
				NodeDatabase.ToolTipText = TreeViewTooltip;


				#region Server Node

				NodeServer = new TreeNode("GarriVio", 0, 0);
				// This local name hides the form's ServerInfo member for the rest of the try
				// block. From here on, ServerInfo means this control.
				ServerInfoControl ServerInfo = new ServerInfoControl(Server);

				ServerInfo.RefreshInfoList += new LocalEventDelegate<bool>(this.InfoControl_RefreshInfoList);

				NodeServer.Tag = ServerInfo;

				NodeDatabase.Nodes.Add(NodeServer);

				#endregion

				#region Benutzer Node

				// The user view gets its save and validation logic from the form's SaveUser and
				// ValidateUser methods rather than supplying its own.
				NodeUsers = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_VeltevikUser"), 19, 19);
				VeltevikUserControl VeltevikUserView = new VeltevikUserControl(Server);
				VeltevikUserView.RefreshUserList += new LocalEventDelegate<bool>(this.UserControl_RefreshUserList);
				VeltevikUserView.SaveMethod = SaveUser;
				VeltevikUserView.ValidateMethod = ValidateUser;
				NodeUsers.Tag = VeltevikUserView;


				NodeUsers.ContextMenu = new ContextMenu();
				// The view control is stored on the menu item's Tag, so a click handler can reach
				// it from the sender. The queue, log and store delete items below use the same
				// pattern.
				NodeUsers.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_AddUser"), new EventHandler(this.User_Add_Click)) { Tag = VeltevikUserView });
				
				NodeDatabase.Nodes.Add(NodeUsers);
				#endregion

				#region Actions Node

				NodeActionQueue = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_ProcessQueue"), 2, 2);
				ActionQueueControl ActionQueueView = new ActionQueueControl(Server);
				ActionQueueView.RefreshActionList += new LocalEventDelegate<bool>(this.ActionControl_RefreshActionList);
				// This event carries process IDs whose scheduled-action flag may have changed. It
				// is handled by ActionControl_RefreshProcessHasScheduledActions.
				ActionQueueView.RefreshProcessHasScheduledActions += ActionControl_RefreshProcessHasScheduledActions;
				NodeActionQueue.Tag = ActionQueueView;


				NodeActionQueue.ContextMenu = new ContextMenu();
				NodeActionQueue.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.ActionQueue_Delete_Click)) { Tag = ActionQueueView});

				NodeDatabase.Nodes.Add(NodeActionQueue);

				#endregion

				#region DataService Queue

				NodeDataServiceQueue = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_DataserviceQueue"), 2, 2);
				DataServiceQueueControl dataServiceQueueControl = new DataServiceQueueControl(Server);
				dataServiceQueueControl.RefreshServiceActionList += ServiceControl_RefreshServiceActionList;
				
				// This is the data service counterpart of the process event above. It carries data
				// service IDs.
				dataServiceQueueControl.RefreshDataServiceHasScheduledActions += this.ServiceControl_RefreshDataServiceHasScheduledActions;
				NodeDataServiceQueue.Tag = dataServiceQueueControl;

				NodeDataServiceQueue.ContextMenu = new ContextMenu();
				NodeDataServiceQueue.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.ServiceActionQueue_Delete_Click)) { Tag = dataServiceQueueControl });

				NodeDatabase.Nodes.Add(NodeDataServiceQueue);

				#endregion

				#region LogViewerControls

				// The process log and data service log nodes use the same control type, the same
				// lists and the same handlers. They differ only in which log kind they suppress,
				// NoServiceLogs here and NoProcessLogs below.
				NodeProcessLogViewer = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_ProcessLogs"), 4, 4);
				LogViewerControl ProcessLogView = new LogViewerControl(Server);
				ProcessLogView.RefreshLogList += new LocalEventDelegate<bool>(this.LogControl_RefreshLogList);
				ProcessLogView.ExportLogList += new LocalEventDelegate<bool>(this.LogControl_ExportLogList);
				// The log views receive references to both instance lists, presumably to name the
				// processes and services their entries refer to.
				ProcessLogView.ProcessList = ProcessInstances;
				ProcessLogView.DataServiceList = DataServiceInstances;
				ProcessLogView.NoServiceLogs = true;
				NodeProcessLogViewer.Tag = ProcessLogView;

				NodeProcessLogViewer.ContextMenu = new ContextMenu();
				NodeProcessLogViewer.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.ProcessLog_Delete_Click)) { Tag = ProcessLogView });

				NodeDatabase.Nodes.Add(NodeProcessLogViewer);

				NodeDataServiceLogViewer = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_DataserviceLogs"), 3, 3);
				LogViewerControl DataServiceLogView = new LogViewerControl(Server);
				DataServiceLogView.RefreshLogList += new LocalEventDelegate<bool>(this.LogControl_RefreshLogList);
				DataServiceLogView.ExportLogList += new LocalEventDelegate<bool>(this.LogControl_ExportLogList);
				DataServiceLogView.ProcessList = ProcessInstances;
				DataServiceLogView.DataServiceList = DataServiceInstances;
				DataServiceLogView.NoProcessLogs = true;
				NodeDataServiceLogViewer.Tag = DataServiceLogView;

				NodeDataServiceLogViewer.ContextMenu = new ContextMenu();
				NodeDataServiceLogViewer.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.DataServiceLog_Delete_Click)) { Tag = DataServiceLogView });
				
				NodeDatabase.Nodes.Add(NodeDataServiceLogViewer);

				#endregion

				#region Store
				
				// The IntData, mapping and changed-data views get ProcessInstances only, not the
				// data service list.
				NodeDataStore = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_IntData"), 11, 11);
				IntDataViewerControl IntDataView = new IntDataViewerControl(Server);
				IntDataView.RefreshIntDataList += new LocalEventDelegate<bool>(this.IntDataControl_RefreshIntDataList);
				IntDataView.ProcessList = ProcessInstances;
				NodeDataStore.Tag = IntDataView;

				NodeDataStore.ContextMenu = new ContextMenu();
				NodeDataStore.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.DataStore_Delete_Click)) { Tag = IntDataView });

				NodeDatabase.Nodes.Add(NodeDataStore);
				
				NodeDataMapping = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_DataMapping"), 14, 14);
				DataMappingViewerControl DataMapView = new DataMappingViewerControl(Server);
				DataMapView.RefreshMappingList += new LocalEventDelegate<bool>(this.DataMappingControl_RefreshDataMappingList);
				DataMapView.ProcessList = ProcessInstances;
				this.NodeDataMapping.Tag = DataMapView;

				NodeDatabase.Nodes.Add(NodeDataMapping);

				// This node has no Tag or context menu set in this method.
				NodeDataServiceStore = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_DataserviceResult"), 13, 13);

				NodeDatabase.Nodes.Add(NodeDataServiceStore);
				
				NodeChangedData = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_ChangedData"), 12, 12);
				ChangedDataViewerControl ChangedDataView = new ChangedDataViewerControl(Server);
				ChangedDataView.RefreshChangedDataList += new LocalEventDelegate<bool>(this.ChangedDataControl_RefreshChangedDataList);
				ChangedDataView.ProcessList = ProcessInstances;
				this.NodeChangedData.Tag = ChangedDataView;

				NodeDatabase.Nodes.Add(NodeChangedData);

				#endregion

				// The Database node is attached only after all its children, so the tree gets the
				// finished subtree in one step.
				rootNode.Nodes.Add(NodeDatabase);

				#endregion

				#region Connections

				// The Connections, Processes and Data services nodes each offer a refresh item
				// that calls its own Refresh method with true.
				NodeConnections = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_Connections"), 1, 1);
				NodeConnections.ContextMenu = new ContextMenu();
				NodeConnections.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("Refresh"),
					delegate(object s, EventArgs e) { this.Refresh_Connections(true); }));
				NodeConnections.ToolTipText = TreeViewTooltip;

				rootNode.Nodes.Add(NodeConnections);
				#endregion

				#region Processes

				NodeProcesses = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_Processes"), 1, 1);
				NodeProcesses.ContextMenu = new ContextMenu();
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("Refresh"),
					delegate(object s, EventArgs e) { this.Refresh_Processes(true); }));
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ImportProcess"),
					delegate(object s, EventArgs e) { this.Process_Import_Clicked(); }));
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem("-"));
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAllSchedules"),
					delegate(object s, EventArgs e) { this.Processes_Start_Schedule_Clicked(); }));
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopAllSchedules"),
					delegate(object s, EventArgs e) { this.Processes_Stop_Schedule_Clicked(); }));
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem("-"));
				NodeProcesses.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAllManual"),
					delegate(object s, EventArgs e) { this.Processes_Start_Clicked(); }));
				// NodeProcesses shows the same processList as the root node, not a separate list.
				NodeProcesses.Tag = processList;
				NodeProcesses.ToolTipText = TreeViewTooltip;

				rootNode.Nodes.Add(NodeProcesses);
				#endregion

				#region Dataservices
				NodeDataServices = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_Dataservices"), 1, 1);
				NodeDataServices.ContextMenu = new ContextMenu();
				
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("Refresh"),
					delegate(object s, EventArgs e) { this.Refresh_DataServices(true); }));
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ImportService"),
					delegate(object s, EventArgs e) { this.DataService_Import_Clicked(); }));
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem("-"));
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAllSchedules"),
					delegate(object s, EventArgs e) { this.DataServices_Start_Schedule_Clicked(); }));
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopAllSchedules"),
					delegate(object s, EventArgs e) { this.DataServices_Stop_Schedule_Clicked(); }));
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem("-"));
				NodeDataServices.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartAllManual"),
					delegate(object s, EventArgs e) { this.DataServices_Start_Clicked(); }));
				NodeDataServices.ToolTipText = TreeViewTooltip;

				#region Dataservice List

				// This list mirrors the process list, but its column paths go through
				// ServiceStatus. It also has no Repeat column, so it has one column fewer.
				DynamicListView<DataServiceBase> datalist = new DynamicListView<DataServiceBase>();

				datalist.GetDataMethod = () => { return DataServiceInstances; };

				datalist.IdColumns.Add("ID");

				datalist.GroupMember = "SourceAdapterName";
				datalist.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
				{
					new KeyValuePair<string,string>("ID", "ID"),
					new KeyValuePair<string,string>("Name", "Name"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Description"), "InternalName"),
					new KeyValuePair<string,string>("Status", "ServiceStatus.StatusName"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Total"), "ServiceStatus.CountTotal"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Successful"), "ServiceStatus.CountSuccessful"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("Error"), "ServiceStatus.CountFailed"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Done"), "ServiceStatus.CountDone"),
					new KeyValuePair<string,string>(GlobalLocalizedStrings.Localize("COL_Remaining"), "ServiceStatus.CountRemaining")
				});

				// As with processes, the Data services node is refreshed only when the properties
				// dialog returns OK.
				datalist.DefaultAction = (s, service) =>
				{
					if (ShowDataServiceProperties(service) == DialogResult.OK)
					{
						Refresh_TreeNode_DataServices();
					}
				};

				datalist.GetContexMenuDelegate = GetDataServiceContextMenu;

				datalist.GetMultiContexMenuDelegate = GetMultiDataServiceContextMenu;

				datalist.MultiSelect = true;
				
				// Service status is fetched lazily, and only while ServiceStatus is null.
				datalist.BeforeItemRefresh = (service, li) =>
				{
					if (service.ServiceStatus == null)
						service.ServiceStatus = Server.ServiceProxy.GET_DataServiceStatus(service.ID);
				};

				datalist.Dock = DockStyle.Fill;

				// Unlike processList, this list is placed only on the Data services node. It is
				// not sorted here, and no timer refreshes it.
				NodeDataServices.Tag = datalist;

				ControlRegistry.Add(datalist);

				#endregion
                      
				rootNode.Nodes.Add(NodeDataServices);

				#endregion

				#region Plugins

				// The plugin nodes are plain containers. No Tag, menu or tooltip is set on them
				// here.
				NodePlugins = new TreeNode("Plugins", 1, 1);
				rootNode.Nodes.Add(NodePlugins);

				NodePluginsConnections = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_ConnectionPlugins"), 1, 1);
				NodePlugins.Nodes.Add(NodePluginsConnections);

				NodePluginsProcesses = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_ProcessPlugins"), 1, 1);
				NodePlugins.Nodes.Add(NodePluginsProcesses);

				NodePluginsDataServices = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_DataservicePlugins"), 1, 1);
				NodePlugins.Nodes.Add(NodePluginsDataServices);

				#endregion

				#region ResourceFiles
				
				NodeResourcesFiles = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_SetupResources"), 16, 16);
				ResourcesFilesControl ResFileView = new ResourcesFilesControl(Server);
				ResFileView.RefresFileList += new LocalEventDelegate<bool>(this.ResourcesFilesControl_RefreshFileList);
				// Creating a process or data service from a resource file is reported through
				// typed events carrying the new object.
				ResFileView.NewProcessByResourceFile += new LocalEventDelegate<VELTEVIK.Types.ProcessBase>(ResourcesFilesControl_NewProcessByResourceFile);
				ResFileView.NewDataServiceByResourceFile += new LocalEventDelegate<VELTEVIK.Types.DataServiceBase>(ResourcesFilesControl_NewDataServiceByResourceFile);
				this.NodeResourcesFiles.Tag = ResFileView;

				rootNode.Nodes.Add(NodeResourcesFiles);
				#endregion

				#region LogFiles

				NodeLogFiles = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_LogFiles"), 5, 5);
				LogFilesControl LogFileView = new LogFilesControl(Server);
				// The log file view reuses the resource files refresh handler rather than having
				// one of its own.
				LogFileView.RefresFileList += new LocalEventDelegate<bool>(this.ResourcesFilesControl_RefreshFileList);
				this.NodeLogFiles.Tag = LogFileView;

				rootNode.Nodes.Add(NodeLogFiles);
				#endregion

				#region Hilfe
				// The help node is held only in a local variable, so nothing else in the form
				// keeps a reference to it.
				TreeNode NodeHilfe = new TreeNode(GlobalLocalizedStrings.Localize("CAPT_Help"), 17, 17);
				var HilfeView = new HelpControl();
				NodeHilfe.Tag = HilfeView;

				rootNode.Nodes.Add(NodeHilfe);
				#endregion

			}
			catch(Exception err)
			{
				// Errors are passed to OnLocalError, so a failed build does not throw out of
				// InitTreeView.
				this.OnLocalError(err);
			}
		}

		/// <summary>
		/// Runs on a timer thread. The lock keeps overlapping ticks from refreshing processList at
		/// the same time. The null check covers ticks that happen before the list exists.
		/// </summary>
		private void RefreshProcessListTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock(this.RefreshProcessListLock)
				if (processList != null)
					processList.Refresh();
		}

		/// <summary>
		/// false shows the queue-loading message and true shows Ready. The same flag goes to
		/// SetEnabledTo, so the form's enabled state follows the load state.
		/// </summary>
		private void ServiceControl_RefreshServiceActionList(object sender, bool args)
		{
			if (!args) OnAction(GlobalLocalizedStrings.Localize("MSG_LoadQueue"));
			else OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Each ID costs one server call, but only if a matching instance exists. For example, with
		/// IDs 3 and 7 and only 3 in DataServiceInstances, one call is made and 7 is skipped.
		/// </summary>
		private void ServiceControl_RefreshDataServiceHasScheduledActions(object sender, List<int> args)
		{
			foreach (var ServiceId in args)
			{
				var changedService = DataServiceInstances.Find(s => s.ID == ServiceId);
				if (changedService != null) 
					changedService.HasScheduledActions = Server.ServiceProxy.GET_DataServiceHasScheduledActions(changedService.ID);
			}

			// Invoke runs the node refresh on the form's thread and blocks until it finishes. This
			// lets the handler update the tree even when the event is raised from another thread.
			this.Invoke(new MethodInvoker(Refresh_TreeNode_DataServices));
		}

		/// <summary>
		/// Same pattern as the service queue handler: a loading message for false, Ready for true,
		/// and the flag passed to SetEnabledTo.
		/// </summary>
		private void ActionControl_RefreshActionList(object sender, bool args)
		{
			if (!args) OnAction(GlobalLocalizedStrings.Localize("MSG_LoadQueue"));
			else OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// List.Find returns the first process with the ID, or null. Unknown IDs are skipped
		/// without a server call.
		/// </summary>
		private void ActionControl_RefreshProcessHasScheduledActions(object sender, List<int> args)
		{
			foreach(var ProcessId in args)
			{
				var changedProcess = ProcessInstances.Find(p => p.ID == ProcessId);
				if (changedProcess != null) 
					changedProcess.HasScheduledActions = Server.ServiceProxy.GET_ProcessHasScheduledActions(changedProcess.ID);
			}

			// The tree redraw is marshalled to the form's thread after all flags have been
			// updated, so it happens once per event rather than once per ID.
			this.Invoke(new MethodInvoker(Refresh_TreeNode_Processes));
		}

		/// <summary>
		/// Shared by both log views. Either one loading logs shows the message and toggles the form
		/// through SetEnabledTo.
		/// </summary>
		private void LogControl_RefreshLogList(object sender, bool args)
		{
			if (!args) OnAction(GlobalLocalizedStrings.Localize("MSG_LoadLogs"));
			else OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}
        
		/// <summary>
		/// Export uses the same false-then-true reporting as loading, with its own message while
		/// the export runs.
		/// </summary>
		private void LogControl_ExportLogList(object sender, bool args)
		{
			if (!args) OnAction(GlobalLocalizedStrings.Localize("MSG_ExportLogs"));
			else OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}
	}
}
