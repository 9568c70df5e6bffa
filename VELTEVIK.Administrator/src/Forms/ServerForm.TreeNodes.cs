/*
 * Updates the status text when viewer controls report loading progress, and rebuilds the tree
 * nodes for plugin templates, connection instances and process instances. Each refresh handler
 * gets a flag: false shows a loading message, true shows "Ready", and the same flag is passed to
 * SetEnabledTo. Each rebuild method clears its category, re-sorts the backing list by reassigning
 * the field, and adds one node per item. A node's Tag holds its object or viewer control, and its
 * context menu items carry the same object in their Tag so click handlers can find their target.
 * Nodes and controls are built on the calling thread, but every change to the tree is passed
 * through treeView1.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.Administrator.Controls;
using VELTEVIK.ClientServer;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Controls;
using VELTEVIK.Common.Licence;
using VELTEVIK.Types;

namespace VELTEVIK.Administrator.Forms
{
	public partial class ServerForm : Form
	{
		/// <summary>
		/// Raised by the IntDataViewerControl instances wired in Refresh_TreeNode_Processes. A
		/// false flag means loading has started and true means it has finished; the status text and
		/// the enabled state both follow that flag.
		/// </summary>
		void IntDataControl_RefreshIntDataList(object sender, bool args)
		{
			// The test is written as "!= true", so only an explicit true selects "Ready".
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadIntData"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			// This runs after the status text is set, in both branches, so the enabled state
			// always matches the flag.
			SetEnabledTo(args);
		}

		/// <summary>
		/// Wired to each ChangedDataViewerControl built for SQL-backed processes; same
		/// loading/Ready pattern as above.
		/// </summary>
		void ChangedDataControl_RefreshChangedDataList(object sender, bool args)
		{
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadChangedData"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Wired to each DataMappingViewerControl's RefreshMappingList; same loading/Ready pattern
		/// with the data-mapping message.
		/// </summary>
		void DataMappingControl_RefreshDataMappingList(object sender, bool args)
		{
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadDataMappings"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Same loading/Ready pattern, using the results-loading message.
		/// </summary>
		void ServiceMappingControl_GetServiceContent(object sender, bool args)
		{
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadResults"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Same loading/Ready pattern, using the file-loading message.
		/// </summary>
		void ResourcesFilesControl_RefreshFileList(object sender, bool args)
		{
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadFiles"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Same loading/Ready pattern, using the server-loading message.
		/// </summary>
		void InfoControl_RefreshInfoList(object sender, bool args)
		{
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadServer"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Same loading/Ready pattern, using the user-loading message.
		/// </summary>
		void UserControl_RefreshUserList(object sender, bool args)
		{
			if (args != true)
				OnAction(GlobalLocalizedStrings.Localize("MSG_LoadUser"));
			else
				OnAction(GlobalLocalizedStrings.Localize("Ready"));
			SetEnabledTo(args);
		}

		/// <summary>
		/// Receives a process built from a resource file. A null argument is ignored entirely, with
		/// no dialog and no rebuild.
		/// </summary>
		void ResourcesFilesControl_NewProcessByResourceFile(object sender, ProcessBase args)
		{
			if (args != null)
			{
				// Only an OK from the properties dialog keeps the process; any other result
				// discards it.
				if (ShowProcessProperties(args) == DialogResult.OK)
				{
					// SetLocalObject(false) is applied only on the accepted path, before the
					// instance joins ProcessInstances.
					args.SetLocalObject(false);
					ProcessInstances.Add(args);
				}

				// The tree is rebuilt whether or not the dialog was accepted.
				Refresh_TreeNode_Processes();
			}
		}

		/// <summary>
		/// Mirrors the process handler for data services: null is ignored, OK adds the instance to
		/// DataServiceInstances, and the tree is refreshed either way.
		/// </summary>
		void ResourcesFilesControl_NewDataServiceByResourceFile(object sender, DataServiceBase args)
		{
			if (args != null)
			{
				if (ShowDataServiceProperties(args) == DialogResult.OK)
				{
					args.SetLocalObject(false);
					DataServiceInstances.Add(args);
				}

				Refresh_TreeNode_DataServices();
			}
		}

		/// <summary>
		/// Rebuilds the connection-plugin category from ConnectionTemplates, one node per template.
		/// </summary>
		private void Refresh_TreeNode_ConnectionPlugins()
		{
			// Invoke is synchronous, so the clear finishes on the UI thread before any node is
			// added.
			treeView1.Invoke(new Action(()=> NodePluginsConnections.Nodes.Clear()));
			// The field is replaced by a new list sorted by AdapterName, so nodes appear in that
			// order.
			ConnectionTemplates = ConnectionTemplates.OrderBy(conn => conn.AdapterName).ToList();

			foreach (var connection in ConnectionTemplates)
			{
				// Image index 15 is also used for connection instance nodes below.
				var connectionNode = new TreeNode(connection.AdapterName, 15, 15);
				connectionNode.Tag = connection;
				connectionNode.ContextMenu = new ContextMenu();
				// The menu item's Tag carries the template, so Connection_New_Clicked knows which
				// plugin to instantiate.
				connectionNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_NewConnection"), Connection_New_Clicked) { Tag = connection });
				connectionNode.ContextMenu.MenuItems.Add(new MenuItem("-"));
				connectionNode.ContextMenu.MenuItems.Add(new MenuItem("Version", ConnectionPlugin_Get_Version) { Tag = connection });
				connectionNode.ToolTipText = TreeViewTooltip;

				// Only the add is marshalled; the node and its menu are built on the calling
				// thread.
				treeView1.Invoke(new Action(()=> NodePluginsConnections.Nodes.Add(connectionNode)));
			}
		}

		/// <summary>
		/// Same pattern as the connection plugins, using ProcessTemplates, image index 6 and the
		/// new-process menu item.
		/// </summary>
		private void Refresh_TreeNode_ProcessPlugins()
		{
			treeView1.Invoke(new Action(()=> NodePluginsProcesses.Nodes.Clear()));
			ProcessTemplates = ProcessTemplates.OrderBy(proc => proc.AdapterName).ToList();

			foreach (ProcessBase process in ProcessTemplates)
			{
				var processNode = new TreeNode(process.AdapterName, 6, 6);

				processNode.Tag = process;
				processNode.ContextMenu = new ContextMenu();
				processNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_NewProcess"), Process_New_Clicked) { Tag = process });
				processNode.ContextMenu.MenuItems.Add(new MenuItem("-"));
				processNode.ContextMenu.MenuItems.Add(new MenuItem("Version", ProcessPlugin_Get_Version) { Tag = process });
				processNode.ToolTipText = TreeViewTooltip;

				treeView1.Invoke(new Action(()=> NodePluginsProcesses.Nodes.Add(processNode)));
			}
		}

		/// <summary>
		/// Same pattern for data-service templates, with image index 8.
		/// </summary>
		private void Refresh_TreeNode_DataServicesPlugins()
		{
			treeView1.Invoke(new Action(()=> NodePluginsDataServices.Nodes.Clear()));
			DataServiceTemplates = DataServiceTemplates.OrderBy(service => service.AdapterName).ToList();

			foreach (DataServiceBase service in DataServiceTemplates)
			{
				var serviceNode = new TreeNode(service.AdapterName, 8, 8);

				serviceNode.Tag = service;
				serviceNode.ContextMenu = new ContextMenu();
				// The new-data-service item is enabled only when the licence reports the extended
				// version; the template node is listed either way.
				serviceNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_NewDataservice"), DataService_New_Clicked) { Tag = service, Enabled = VeltevikLicenceInfo.Instance.IsExtendedVersion });
				serviceNode.ContextMenu.MenuItems.Add(new MenuItem("-"));
				serviceNode.ContextMenu.MenuItems.Add(new MenuItem("Version", DataServicePlugin_Get_Version) { Tag = service });
				serviceNode.ToolTipText = TreeViewTooltip;

				treeView1.Invoke(new Action(()=> NodePluginsDataServices.Nodes.Add(serviceNode)));
			}
		}

		/// <summary>
		/// Rebuilds the connection-instance category, one node per distinct ID.
		/// </summary>
		private void Refresh_TreeNode_Connections()
		{
			treeView1.Invoke(new Action(()=> NodeConnections.Nodes.Clear()));

			// The licence count is taken from the raw list size before duplicate IDs are skipped.
			// For example, entries with IDs 1, 1 and 2 give a count of 3 but only two nodes.
			VeltevikLicenceInfo.Instance.ConnectionsCount = ConnectionInstances.Count;
			// Sorting by Name decides which entry wins when IDs repeat: the first in name order is
			// shown and later ones are skipped.
			ConnectionInstances = ConnectionInstances.OrderBy(conn => conn.Name).ToList();
			var ConnectionInstanceIds = new List<int>();

			foreach (var connection in ConnectionInstances)
			{
				if (!ConnectionInstanceIds.Contains(connection.ID))
				{
					ConnectionInstanceIds.Add(connection.ID);

					// The label comes from ToString, not Name, so the shown text may differ from
					// the sort key.
					var connectionNode = new TreeNode(connection.ToString(), 15, 15);
					connectionNode.Tag = connection;
					connectionNode.ContextMenu = new ContextMenu();
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Copy"), Connection_Copy_Clicked) { Tag = connection });
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem("-"));
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), Connection_Delete_Clicked) { Tag = connection });
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem("-"));
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem("Version", Connection_Get_Version) { Tag = connection });
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem("-"));
					connectionNode.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), Connection_Properties_Clicked) { Tag = connection });
					connectionNode.ToolTipText = TreeViewTooltip;

					treeView1.Invoke(new Action(()=> NodeConnections.Nodes.Add(connectionNode)));
				}
			}
		}

		/// <summary>
		/// Rebuilds six categories from ProcessInstances: processes, action queue, data store, log
		/// viewer, changed data and data mapping. It keeps the expansion state of adapter group
		/// nodes. Each process always gets a process, action-queue and log node. Data-store and
		/// mapping nodes also need both connection IDs, and a changed-data node further needs SQL
		/// on either side.
		/// </summary>
		private void Refresh_TreeNode_Processes()
		{
			// Check which nodes are expanded
			var ExpandedProcessesNodes = new List<string>();
			// Only node texts are recorded. Later they are compared only against group nodes,
			// whose text is the adapter name, so the expansion of individual process nodes is not
			// restored.
			foreach (TreeNode x in NodeProcesses.Nodes)
				if (x.IsExpanded)
					ExpandedProcessesNodes.Add(x.Text);

			var ExpandedActionQueueNodes = new List<string>();
			foreach (TreeNode x in NodeActionQueue.Nodes)
				if (x.IsExpanded)
					ExpandedActionQueueNodes.Add(x.Text);

			var ExpandedDataStoreNodes = new List<string>();
			foreach (TreeNode x in NodeDataStore.Nodes)
				if (x.IsExpanded)
					ExpandedDataStoreNodes.Add(x.Text);

			var ExpandedProcessLogViewerNodes = new List<string>();
			foreach (TreeNode x in NodeProcessLogViewer.Nodes)
				if (x.IsExpanded)
					ExpandedProcessLogViewerNodes.Add(x.Text);

			var ExpandedChangedDataNodes = new List<string>();
			foreach (TreeNode x in NodeChangedData.Nodes)
				if (x.IsExpanded)
					ExpandedChangedDataNodes.Add(x.Text);

			var ExpandedDataMappingNodes = new List<string>();
			foreach (TreeNode x in NodeDataMapping.Nodes)
				if (x.IsExpanded)
					ExpandedDataMappingNodes.Add(x.Text);

			// All six categories are emptied before any node is rebuilt, so no node survives from
			// the previous pass.
			treeView1.Invoke(new Action(() => NodeProcesses.Nodes.Clear()));
			treeView1.Invoke(new Action(() => NodeActionQueue.Nodes.Clear()));
			treeView1.Invoke(new Action(() => NodeDataStore.Nodes.Clear()));
			treeView1.Invoke(new Action(() => NodeProcessLogViewer.Nodes.Clear()));
			treeView1.Invoke(new Action(() => NodeChangedData.Nodes.Clear()));
			treeView1.Invoke(new Action(() => NodeDataMapping.Nodes.Clear()));

			// These dictionaries map adapter name to group node, one per category. They are filled
			// lazily, so each adapter gets at most one group per category, and they are reused
			// afterwards to reapply expansion.
			var ProcessesNodes = new Dictionary<string, TreeNode>();
			var ActionQueueNodes = new Dictionary<string, TreeNode>();
			var DataStoreNodes = new Dictionary<string, TreeNode>();
			var ProcessLogViewerNodes = new Dictionary<string, TreeNode>();
			var ChangedDataNodes = new Dictionary<string, TreeNode>();
			var DataMappingNodes = new Dictionary<string, TreeNode>();

			// Sorted by ToString, the same text used for the labels below, so sibling nodes appear
			// in alphabetical order.
			ProcessInstances = ProcessInstances.OrderBy(proc => proc.ToString()).ToList();
			var ProcessNodeIds = new List<int>();

			foreach (ProcessBase proc in ProcessInstances)
			{
				// A repeated ID is skipped, so the first entry in sorted order is the one shown in
				// all six categories.
				if (ProcessNodeIds.Contains(proc.ID))
					continue;

				ProcessNodeIds.Add(proc.ID);

				// Grouping applies when more than two entries share this AdapterName, counted over
				// the whole list including duplicate IDs. For example, two "X" processes sit
				// directly under each category; a third moves all three under an "X" group node.
				// The same decision is used for all six categories of this process.
				var bIsMultiNode = (from p in ProcessInstances where p.AdapterName == proc.AdapterName select p).Count() > 2;

				if (bIsMultiNode)
				{
					if (!ProcessesNodes.ContainsKey(proc.AdapterName))
					{
						// Group nodes use image index 1 and are attached to the category only when
						// first created.
						ProcessesNodes.Add(proc.AdapterName, new TreeNode(proc.AdapterName, 1, 1));
						treeView1.Invoke(new Action(() => NodeProcesses.Nodes.Add(ProcessesNodes[proc.AdapterName])));
					}
					// The process's own node comes from GetProcessTreeNode, called inside the
					// UI-thread delegate.
					treeView1.Invoke(new Action(() => ProcessesNodes[proc.AdapterName].Nodes.Add(GetProcessTreeNode(proc))));
				}
				else
				{
					treeView1.Invoke(new Action(() => NodeProcesses.Nodes.Add(GetProcessTreeNode(proc))));
				}

				var NodeProcessQueue = new TreeNode(proc.ToString(), 2, 2);
				// Each process gets its own ActionQueueControl, bound by ForProcessId. The node
				// Tag and the delete item's Tag both hold this control, so
				// ActionQueue_Delete_Click acts on that process's queue.
				var aqControl = new ActionQueueControl(Server);
				aqControl.RefreshActionList += ActionControl_RefreshActionList;
				aqControl.RefreshProcessHasScheduledActions += ActionControl_RefreshProcessHasScheduledActions;
				aqControl.ForProcessId = proc.ID;
				aqControl.SetProcessName(proc.ToString());
				// The control gets the freshly sorted list assigned above.
				aqControl.ProcessList = ProcessInstances;
				NodeProcessQueue.Tag = aqControl;
				NodeProcessQueue.ContextMenu = new ContextMenu();
				NodeProcessQueue.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), ActionQueue_Delete_Click) { Tag = aqControl });

				if (bIsMultiNode)
				{
					if (!ActionQueueNodes.ContainsKey(proc.AdapterName))
					{
						ActionQueueNodes.Add(proc.AdapterName, new TreeNode(proc.AdapterName, 1, 1));
						treeView1.Invoke(new Action(() => NodeActionQueue.Nodes.Add(ActionQueueNodes[proc.AdapterName])));
					}
					treeView1.Invoke(new Action(() => ActionQueueNodes[proc.AdapterName].Nodes.Add(NodeProcessQueue)));
				}
				else
				{
					treeView1.Invoke(new Action(() => NodeActionQueue.Nodes.Add(NodeProcessQueue)));
				}

				// The log node follows the same pattern: a per-process LogViewerControl, image
				// index 4, and a delete item tagged with the control.
				var NodeProcessLog = new TreeNode(proc.ToString(), 4, 4);
				var lvControl = new LogViewerControl(Server);
				lvControl.RefreshLogList += LogControl_RefreshLogList;
				lvControl.ExportLogList += LogControl_ExportLogList;
				lvControl.ForProcessId = proc.ID;
				lvControl.SetContextName(proc.ToString());
				lvControl.ProcessList = ProcessInstances;
				NodeProcessLog.Tag = lvControl;
				NodeProcessLog.ContextMenu = new ContextMenu();
				NodeProcessLog.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), ProcessLog_Delete_Click) { Tag = lvControl });

				if (bIsMultiNode)
				{
					if (!ProcessLogViewerNodes.ContainsKey(proc.AdapterName))
					{
						ProcessLogViewerNodes.Add(proc.AdapterName, new TreeNode(proc.AdapterName, 1, 1));
						treeView1.Invoke(new Action(() => NodeProcessLogViewer.Nodes.Add(ProcessLogViewerNodes[proc.AdapterName])));
					}
					treeView1.Invoke(new Action(() => ProcessLogViewerNodes[proc.AdapterName].Nodes.Add(NodeProcessLog)));
				}
				else
				{
					treeView1.Invoke(new Action(() => NodeProcessLogViewer.Nodes.Add(NodeProcessLog)));
				}
				// Without both a source and a target connection ID, no data-store, mapping or
				// changed-data node is created for this process.
				if (proc.SourceConnectionId != null && proc.TargetConnectionId != null)
				{
					// Image index 11; the IntDataViewerControl raises RefreshIntDataList, which is
					// handled at the top of this file.
					var NodeProcessData = new TreeNode(proc.ToString(), 11, 11);
					var idsControl = new IntDataViewerControl(Server);
					idsControl.RefreshIntDataList += IntDataControl_RefreshIntDataList;
					idsControl.ForProcessId = proc.ID;
					idsControl.ProcessList = ProcessInstances;
					idsControl.SetContextName(proc.ToString());
					NodeProcessData.Tag = idsControl;
					NodeProcessData.ContextMenu = new ContextMenu();
					NodeProcessData.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), DataStore_Delete_Click) { Tag = idsControl });

					if (bIsMultiNode)
					{
						if (!DataStoreNodes.ContainsKey(proc.AdapterName))
						{
							DataStoreNodes.Add(proc.AdapterName, new TreeNode(proc.AdapterName, 1, 1));
							treeView1.Invoke(new Action(() => NodeDataStore.Nodes.Add(DataStoreNodes[proc.AdapterName])));
						}
						treeView1.Invoke(new Action(() => DataStoreNodes[proc.AdapterName].Nodes.Add(NodeProcessData)));
					}
					else
					{
						treeView1.Invoke(new Action(() => NodeDataStore.Nodes.Add(NodeProcessData)));
					}

					// The mapping node's menu offers add and reset-sync items, both tagged with
					// the DataMappingViewerControl; there is no delete item.
					var NodeProcessMapping = new TreeNode(proc.ToString(), 14, 14);
					var dmControl = new DataMappingViewerControl(Server);
					dmControl.RefreshMappingList += DataMappingControl_RefreshDataMappingList;
					dmControl.ForProcessId = proc.ID;
					dmControl.ProcessList = ProcessInstances;
					dmControl.SetContextName(proc.ToString());
					NodeProcessMapping.Tag = dmControl;
					NodeProcessMapping.ContextMenu = new ContextMenu();
					NodeProcessMapping.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_AddDataMapping"), DataMapping_Add_Click) { Tag = dmControl });
					NodeProcessMapping.ContextMenu.MenuItems.Add(new MenuItem("-"));
					NodeProcessMapping.ContextMenu.MenuItems.Add(new MenuItem(GlobalLocalizedStrings.Localize("MENU_ResetSync"), DataMapping_Reset_Click) { Tag = dmControl });

					if (bIsMultiNode)
					{
						if (!DataMappingNodes.ContainsKey(proc.AdapterName))
						{
							DataMappingNodes.Add(proc.AdapterName, new TreeNode(proc.AdapterName, 1, 1));
							treeView1.Invoke(new Action(() => NodeDataMapping.Nodes.Add(DataMappingNodes[proc.AdapterName])));
						}
						treeView1.Invoke(new Action(() => DataMappingNodes[proc.AdapterName].Nodes.Add(NodeProcessMapping)));
					}
					else
					{
						treeView1.Invoke(new Action(() => NodeDataMapping.Nodes.Add(NodeProcessMapping)));
					}

					// A changed-data node additionally needs SQL as the source or the target type.
					if (proc.SourceType == ConnectionTypes.SQL || proc.TargetType == ConnectionTypes.SQL)
					{
						var NodeProcessChangedData = new TreeNode(proc.ToString(), 12, 12);
						var cdControl = new ChangedDataViewerControl(Server);
						cdControl.RefreshChangedDataList += ChangedDataControl_RefreshChangedDataList;
						cdControl.ForProcessId = proc.ID;
						cdControl.ProcessList = ProcessInstances;
						cdControl.SetContextName(proc.ToString());
						// Unlike the other per-process nodes, changed-data nodes get no context
						// menu.
						NodeProcessChangedData.Tag = cdControl;

						if (bIsMultiNode)
						{
							if (!ChangedDataNodes.ContainsKey(proc.AdapterName))
							{
								ChangedDataNodes.Add(proc.AdapterName, new TreeNode(proc.AdapterName, 1, 1));
								treeView1.Invoke(new Action(() => NodeChangedData.Nodes.Add(ChangedDataNodes[proc.AdapterName])));
							}
							treeView1.Invoke(new Action(() => ChangedDataNodes[proc.AdapterName].Nodes.Add(NodeProcessChangedData)));
						}
						else
						{
							treeView1.Invoke(new Action(() => NodeChangedData.Nodes.Add(NodeProcessChangedData)));
						}
					}
				}


			}

			// Set expanded nodes
			treeView1.Invoke(new Action(() =>
			{
			// Runs in one UI-thread call after every node exists. It expands each group whose
			// adapter name was expanded before the clear, then refreshes the list view held in
			// rootNode.Tag.
			foreach (var TreeNode in ProcessesNodes)
			{
				if (ExpandedProcessesNodes.Contains(TreeNode.Value.Text))
					TreeNode.Value.Expand();
			}
			foreach (var TreeNode in ActionQueueNodes)
			{
				if (ExpandedActionQueueNodes.Contains(TreeNode.Value.Text))
					TreeNode.Value.Expand();
			}
			foreach (var TreeNode in DataStoreNodes)
			{
				if (ExpandedDataStoreNodes.Contains(TreeNode.Value.Text))
					TreeNode.Value.Expand();
			}
			foreach (var TreeNode in ProcessLogViewerNodes)
			{
				if (ExpandedProcessLogViewerNodes.Contains(TreeNode.Value.Text))
					TreeNode.Value.Expand();
			}
			foreach (var TreeNode in ChangedDataNodes)
			{
				if (ExpandedChangedDataNodes.Contains(TreeNode.Value.Text))
					TreeNode.Value.Expand();
			}
			foreach (var TreeNode in DataMappingNodes)
			{
				if (ExpandedDataMappingNodes.Contains(TreeNode.Value.Text))
					TreeNode.Value.Expand();
			}
			((DynamicListView<ProcessBase>)rootNode.Tag).Refresh();
			}));
			// ProcessInstances was reassigned when sorted, so the category nodes' own controls are
			// given the new list here. Each Tag is cast to the control type expected for that
			// category.
			if (NodeActionQueue != null)
				((ActionQueueControl)NodeActionQueue.Tag).ProcessList = ProcessInstances;
			if (NodeProcessLogViewer != null)
				((LogViewerControl)NodeProcessLogViewer.Tag).ProcessList = ProcessInstances;
			if (NodeDataStore != null)
				((IntDataViewerControl)NodeDataStore.Tag).ProcessList = ProcessInstances;
			if (NodeDataMapping != null)
				((DataMappingViewerControl)NodeDataMapping.Tag).ProcessList = ProcessInstances;
			if (NodeChangedData != null)
				((ChangedDataViewerControl)NodeChangedData.Tag).ProcessList = ProcessInstances;
		}
	}
}
