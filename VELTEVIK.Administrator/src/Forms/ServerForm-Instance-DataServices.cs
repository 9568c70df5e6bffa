/*
 * Handles the context-menu actions for data services on the server form: export to XML, copy,
 * edit, delete, clear, and starting or stopping single, ad-hoc and scheduled runs, for one service
 * or for a list of them. Each handler reads its target from the clicked menu item's Tag and calls
 * the server through Server.ServiceProxy. It then updates the local DataServiceInstances list and
 * flags and redraws the tree. ShowDataServiceProperties is the shared editing path: it reconciles
 * a service's process, server and drill-down links with the local lists before opening the
 * property form, which saves through SaveDataService.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Hik.Communication.ScsServices.Client;
using System.Windows.Forms;

using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common.Licence;
using VELTEVIK.Types;
using VELTEVIK.Types.PropertyGridEditors;
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm : Form
    {
        private void DataService_Export_Clicked(object sender, EventArgs e)
        {
            // The menu item's Tag carries the service, and the cast throws if the sender or its
            // Tag is of another type.
            DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

            SaveFileDialog sf = new SaveFileDialog();
            sf.DefaultExt = "xml";
            sf.Filter = "XML |*.xml";
            sf.FileName = service.ToString() + ".xml";
            if (sf.ShowDialog() == DialogResult.OK)
            {
                // A copy is exported rather than the live instance, with ID reset to 0, no process
                // link and an empty parameter list, so the file holds only the service definition.
                DataServiceBase copy = service.Copy();
                copy.ID = 0;
                copy.Process = null;
                copy.Params = new List<VeltevikParam>();
                string fileName = "";
                // The extension check ignores case: "orders" becomes "orders.xml", while
                // "Orders.XML" is kept as chosen.
                if (!sf.FileName.ToLower().EndsWith(".xml"))
                {
                    fileName = sf.FileName + ".xml";
                }
                else
                {
                    fileName = sf.FileName;
                }
                System.IO.File.WriteAllText(fileName, copy.ToXml());
            }
        }

        private void DataService_Copy_Clicked(object sender, EventArgs e)
        {
            DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

            // ID 0 marks the copy as new, so ShowDataServiceProperties resolves its process,
            // server and drill links by name instead of reloading it from the server.
            DataServiceBase copy = service.Copy();
            copy.ID = 0;
            copy.InternalName = service.InternalName;
            // Example: a service named "Orders" gets the name "Orders - " followed by the
            // localized copy suffix.
            copy.Name = service.Name + " - " + GlobalLocalizedStrings.Localize("CopyAttach");

            // The copy joins the local list only when the editor closes with OK; on cancel it is
            // dropped, but the tree is still refreshed.
            if (ShowDataServiceProperties(copy) == DialogResult.OK)
            {
                copy.SetLocalObject(false);
                DataServiceInstances.Add(copy);
            }

            Refresh_TreeNode_DataServices();
        }

        private void DataService_Properties_Clicked(object sender, EventArgs e)
        {
            DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

            // For a saved service, ShowDataServiceProperties replaces the list entry for this ID
            // with the server's current copy, so edits land on that copy rather than on the Tag
            // instance.
            ShowDataServiceProperties(service);

            Refresh_TreeNode_DataServices();
        }

        private void DataService_Delete_Clicked(object sender, EventArgs e)
        {
            // Button2 makes No the default answer, so pressing Enter cancels the deletion.
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteService"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes)
                return;

            DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

            RunAsynch(delegate()
            {
                try
                {
                    // The local entry is removed only after the server call returns, so a failed
                    // delete leaves the list unchanged; the finally block redraws the tree either
                    // way.
                    Server.ServiceProxy.DELETE_DataService(service.ID);
                    int i = DataServiceInstances.FindIndex(delegate(DataServiceBase p) { return p.ID == service.ID; });
                    if (i > -1) { DataServiceInstances.RemoveAt(i); }
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
                finally
                {
                    // Control.Invoke runs the refresh on the thread that owns the form's controls.
                    this.Invoke(new MethodInvoker(Refresh_TreeNode_DataServices));
                }
            }, true);
        }

        private void DataService_Clear_Clicked(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_ClearService"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;

            DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;
            RunAsynch(delegate()
            {

                try
                {
                    // Only the server call is made here; the local list and the tree are left as
                    // they are.
                    Server.ServiceProxy.CLEAR_DataService(service.ID);
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
            }, true);
        }

        private void DataService_Start_Schedule_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataServiceBase service = this.GetSenderTag<DataServiceBase>(sender);

                if (service.ServiceSchedule !=null)
                {
                    // Validation and the next-date calculation come first, so nothing is sent to
                    // the server for an invalid schedule or for one with no upcoming date.
                    service.ServiceSchedule.Validate(true);

                    DateTime? nextActionDate = service.ServiceSchedule.GetNextActionDate(true);
                    if (!nextActionDate.HasValue)
                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule"));

                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", service.ToString(), service.ID)));
                    OnAction(GlobalLocalizedStrings.Localize("MSG_ActivateService"));

                    // A null target GUID is passed when the service has no server constraint;
                    // otherwise the action is bound to the constrained server.
                    string targetServerGuid = null;
                    if (service.ServerConstraint != null)
                        targetServerGuid = service.ServerConstraint.ServerGuid;
                    // The Scheduled action is queued for the computed next date, and only after
                    // that is the service marked as scheduled on the server and locally.
                    Server.ServiceProxy.ADD_ServiceAction(service.ID, ServiceActionStartTypes.Scheduled, nextActionDate.Value, null, targetServerGuid);

                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                    OnResult(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), service.ToString()));
                    Server.ServiceProxy.SAVE_DataServiceScheduled(service.ID, true);
                    service.IsScheduled = true;
                    service.HasScheduledActions = true;
                    Refresh_TreeNode_DataServices();
                }
                else
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule"));
                }
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        private void DataService_Stop_Schedule_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

                // Deactivation is refused while any action of this service is in progress; only
                // pending actions are deleted afterwards.
                List<VeltevikServiceAction> activeActions = Server.ServiceProxy.GET_ServiceAction_List( service.ID, ServiceActionStatus.InProgress,null,null,null,null,null,null,null);
                if (activeActions.Count > 0)
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_DeactivateServiceSchedules"));

                Server.ServiceProxy.DELETE_ServiceActions(service.ID, null, ServiceActionStatus.Pending, null, null, null, "");
                Server.ServiceProxy.SAVE_DataServiceScheduled(service.ID, false);
                // The local flags mirror the server state, so the tree shows the change without a
                // reload.
                service.IsScheduled = false;
                service.HasScheduledActions = false;
                Refresh_TreeNode_DataServices();
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        private void DataService_Start_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

                OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", service.ToString(), service.ID)));
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartService"));

                string targetServerGuid = null;
                if (service.ServerConstraint != null)
                    targetServerGuid = service.ServerConstraint.ServerGuid;

                // A Single action is queued to start now, with no parameters.
                Server.ServiceProxy.ADD_ServiceAction(service.ID, ServiceActionStartTypes.Single, DateTime.Now, null, targetServerGuid);
                OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                OnResult(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), service.ToString()));
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        private void DataService_Start_Single_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataServiceBase service = (DataServiceBase)((MenuItem)sender).Tag;

                // The prompt receives this one-column list, and the entered DataMapping value is
                // read back from the same column object after OK.
                List<VeltevikColumn> cols = new List<VeltevikColumn>() { new VeltevikColumn("DataMapping", ColumnTypes.String) };
                ParameterPrompt frm = new ParameterPrompt(cols);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", service.ToString(), service.ID)));
                    OnAction(GlobalLocalizedStrings.Localize("MSG_StartService"));

                    string targetServerGuid = null;
                    if (service.ServerConstraint != null)
                        targetServerGuid = service.ServerConstraint.ServerGuid;

                    VeltevikParam param = new VeltevikParam("DataMapping", cols[0].Value.ToVeltevikString());

                    // The AdHoc action carries the entered value as its only DataMapping
                    // parameter; cancelling the prompt queues nothing.
                    Server.ServiceProxy.ADD_ServiceAction(service.ID, ServiceActionStartTypes.AdHoc, DateTime.Now, new List<VeltevikParam>{ param }, targetServerGuid);
                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                    OnResult(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), service.ToString()));
                }
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        private void DataServiceList_Start_Schedule_Clicked(object sender, EventArgs e)
        {
            List<DataServiceBase> DataServiceList = this.GetSenderTag<List<DataServiceBase>>(sender);

            RunAsynch(delegate()
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_ActivateSchedules"));
                foreach (DataServiceBase service in DataServiceList)
                {
                    // Each service has its own try block, so a failure is reported and the loop
                    // goes on with the next service.
                    try
                    {
                        if (service.ServiceSchedule !=null)
                        {
                            // A service whose schedule is inactive is skipped without any message,
                            // while a missing schedule is reported as an error.
                            if (service.ServiceSchedule.Active)
                            {
                                List<VeltevikServiceAction> scheduledActions = Server.ServiceProxy.GET_ServiceAction_List( service.ID, ServiceActionStatus.Pending, ServiceActionStartTypes.Scheduled, null, null, null, null, null, null);
                                // A new action is queued only when no pending Scheduled action
                                // exists, so running this twice creates no duplicates; a service
                                // that already has one pending scheduled action is left as is.
                                if (scheduledActions.Count <= 0)
                                {
                                    service.ServiceSchedule.Validate(true);

                                    DateTime? nextActionDate = service.ServiceSchedule.GetNextActionDate(true);
                                    if (!nextActionDate.HasValue)
                                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + service.ToString());

                                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", service.ToString(), service.ID)));

                                    string targetServerGuid = null;
                                    if (service.ServerConstraint != null)
                                        targetServerGuid = service.ServerConstraint.ServerGuid;
                                    Server.ServiceProxy.ADD_ServiceAction(service.ID, ServiceActionStartTypes.Scheduled, nextActionDate.Value, null, targetServerGuid);
                                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                                    OnLocalMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), service.ToString())));
                                    Server.ServiceProxy.SAVE_DataServiceScheduled(service.ID, true);
                                    service.IsScheduled = true;
                                    service.HasScheduledActions = true;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + service.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        OnLocalError(ex);
                    }
                }
                // The tree is refreshed once after the whole list, and then the status returns to
                // Ready.
                this.Invoke(new MethodInvoker(Refresh_TreeNode_DataServices));
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        private void DataServiceList_Stop_Schedule_Clicked(object sender, EventArgs e)
        {
            List<DataServiceBase> DataServiceList = this.GetSenderTag<List<DataServiceBase>>(sender);

            RunAsynch(delegate()
            {
                try
                {
                    // Unlike the start loops, this try wraps the whole loop: an in-progress action
                    // on one service throws and leaves the rest of the list unchanged.
                    foreach (DataServiceBase service in DataServiceList)
                    {
                        List<VeltevikServiceAction> activeActions = Server.ServiceProxy.GET_ServiceAction_List( service.ID, ServiceActionStatus.InProgress, null, null, null, null, null, null, null);
                        if (activeActions.Count > 0)
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_DeactivateServiceSchedules"));

                        Server.ServiceProxy.DELETE_ServiceActions(service.ID, null, ServiceActionStatus.Pending, null, null, null, "");
                        Server.ServiceProxy.SAVE_DataServiceScheduled(service.ID, false);
                        service.IsScheduled = false;
                        service.HasScheduledActions = false;
                        // The tree is redrawn after each service and once more in the finally
                        // block.
                        this.Invoke(new MethodInvoker(Refresh_TreeNode_DataServices));
                    }
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
                finally
                {
                    this.Invoke(new MethodInvoker(Refresh_TreeNode_DataServices));
                }
            }, true);
        }

        private void DataServiceList_Start_Clicked(object sender, EventArgs e)
        {
            List<DataServiceBase> DataServiceList = this.GetSenderTag<List<DataServiceBase>>(sender);

            RunAsynch(delegate()
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartServices"));
                // Every service in the list gets a Single action for now; failures are reported
                // per service without stopping the loop.
                foreach (DataServiceBase service in DataServiceList)
                {
                    try
                    {
                        OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", service.ToString(), service.ID)));

                        string targetServerGuid = null;
                        if (service.ServerConstraint != null)
                            targetServerGuid = service.ServerConstraint.ServerGuid;

                        Server.ServiceProxy.ADD_ServiceAction(service.ID, ServiceActionStartTypes.Single, DateTime.Now, null, targetServerGuid);
                        OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                        OnLocalMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), service.ToString())));
                    }
                    catch (Exception ex)
                    {
                        OnLocalError(ex);
                    }
                }
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        private DialogResult ShowDataServiceProperties(DataServiceBase service)
        {
            // The form stays disabled while server data loads; on failure it is re-enabled before
            // the exception is rethrown to the caller.
            SetEnabledTo(false);
            List<GarriVioInfo> Servers;
            DataServiceBase latest = null;
            try
            {
                Servers = Server.ServiceProxy.GET_ServerInfo_List();
                // Only saved services, with an ID above 0, are reloaded from the server.
                if (service.ID > 0)
                    latest = Server.ServiceProxy.GET_DataService(service.ID);
            }
            catch
            {
                SetEnabledTo(true);
                throw;
            }

            if (service.ID > 0)
            {
                //In case of an existing Service the local instance is replaced by the latest
                //version from the server.
                int index = DataServiceInstances.FindIndex(delegate(DataServiceBase p) { return p.ID == service.ID; });
                if (index > -1) { DataServiceInstances.RemoveAt(index); }

                // From here on the caller's object is no longer used; the following steps and the
                // property form all work on the server copy.
                service = latest;

                //Resolve Process ChoiceProperty linked to local Processes templates
                if (service.Process != null)
                {
                    //Fill local choices
                    ProcessBase glProcess = ProcessInstances.Find(delegate(ProcessBase p) { return p.ID == service.Process.ID; } );

                    //Work process value reference
                    if (glProcess != null)
                    {
                        // A saved service matches its process by ID and takes the local display
                        // name; a process missing from ProcessInstances drops the link.
                        service.Process.Name = glProcess.ToString();
                    }
                    else
                    {
                        service.Process = null;
                    }
                }
                //Resolve Server ChoiceProperty linked to local Server list
                if (service.ServerConstraint != null)
                {
                    //Fill local choices
                    GarriVioInfo svr = Servers.Find(delegate(GarriVioInfo s)
                    { return s.ServerGuid.ToVeltevikString().ToLower() == service.ServerConstraint.ServerGuid.ToVeltevikString().ToLower(); });

                    //Work process value reference
                    if (svr != null)
                    {
                        service.ServerConstraint.Name = svr.Name;
                    }
                    else
                    {
                        service.ServerConstraint = null;
                    }
                }
                //Resolve DataServiceChoice property in each column
                if (service.Query != null && service.Query.Columns != null)
                {
                    foreach (VeltevikQuerySchemaColumn Column in service.Query.Columns)
                    {
                        //Fill local choices
                        if (Column.DrillService != null)
                        {
                            // A drill link is kept only if the target service exists locally and
                            // still has a column matching DrillColumn, ignoring case; otherwise
                            // both DrillService and DrillColumn are cleared.
                            DataServiceBase glService = DataServiceInstances.Find(delegate(DataServiceBase s) { return s.ID == Column.DrillService.ID; });

                            if (glService != null)
                            {
                                Column.DrillService.Name = glService.ToString();

                                if (glService.Query != null && glService.Query.Columns != null)
                                {
                                    if (glService.Query.Columns.Find(delegate(VeltevikQuerySchemaColumn c) { return c.Name.ToVeltevikString().ToLower() == Column.DrillColumn.ToVeltevikString().ToLower(); }) == null)
                                    { Column.DrillColumn = null; Column.DrillService = null; }
                                }
                                else
                                {
                                    Column.DrillColumn = null; Column.DrillService = null;
                                }
                            }
                            else
                            {
                                Column.DrillColumn = null; Column.DrillService = null;
                            }
                        }
                    }
                }
                // The server copy is added at the end of the list, so its position in
                // DataServiceInstances changes.
                DataServiceInstances.Add(service);
            }
            else
            {
                // A new service has no server ID yet, so its links are resolved by display name
                // and the matched ID is copied in.
                if (service.Query != null && service.Query.Columns != null)
                {
                    foreach (VeltevikQuerySchemaColumn Column in service.Query.Columns)
                    {
                        //Fill local choices
                        if (Column.DrillService != null)
                        {
                            // Example: a drill service named "Customers" matches a local service
                            // whose ToString is "customers" in any case, and takes over that
                            // service's ID.
                            DataServiceBase glService = DataServiceInstances.Find(delegate(DataServiceBase s) { return s.ToString().ToLower() == Column.DrillService.Name.ToVeltevikString().ToLower(); });

                            if (glService != null)
                            {
                                Column.DrillService.Name = glService.ToString();
                                Column.DrillService.ID = glService.ID;
                                if (glService.Query != null && glService.Query.Columns != null)
                                {
                                    if (glService.Query.Columns.Find(delegate(VeltevikQuerySchemaColumn c) { return c.Name.ToVeltevikString().ToLower() == Column.DrillColumn.ToVeltevikString().ToLower(); }) == null)
                                    { Column.DrillColumn = null; Column.DrillService = null; }
                                }
                                else
                                {
                                    Column.DrillColumn = null; Column.DrillService = null;
                                }
                            }
                            else
                            {
                                Column.DrillColumn = null; Column.DrillService = null;
                            }
                        }
                    }
                }
                if (service.ServerConstraint != null)
                {
                    //Fill local choices
                    GarriVioInfo svr = Servers.Find(delegate(GarriVioInfo s)
                    { return s.ServerGuid.ToVeltevikString().ToLower() == service.ServerConstraint.ServerGuid.ToVeltevikString().ToLower(); });

                    //Work process value reference
                    if (svr != null)
                    {
                        // The GUID is taken from the server list, so it keeps the server's own
                        // letter case.
                        service.ServerConstraint.ServerGuid = svr.ServerGuid;
                        service.ServerConstraint.Name = svr.Name;
                    }
                    else
                    {
                        service.ServerConstraint = null;
                    }
                }
                //Resolve Process ChoiceProperty linked to local Processes templates
                if (service.Process != null)
                {
                    // The process is matched by name, ignoring case, and the matched process
                    // supplies the ID.
                    ProcessBase glProcess = ProcessInstances.Find(delegate(ProcessBase p) { return p.ToString().ToLower() == service.Process.Name.ToVeltevikString().ToLower(); });

                    //Work process value reference
                    if (glProcess != null)
                    {
                        service.Process.ID = glProcess.ID;
                        service.Process.Name = glProcess.ToString();
                    }
                    else
                    {
                        service.Process = null;
                    }
                }
            }

            ClassPropertyForm<DataServiceBase> frm =
                new ClassPropertyForm<DataServiceBase>(service);
            {
                // Offered processes exclude event types and must share source and target type. The
                // target object must match, ignoring case, unless the service's target object is
                // empty or exactly "opportunity". The source object must match unless the
                // service's own is empty.
                frm.AvailableProcesses = ProcessInstances
                    .FindAll(proc =>
                         !VeltevikUtils.IsTypeOrSubclassOf(proc, typeof(EventBase)) &&
                        proc.SourceType == service.SourceType &&
                        proc.TargetType == service.TargetType &&
                        ((proc.TargetObject.ToVeltevikString().ToLower() == service.TargetObject.ToVeltevikString().ToLower()
                        || string.IsNullOrEmpty(service.TargetObject.ToVeltevikString()) || service.TargetObject.ToVeltevikString()=="opportunity") &&
                        (proc.SourceObject.ToVeltevikString().ToLower() == service.SourceObject.ToVeltevikString().ToLower()
                         || string.IsNullOrEmpty(service.SourceObject.ToVeltevikString()))
                        ));
                // Drill-down candidates are services of the same concrete type other than this
                // one; for a new service with ID 0 this also leaves out every other unsaved
                // service with ID 0.
                frm.AvailableDataServices = DataServiceInstances
                   .FindAll(s => s.ID != service.ID && s.GetType() == service.GetType());
                frm.AvailableServers = Servers;

                // For a new service a single matching process is preselected; with none or
                // several, the choice is left to the user.
                if(service.ID <= 0)
                {
                    List<ProcessBase> filtered =  ProcessInstances
                    .FindAll(proc =>
                         !VeltevikUtils.IsTypeOrSubclassOf(proc, typeof(EventBase)) &&
                        proc.SourceType == service.SourceType &&
                        proc.TargetType == service.TargetType &&
                        ((proc.TargetObject.ToVeltevikString().ToLower() == service.TargetObject.ToVeltevikString().ToLower()
                        || string.IsNullOrEmpty(service.TargetObject.ToVeltevikString()) || service.TargetObject.ToVeltevikString()=="opportunity") &&
                        (proc.SourceObject.ToVeltevikString().ToLower() == service.SourceObject.ToVeltevikString().ToLower()
                         || string.IsNullOrEmpty(service.SourceObject.ToVeltevikString()))
                        ));
                    // Example: if the filter yields only process 7, whose ToString is "Import",
                    // Process becomes ProcessChoice(7, "Import").
                    if (filtered.Count() == 1)
                        frm.WorkingObject.Process = new ProcessChoice(filtered[0].ID, filtered[0].ToString());
                }

                // The form calls back into SaveDataService and ValidateDataService for saving and
                // validation, and gets the server client for its own calls.
                frm.SaveMethod = new ReturnValueDelegateWithProgress<int, DataServiceBase>(SaveDataService);

                frm.ValidateMethod = new ReturnValueDelegate<Exception, DataServiceBase>(ValidateDataService);

                frm.ServiceClient = Server;

                // The form is re-enabled before the modal dialog opens, and the dialog result is
                // returned to the caller.
                SetEnabledTo(true);
                return frm.ShowDialog();
            }
        }
    }
}
