/*
 * Rebuilds the data-service branches of the console's tree view and builds the tree nodes and
 * context menus for processes and data services. Refresh_TreeNode_DataServices records which child
 * nodes under four root nodes are expanded, clears those roots and refills them from
 * DataServiceInstances, grouping services by adapter name, then re-expands the matching group
 * nodes. Each node's Tag carries a control (tracking, queue, log or mapping viewer), and tracking
 * controls are cached in ControlRegistry and reused by ID. Context menus keep their object in Tag,
 * and their Popup handlers ask the server for pending scheduled actions. OnLoad connects, loads
 * global config and licence values, and only then builds the tree.
 */
namespace VELTEVIK.Administrator.Forms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Hik.Communication.Scs.Client;
    using Hik.Communication.ScsServices.Client;
    using VELTEVIK.Administrator.Controls;
    using VELTEVIK.ClientServer.Interfaces;
    using VELTEVIK.Common.Licence;
    using VELTEVIK.Types;

    public partial class ServerForm : Form
    {
        #region fields

        private bool _DebugMode = true;
        /// <summary>
        /// Localized once when the form is created and appended to the tooltips of nodes whose
        /// schedule is active with queued actions or inactive; the active-without-queue tooltip
        /// omits it.
        /// </summary>
        string TreeViewTooltip = GlobalLocalizedStrings.Localize("TooltipContext");

        #endregion fields

        #region properties

        public Delegates.VoidDelegate<string> SetVersionLabel { get; set; }

        public Delegates.VoidDelegate<bool> SetOnlineLabel { get; set; }

        public Delegates.VoidDelegate DisconnectServer { get; set; }

        #endregion properties

        #region constructors

        public ServerForm()
        {
            InitializeComponent();
            // The form always opens maximized, whatever size the designer gives it.
            this.WindowState = FormWindowState.Maximized;
        }

        #endregion constructors

        #region QueueList

        /// <summary>
        /// Every tree change goes through treeView1.Invoke, which runs the change on the control's
        /// UI thread and waits for it, so the method can be called from a worker thread and its
        /// steps still happen in order.
        /// </summary>
        private void Refresh_TreeNode_DataServices()
        {
            // One list per root branch collects the text of its expanded direct children before
            // the branch is cleared, so the user's expansion state can be restored after the
            // rebuild.
            List<string> expansionListService = new List<string>();
            List<string> expansionListServiceQueue = new List<string>();
            List<string> expansionListServiceLog = new List<string>();
            List<string> expansionListServiceMapping = new List<string>();

            foreach (TreeNode treeNode in this.NodeDataServices.Nodes)
            {
                if (treeNode.IsExpanded)
                {
                    expansionListService.Add(treeNode.Text);
                }
            }
            foreach (TreeNode treeNode in this.NodeDataServiceQueue.Nodes)
            {
                if (treeNode.IsExpanded)
                {
                    expansionListServiceQueue.Add(treeNode.Text);
                }
            }
            foreach (TreeNode treeNode in this.NodeDataServiceLogViewer.Nodes)
            {
                if (treeNode.IsExpanded)
                {
                    expansionListServiceLog.Add(treeNode.Text);
                }
            }
            foreach (TreeNode treeNode in this.NodeDataServiceStore.Nodes)
            {
                if (treeNode.IsExpanded)
                {
                    expansionListServiceMapping.Add(treeNode.Text);
                }
            }

            // All four branches are emptied before refilling. Without this, each refresh would
            // append a second copy of every node.
            this.treeView1.Invoke((Action)(() => this.NodeDataServices.Nodes.Clear()));

            this.treeView1.Invoke((Action)(() => this.NodeDataServiceQueue.Nodes.Clear()));

            this.treeView1.Invoke((Action)(() => this.NodeDataServiceLogViewer.Nodes.Clear()));

            this.treeView1.Invoke((Action)(() => this.NodeDataServiceStore.Nodes.Clear()));

            // Each dictionary maps an adapter name to that branch's group node, so a group node is
            // created once per branch even though many services add children to it.
            Dictionary<string, TreeNode> DataServicesNodes = new Dictionary<string, TreeNode>();
            Dictionary<string, TreeNode> DataServiceQueueNodes = new Dictionary<string, TreeNode>();
            Dictionary<string, TreeNode> DataServiceLogViewerNodes = new Dictionary<string, TreeNode>();
            Dictionary<string, TreeNode> DataServiceStoreNodes = new Dictionary<string, TreeNode>();

            // Sorting by Name and writing the result back to the field makes nodes appear
            // alphabetically within each group and root, and the same sorted list is then handed
            // to the viewer controls.
            DataServiceInstances = DataServiceInstances.OrderBy(conn => conn.Name).ToList();
            // IDs already handled are skipped, so when the list holds two entries with the same
            // ID, only the first in name order gets nodes.
            List<int> arrId = new List<int>();
            foreach (DataServiceBase service in DataServiceInstances)
            {
                if (!arrId.Contains(service.ID))
                {
                    arrId.Add(service.ID);
                    // A group node is used only when more than two entries in the whole list share
                    // the adapter name. For example, three services with the same adapter go under
                    // one group node, while two with the same adapter sit directly under the root.
                    bool HasAdapterNode = DataServiceInstances.Count(s => s.AdapterName == service.AdapterName) > 2;

                    if (HasAdapterNode)
                    {
                        if (!DataServicesNodes.ContainsKey(service.AdapterName))
                        {
                            DataServicesNodes.Add(service.AdapterName, new TreeNode(service.AdapterName, 1, 1));
                            // The group node is attached to the root the first time its adapter is
                            // seen, so groups appear in the order of their first member by Name.
                            this.treeView1.Invoke((Action)(() => this.NodeDataServices.Nodes.Add(DataServicesNodes[service.AdapterName])));
                        }
                        
                        // GetDataServiceTreeNode supplies the state icon, tooltip, context menu
                        // and cached tracking control for the service node.
                        this.treeView1.Invoke((Action)(() => DataServicesNodes[service.AdapterName].Nodes.Add(this.GetDataServiceTreeNode(service))));
                    }
                    else
                    {
                        this.treeView1.Invoke((Action)(() => this.NodeDataServices.Nodes.Add(this.GetDataServiceTreeNode(service))));
                    }

                    // Queue node for the service, image 2. Its Tag is a queue control bound to
                    // this service ID, and its refresh events are routed to the form's handlers.
                    TreeNode NodeServiceQueue = new TreeNode(service.ToString(),2,2);
                    var trackingControlserviceaq = new DataServiceQueueControl(this.Server);
                    trackingControlserviceaq.RefreshServiceActionList += ServiceControl_RefreshServiceActionList;
                    trackingControlserviceaq.RefreshDataServiceHasScheduledActions += ServiceControl_RefreshDataServiceHasScheduledActions;
                    trackingControlserviceaq.ForDataServiceId = service.ID;
                    trackingControlserviceaq.SetServiceName(service.ToString());
                    trackingControlserviceaq.DataServiceList = DataServiceInstances;

                    NodeServiceQueue.Tag = trackingControlserviceaq;
                    // The Delete item's Tag carries the same queue control, so the click handler
                    // can tell which service queue was chosen.
                    NodeServiceQueue.ContextMenu = new ContextMenu();
                    NodeServiceQueue.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"),
                        new EventHandler(this.ServiceActionQueue_Delete_Click)) { Tag = trackingControlserviceaq });

                    if (HasAdapterNode)
                    {
                        if (!DataServiceQueueNodes.ContainsKey(service.AdapterName))
                        {
                            DataServiceQueueNodes.Add(service.AdapterName, new TreeNode(service.AdapterName, 1, 1));
                            this.treeView1.Invoke((Action)(() => this.NodeDataServiceQueue.Nodes.Add(DataServiceQueueNodes[service.AdapterName])));
                        }
                        this.treeView1.Invoke((Action)(() => DataServiceQueueNodes[service.AdapterName].Nodes.Add(NodeServiceQueue)));

                    }
                    else
                    {
                        this.treeView1.Invoke((Action)(() => this.NodeDataServiceQueue.Nodes.Add(NodeServiceQueue)));
                    }

                    //data service log
                    TreeNode NodeServiceLog = new TreeNode(service.ToString(), 3, 3);
                    // Log node, image 3, with a LogViewerControl bound to the service ID and
                    // sharing the sorted service list.
                    var trackingControlservice = new LogViewerControl(this.Server);
                    trackingControlservice.RefreshLogList += LogControl_RefreshLogList;
                    trackingControlservice.ExportLogList += LogControl_ExportLogList;
                    trackingControlservice.ForDataServiceId = service.ID;
                    trackingControlservice.SetContextName(service.ToString());
                    trackingControlservice.DataServiceList = DataServiceInstances;

                    NodeServiceLog.Tag = trackingControlservice;
                    NodeServiceLog.ContextMenu = new ContextMenu();
                    NodeServiceLog.ContextMenu.MenuItems.Add(new MenuItem(
                        GlobalLocalizedStrings.Localize("MENU_Delete"),
                        new EventHandler(DataServiceLog_Delete_Click)) { Tag = trackingControlservice });

                    if (HasAdapterNode)
                    {
                        if (!DataServiceLogViewerNodes.ContainsKey(service.AdapterName))
                        {
                            DataServiceLogViewerNodes.Add(service.AdapterName, new TreeNode(service.AdapterName, 1, 1));
                            this.treeView1.Invoke((Action)(() => this.NodeDataServiceLogViewer.Nodes.Add(DataServiceLogViewerNodes[service.AdapterName])));
                        }

                        this.treeView1.Invoke((Action)(() => DataServiceLogViewerNodes[service.AdapterName].Nodes.Add(NodeServiceLog)));
                    }
                    else
                    {
                        this.treeView1.Invoke((Action)(() => this.NodeDataServiceLogViewer.Nodes.Add(NodeServiceLog)));
                    }

                    //mapping store
                    if (service.Process != null)
                    {
                        // Mapping nodes (image 13) are created only for services that have a
                        // Process; services without one get no entry in the store branch.
                        TreeNode NodeServiceMapping = new TreeNode(service.ToString(), 13, 13);
                        var trackingControlservicem = new ServiceMappingViewerControl(this.Server);
                        trackingControlservicem.RefreshMappingList += DataMappingControl_RefreshDataMappingList;
                        trackingControlservicem.GetServiceContent += ServiceMappingControl_GetServiceContent;
                        // The mapping viewer is given the process ID, service ID and permission
                        // group of this service.
                        trackingControlservicem.ProcessId = service.Process.ID;
                        trackingControlservicem.ServiceId = service.ID;
                        trackingControlservicem.PermissionGroup = service.PermissionGroup;
                        trackingControlservicem.SetContextName(service.ToString());
                        // The check matches substrings of the full runtime type name including its
                        // namespace, so any type whose name contains one of these fragments is
                        // flagged as global.
                        if (service.GetType().ToString().Contains("DataServiceGlobal") ||
                            service.GetType().ToString().Contains("DataServiceOpportunity") ||
                            service.GetType().ToString().Contains("CRM_Processes")
                            )
                        {
                            trackingControlservicem.IsGlobalService = true;
                        }

                        NodeServiceMapping.Tag = trackingControlservicem;

                        if (HasAdapterNode)
                        {
                            if (!DataServiceStoreNodes.ContainsKey(service.AdapterName))
                            {
                                DataServiceStoreNodes.Add(service.AdapterName, new TreeNode(service.AdapterName, 1, 1));
                                this.treeView1.Invoke((Action)(() => this.NodeDataServiceStore.Nodes.Add(DataServiceStoreNodes[service.AdapterName])));
                            }

                            this.treeView1.Invoke((Action)(() => DataServiceStoreNodes[service.AdapterName].Nodes.Add(NodeServiceMapping)));
                        }
                        else
                        {
                            this.treeView1.Invoke((Action)(() => this.NodeDataServiceStore.Nodes.Add(NodeServiceMapping)));
                        }
                    }
                }
            }

            // Only adapter group nodes are in the dictionaries, so only groups whose text was
            // expanded before the rebuild are expanded again. Service nodes placed directly under
            // a root stay collapsed.
            foreach (var pair in DataServicesNodes)
            {
                if (expansionListService.Contains(pair.Value.Text))
                    this.treeView1.Invoke((Action)(() => pair.Value.Expand()));
            }
            foreach (var pair in DataServiceQueueNodes)
            {
                if (expansionListServiceQueue.Contains(pair.Value.Text))
                    this.treeView1.Invoke((Action)(() => pair.Value.Expand()));
            }
            foreach (var pair in DataServiceLogViewerNodes)
            {
                if (expansionListServiceLog.Contains(pair.Value.Text))
                    this.treeView1.Invoke((Action)(() => pair.Value.Expand()));
            }
            foreach (var pair in DataServiceStoreNodes)
            {
                if (expansionListServiceMapping.Contains(pair.Value.Text))
                    this.treeView1.Invoke((Action)(() => pair.Value.Expand()));
            }

            // The root queue and log nodes also hold viewer controls, which receive the freshly
            // sorted list so they list the same services as the tree.
            if (NodeDataServiceQueue != null)
            {
                (this.NodeDataServiceQueue.Tag as DataServiceQueueControl).DataServiceList = DataServiceInstances;
            }

            if (NodeDataServiceLogViewer != null)
            {
                (this.NodeDataServiceLogViewer.Tag as LogViewerControl).DataServiceList = DataServiceInstances;
            }
        }

        #endregion QueueList

        /// <summary>
        /// Builds the per-process menu and stores the process in both the menu Tag and each item
        /// Tag, so handlers can reach it from either the menu or the clicked item.
        /// </summary>
        private ContextMenu GetProcessContextMenu(ProcessBase proc)
        {
            ContextMenu ctxMenu = new ContextMenu();
            #region schedule

            ctxMenu.Tag = proc;
            // The schedule items are named so the Popup handler can find them by key. Until the
            // menu first opens, both items are enabled only when the process has an active
            // schedule.
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartSchedule"),
                new EventHandler(this.Process_Start_Schedule_Clicked))
            {
                Name = "enable_schedule",
                Tag = proc,
                Enabled = proc.ProcessSchedule != null && proc.ProcessSchedule.Active
            });

            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopSchedule"),
                new EventHandler(this.Process_Stop_Schedule_Clicked))
            {
                Name = "disable_schedule",
                Tag = proc,
                Enabled = proc.ProcessSchedule != null && proc.ProcessSchedule.Active
            });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartManual"),
                new EventHandler(this.Process_Start_Clicked)) { Tag = proc });

            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartSingle"),
                new EventHandler(this.Process_Start_Single_Clicked)) { Tag = proc });                
            
            ctxMenu.MenuItems.Add("-");
            // Export and Copy are enabled only when the licence reports the extended version, and
            // the Clear Results item on data services follows the same rule.
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Export"),
                new EventHandler(this.Process_Export_Clicked)) { Tag = proc,
                Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion
            });
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Copy"),
                new EventHandler(this.Process_Copy_Clicked)) { Tag = proc,
                Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion
            });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"),
                new EventHandler(this.Process_Delete_Clicked)) { Tag = proc });
            #endregion schedule

            #region -dynamic-
            // Public instance methods of the process's runtime type that carry a
            // DisplayNameAttribute become extra menu items. The SortedList orders them
            // alphabetically by display name.
            SortedList<string, MethodInfo> methods = new SortedList<string, MethodInfo>();
            foreach (MethodInfo m in proc.GetType().GetMethods(BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance))
            {
                object[] attrs = m.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true);
                if (attrs.Length > 0)
                {
                    string displayName = ((DisplayNameAttribute)attrs[0]).DisplayName;
                    // SortedList.Add throws ArgumentException when two methods carry the same
                    // display name, which would abort building the menu.
                    methods.Add(displayName, m);
                }
            }
            if (methods.Count > 0)
            {
                // A separator and the dynamic items are added only when at least one attributed
                // method exists.
                ctxMenu.MenuItems.Add("-");
                for (int i = 0; i < methods.Count; i++)
                {
                    // The Tag pairs the process with the MethodInfo, so the one shared click
                    // handler receives both the target object and the method to run.
                    ctxMenu.MenuItems.Add(new MenuItem(methods.Keys[i], new EventHandler(this.Process_DynamicMethod_Clicked)) { Tag = new object[] { proc, methods.Values[i] } });
                }
            }
            #endregion -dynamic-

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem("Version", new EventHandler(Process_Get_Version)) { Tag = proc });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"),
                new EventHandler(this.Process_Properties_Clicked)) { Tag = proc });

            // Runs each time the menu opens and makes a server call, so the Start/Stop state
            // reflects the queue at that moment rather than when the node was built.
            ctxMenu.Popup += delegate(object sender, EventArgs e)
                {
                    ContextMenu _menu = (ContextMenu)sender;
                    ProcessBase process = (ProcessBase)_menu.Tag;
                    if (proc.ProcessSchedule != null && proc.ProcessSchedule.Active)
                    {
                        // Asks the server only for Pending actions with start type Scheduled for
                        // this process ID; every other filter is left empty.
                        var acts = this.Server.ServiceProxy.GET_Action_List(
                             process.ID,
                             new int?(),
                             new ActionStatus?(ActionStatus.Pending),
                             new ActionStartTypes?(ActionStartTypes.Scheduled),
                             new DateTime?(), new DateTime?(), new bool?(),
                             new int?(), new int?(), null);
                        // With no pending scheduled actions, only Start is enabled; with one or
                        // more, only Stop is. For example, acts.Count 0 enables Start and disables
                        // Stop.
                        _menu.MenuItems["enable_schedule"].Enabled = acts.Count <= 0;
                        _menu.MenuItems["disable_schedule"].Enabled = acts.Count > 0;
                    }
                    else
                    {
                        // Without an active schedule, neither Start nor Stop is offered.
                        _menu.MenuItems["enable_schedule"].Enabled = false;
                        _menu.MenuItems["disable_schedule"].Enabled = false;
                    }
                };

            return ctxMenu;
        }

        /// <summary>
        /// Menu for a multi-selection: its items act on the whole list stored in their Tags and
        /// offer only schedule start/stop and manual start.
        /// </summary>
        private ContextMenu GetMultiProcessContextMenu(List<ProcessBase> ProcessList)
        {
            ContextMenu ShortContext = new ContextMenu()
            {
                Tag = ProcessList,
                MenuItems =
                    {
                         new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartSchedules"),new EventHandler(this.ProcessList_Start_Schedule_Clicked)) { Tag = ProcessList},
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopSchedules"),new EventHandler(this.ProcessList_Stop_Schedule_Clicked)) { Tag = ProcessList},
                         new MenuItem("-"),
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartManual"),new EventHandler(this.ProcessList_Start_Clicked)) { Tag = ProcessList}
                    }
            };

            return ShortContext;
        }

        /// <summary>
        /// The icon and tooltip encode the schedule state. Scheduled with queued actions uses image
        /// 6, scheduled with an empty queue uses 10, and unscheduled uses 7.
        /// </summary>
        private TreeNode GetProcessTreeNode(ProcessBase proc)
        {
            TreeNode node;
            if (proc.IsScheduled)
            {
                if (proc.HasScheduledActions)
                {                    
                    node = new TreeNode(proc.ToString(), 6, 6);
                    node.ToolTipText = GlobalLocalizedStrings.Localize("MSG_ScheduleIsActive") + " " + TreeViewTooltip;
                }
                else
                {                    
                    node = new TreeNode(proc.ToString(), 10, 10);
                    node.ToolTipText = GlobalLocalizedStrings.Localize("MSG_ScheduleIsActiveNoQueue");
                }
            }
            else
            {
                node = new TreeNode(proc.ToString(), 7, 7);
                node.ToolTipText = GlobalLocalizedStrings.Localize("MSG_ScheduleIsInactive") + " " + TreeViewTooltip;
            }

            node.ContextMenu = GetProcessContextMenu(proc);

            // Tracking controls are created once per process ID and reused from ControlRegistry on
            // later refreshes, so rebuilding nodes does not create a second control for the same
            // process.
            if (this.FindProcessTrackingControl(proc.ID) == null)
            {
                var trackingControl = new ProcessTracingControl(this.Server, proc);
                // The lookup searches ProcessInstances each time it is called, so the control gets
                // whatever process object currently has that ID rather than the one it was created
                // with.
                trackingControl.GetObjectMethod = id => { return ProcessInstances.Find(p => p.ID == id); };

                this.ControlRegistry.Add(trackingControl);
                node.Tag = trackingControl;
            }
            else
                node.Tag = this.FindProcessTrackingControl(proc.ID);

            return node;
        }

        /// <summary>
        /// Returns the first registered control whose exact type is ProcessTracingControl and whose
        /// Tag is a process with the given ID. Subclasses do not match, because the type comparison
        /// is exact.
        /// </summary>
        private ProcessTracingControl FindProcessTrackingControl(int ID)
        {
            try
            {
                var found = this.ControlRegistry.Find(ctrl => ctrl.Tag != null && ctrl.GetType() == typeof(ProcessTracingControl) && (ctrl.Tag as ProcessBase).ID == ID);
                if (found != null)
                    return (ProcessTracingControl)found;
            }
            catch (Exception ex)
            {
                // Any exception during the search is reported through OnLocalError and the method
                // returns null, which GetProcessTreeNode treats as "not yet registered".
                OnLocalError(ex);
            }
            return null;
        }

        #region ServiceList

        /// <summary>
        /// Mirrors the process menu for data services: both the menu and each item carry the
        /// service in Tag, and the schedule items are named for lookup in Popup.
        /// </summary>
        private ContextMenu GetDataServiceContextMenu(DataServiceBase service)
        {
            ContextMenu ctxMenu = new ContextMenu()
            {
                Tag = service
            };
            #region schedule

            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartSchedule"),
                    new EventHandler(this.DataService_Start_Schedule_Clicked))
            {
                Name = "enable_schedule",
                Tag = service,
                Enabled = service.ServiceSchedule != null && service.ServiceSchedule.Active
            });
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopSchedule"),
                    new EventHandler(this.DataService_Stop_Schedule_Clicked))
            {
                Name = "disable_schedule",
                Tag = service,
                Enabled = service.ServiceSchedule != null && service.ServiceSchedule.Active
            });
            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartManual"),
                new EventHandler(this.DataService_Start_Clicked)) { Tag = service });

            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartSingle"),
                new EventHandler(this.DataService_Start_Single_Clicked)) { Tag = service });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Export"),
                new EventHandler(this.DataService_Export_Clicked))
            {
                Tag = service,
                Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion
            });

            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Copy"),
                new EventHandler(this.DataService_Copy_Clicked))
            {
                Tag = service,
                Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion
            });

            // Clearing results, like Export and Copy, needs the extended licence.
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ClearResults"),
                new EventHandler(this.DataService_Clear_Clicked))
            {
                Tag = service,
                Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion
            });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"),
                new EventHandler(this.DataService_Delete_Clicked)) { Tag = service });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem("Version",
                new EventHandler(DataService_Get_Version)) { Tag = service });

            ctxMenu.MenuItems.Add("-");
            ctxMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"),
                new EventHandler(this.DataService_Properties_Clicked)) { Tag = service });
            #endregion schedule

            // Re-evaluated on every opening with a server query, so Start/Stop follow the current
            // queue rather than the state when the menu was built.
            ctxMenu.Popup += delegate(object sender, EventArgs e)
            {
                ContextMenu _menu = (ContextMenu)sender;
                DataServiceBase _service = (DataServiceBase)_menu.Tag;

                if (service.ServiceSchedule != null && service.ServiceSchedule.Active)
                {
                    // Queries only Pending service actions with start type Scheduled for the
                    // service's ID; the remaining filters are left empty.
                    var acts = this.Server.ServiceProxy.GET_ServiceAction_List(_service.ID,
                                         ServiceActionStatus.Pending,
                                         ServiceActionStartTypes.Scheduled,
                                         new DateTime?(), new DateTime?(), new bool?(),
                                         new int?(), new int?(), null);
                    // Zero pending scheduled actions enables Start only; any pending action
                    // enables Stop only.
                    _menu.MenuItems["enable_schedule"].Enabled = acts.Count <= 0;
                    _menu.MenuItems["disable_schedule"].Enabled = acts.Count > 0;

                }
                else
                {

                    _menu.MenuItems["enable_schedule"].Enabled = false;
                    _menu.MenuItems["disable_schedule"].Enabled = false;
                }
            };
            return ctxMenu;
        }

        /// <summary>
        /// Multi-selection menu for data services, holding the selected list in every item's Tag.
        /// </summary>
        private ContextMenu GetMultiDataServiceContextMenu(List<DataServiceBase> DataServiceList)
        {
            ContextMenu ShortContext = new ContextMenu()
            {
                Tag = DataServiceList,
                MenuItems =
                    {
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartSchedules"),new EventHandler(this.DataServiceList_Start_Schedule_Clicked)) { Tag = DataServiceList},
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StopSchedules"),new EventHandler(this.DataServiceList_Stop_Schedule_Clicked)) { Tag = DataServiceList},
                        new MenuItem("-"),
                        new MenuItem(GlobalLocalizedStrings.Localize("MENU_StartManual"),new EventHandler(this.DataServiceList_Start_Clicked)) { Tag = DataServiceList}
                    }
            };
            return ShortContext;
        }

        /// <summary>
        /// Icons for data services are 8 for scheduled with queued actions, 10 for scheduled with
        /// an empty queue, and 9 for unscheduled. The same tooltip rules as for processes apply.
        /// </summary>
        private TreeNode GetDataServiceTreeNode(DataServiceBase service)
        {
            TreeNode node;
            if (service.IsScheduled)
            {
                if (service.HasScheduledActions)
                {
                    node = new TreeNode(service.ToString(), 8, 8);
                    node.ToolTipText = GlobalLocalizedStrings.Localize("MSG_ScheduleIsActive") + " " + TreeViewTooltip;
                }
                else
                {
                    node = new TreeNode(service.ToString(), 10, 10);
                    node.ToolTipText = GlobalLocalizedStrings.Localize("MSG_ScheduleIsActiveNoQueue");
                }
            }
            else
            {
                node = new TreeNode(service.ToString(), 9, 9);
                node.ToolTipText = GlobalLocalizedStrings.Localize("MSG_ScheduleIsInactive") + " " + TreeViewTooltip;
            }
            node.ContextMenu = this.GetDataServiceContextMenu(service);

            // One DataServiceTracingControl exists per service ID. It is created and registered on
            // first use, and later rebuilds take it from ControlRegistry.
            if (this.FindDataServiceTrackingControl(service.ID) == null)
            {
                var trackingControl = new DataServiceTracingControl(this.Server, service);
                // Looks up the current entry in DataServiceInstances by ID at call time, so the
                // control follows the list after it is re-sorted or reloaded.
                trackingControl.GetObjectMethod = s => { return DataServiceInstances.Find(p => p.ID == s); };

                this.ControlRegistry.Add(trackingControl);
                node.Tag = trackingControl;
            }
            else
                node.Tag = this.FindDataServiceTrackingControl(service.ID);

            return node;
        }

        /// <summary>
        /// Matches only controls of exactly type DataServiceTracingControl whose Tag is a data
        /// service with the given ID. Any exception is reported and treated as not found.
        /// </summary>
        private DataServiceTracingControl FindDataServiceTrackingControl(int ID)
        {
            try
            {
                var found = this.ControlRegistry.Find(ctrl => ctrl.Tag != null && ctrl.GetType() == typeof(DataServiceTracingControl) && (ctrl.Tag as DataServiceBase).ID == ID);
                if (found != null)
                    return (DataServiceTracingControl)found;
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
            return null;
        }

        #endregion ServiceList

        #region events

        protected override void OnLoad(EventArgs e)
        {
            // Consoles are set up before connecting. If ConnectAndLogin fails, no config or
            // licence data is loaded and the tree is never built.
            this.InitConsoles();

            if (this.ConnectAndLogin())
            {
                // Set before the global config and licence data are loaded, so that code reading
                // VeltevikGlobalConfig in this process treats itself as the console side rather
                // than the server.
                VELTEVIK.Common.VeltevikGlobalConfig.Instance.RunOnServer = false;//important
                
                // The server's global parameters replace the local ones, so the GetParam calls
                // below read server values.
                VELTEVIK.Common.VeltevikGlobalConfig.Instance.Params = Server.ServiceProxy.GET_GlobalConfig();

                // The licence object is switched off from querying the connection count and is
                // instead given the serial and count read from the server config.
                VELTEVIK.Common.Licence.VeltevikLicenceInfo.Instance.ForceQueryConnectionCount = false;
                // Falls back to an empty serial when the server has no "GarriVioSerial"
                // parameter.
                VELTEVIK.Common.Licence.VeltevikLicenceInfo.Instance.Serial = VELTEVIK.Common.VeltevikGlobalConfig.Instance.GetParam<String>("GarriVioSerial", "");
                // Falls back to 0 connections when the server has no
                // "GarriVioConnectionCount" parameter.
                VELTEVIK.Common.Licence.VeltevikLicenceInfo.Instance.ConnectionsCount = VELTEVIK.Common.VeltevikGlobalConfig.Instance.GetParam<int>("GarriVioConnectionCount", 0);

                
                // The tree is built only after config and licence data are set, because menu items
                // read IsExtendedVersion while nodes are created.
                this.InitTreeView();
                this.Refresh_All(true);
            }
        }

        /// <summary>
        /// Registry of tracking controls shared by the node builders and Find methods. Controls are
        /// added here and looked up by type and ID; nothing in these members removes them.
        /// </summary>
        private List<System.Windows.Forms.Control> ControlRegistry = new List<System.Windows.Forms.Control>();

        protected override void OnClosing(CancelEventArgs e)
        {
            // Layout is suspended so the form does not re-layout while the connection is torn
            // down.
            this.SuspendLayout();

            // Server can be null here, for example when the form closes before any connection
            // exists, so it is checked before disconnecting. The disconnect happens before the
            // base closing logic runs.
            if (Server != null)
                Server.Disconnect();

            base.OnClosing(e);
        }

        #endregion events

        private Object RefreshProcessListLock = new object();
    }
}
