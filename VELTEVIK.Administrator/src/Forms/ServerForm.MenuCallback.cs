/*
 * Handles the context-menu commands on the server form's process and data-service nodes: showing
 * versions, copying, editing, deleting, starting, scheduling and unscheduling, and importing data
 * services from XML. Each handler reads its target from the clicked MenuItem's Tag, which holds a
 * process, a list of processes, a prototype instance or an object array, and turns the command
 * into calls on Server.ServiceProxy. The local lists ProcessInstances and DataServiceInstances are
 * kept in step with the server, and the matching tree is rebuilt afterwards. Batch commands run
 * inside RunAsynch, report through OnAction, OnLocalMessage and OnLocalError, and reach
 * Refresh_TreeNode_* through Invoke. New, copied and existing processes all go through
 * ShowProcessProperties to be edited.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.DataConversion.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.PropertyGridEditors;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using System.Reflection;
using System.IO;

#endregion

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm : Form
    {
        #region Process TreeNode Callbacks

        /// <summary>
        /// Shows the version the server reports for a stored process, looked up by its ID. Because
        /// of the Tag check, the handler does nothing when the Tag is null or is not a process.
        /// </summary>
        void Process_Get_Version(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (mi.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(mi.Tag, typeof(ProcessBase)))
            {
                ProcessBase p = GetSenderTag<ProcessBase>(sender);
                MessageBox.Show(Server.ServiceProxy.GET_ProcessVersion(p.ID), "Version", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Asks no server, unlike Process_Get_Version. It makes a new instance of the Tag's runtime
        /// type with its parameterless constructor and shows that instance's own GetVersion, so it
        /// reports the locally loaded plugin type rather than a saved process.
        /// </summary>
        void ProcessPlugin_Get_Version(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (mi.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(mi.Tag, typeof(ProcessBase)))
            {
                // Activator.CreateInstance(Type) throws MissingMethodException when the type has
                // no public parameterless constructor.
                ProcessBase p = (ProcessBase)Activator.CreateInstance(mi.Tag.GetType());
                MessageBox.Show(p.GetVersion(), "Version",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Duplicates a process as a new, unsaved one and opens it in the property editor. The copy
        /// joins ProcessInstances only when the editor returns OK.
        /// </summary>
        void Process_Copy_Clicked(object sender, EventArgs e)
        {
            ProcessBase p = (ProcessBase)((MenuItem)sender).Tag;
            ProcessBase newProc = p.Copy();
            // ID 0 marks the copy as new, so ShowProcessProperties takes its new-object branch
            // instead of reloading a process from the server by ID.
            newProc.ID = 0;
            newProc.InternalName = p.InternalName;
            // For example, a process named "Import" becomes "Import - " followed by the localized
            // CopyAttach text.
            newProc.Name = p.Name + " - " + GlobalLocalizedStrings.Localize("CopyAttach");
            // With Source and Target cleared, ShowProcessProperties fills each one only when
            // exactly one connection of the matching type exists. Otherwise the user has to pick
            // them in the editor.
            newProc.Source = null;
            newProc.Target = null;
            // The copy starts unscheduled, so its schedule has to be activated separately.
            newProc.IsScheduled = false;
            
            if (ShowProcessProperties(newProc) == DialogResult.OK)
            {
                // SetLocalObject(false) and the add run only after OK. A cancelled copy is
                // dropped, and the tree is refreshed in both cases.
                newProc.SetLocalObject(false);
                ProcessInstances.Add(newProc);
            }
            Refresh_TreeNode_Processes();
        }

        /// <summary>
        /// The dialog result is ignored and the tree is rebuilt regardless. ShowProcessProperties
        /// has already swapped this instance in ProcessInstances for the copy reloaded from the
        /// server.
        /// </summary>
        void Process_Properties_Clicked(object sender, EventArgs e)
        {
            ProcessBase p = GetSenderTag<ProcessBase>(sender);
            ShowProcessProperties(p);
            Refresh_TreeNode_Processes();
        }

        /// <summary>
        /// Activates one process's schedule. It validates the schedule, computes the first run time
        /// and queues a Scheduled action for that time. Only then does it save the process as
        /// scheduled, both on the server and in the local object.
        /// </summary>
        void Process_Start_Schedule_Clicked(object sender, EventArgs e)
        {
            try
            {
                ProcessBase p = GetSenderTag<ProcessBase>(sender);
                if (p.ProcessSchedule != null)
                {
                    p.ProcessSchedule.Validate(true);

                    // A null date means the schedule yields no next run. That case becomes an
                    // ERR_NoSchedule error, so the (DateTime) cast further down never sees null.
                    DateTime? start = p.ProcessSchedule.GetNextActionDate(true);

                    if (start == null)
                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule"));

                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", p.ToString(), p.ID)));
                    OnAction(GlobalLocalizedStrings.Localize("MSG_ActivateProcess"));

                    // A null serverGuid is passed when the process has no server constraint.
                    // Otherwise the action carries the constraint's server GUID.
                    string serverGuid = null;
                    if (p.ServerConstraint != null)
                        serverGuid = p.ServerConstraint.ServerGuid;

                    // The action is queued before the scheduled flag is saved. If ADD_Action
                    // throws, the catch reports it, and neither the server flag nor the local
                    // IsScheduled and HasScheduledActions change.
                    Server.ServiceProxy.ADD_Action(p.ID, ActionStartTypes.Scheduled, (DateTime)start, null, serverGuid);
                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                    OnResult(string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), p.ToString()));

                    Server.ServiceProxy.SAVE_ProcessScheduled(p.ID, true);
                    p.IsScheduled = true;
                    p.HasScheduledActions = true;
                    Refresh_TreeNode_Processes();
                }
                else
                {
                    // A process with no schedule object fails with the same ERR_NoSchedule message
                    // as a schedule that has no next date.
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule"));
                }

            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        /// <summary>
        /// Deactivates one process's schedule. It refuses when any action of the process is
        /// InProgress, and in that case nothing is deleted or saved.
        /// </summary>
        void Process_Stop_Schedule_Clicked(object sender, EventArgs e)
        {
            try
            {
                ProcessBase p = (ProcessBase)((MenuItem)sender).Tag;
                if (Server.ServiceProxy.GET_Action_List(p.ID, null, ActionStatus.InProgress, null, null, null, null, null, null, null).Count > 0)
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_DeactivateProcessSchedules"));

                // Deletes every pending action of the process, whatever its start type, and then
                // saves the scheduled flag as false.
                Server.ServiceProxy.DELETE_Actions(p.ID, null, ActionStatus.Pending, null, null, null, "");
                Server.ServiceProxy.SAVE_ProcessScheduled(p.ID, false);
                p.IsScheduled = false;
                p.HasScheduledActions = false;
                Refresh_TreeNode_Processes();
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        /// <summary>
        /// Queues one Single action that runs the process now. Scheduling flags and the tree are
        /// left untouched.
        /// </summary>
        void Process_Start_Clicked(object sender, EventArgs e)
        {
            try
            {
                ProcessBase p = (ProcessBase)((MenuItem)sender).Tag;

                OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", p.ToString(), p.ID)));
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartProcess"));

                string serverGuid = null;
                if (p.ServerConstraint != null)
                    serverGuid = p.ServerConstraint.ServerGuid;

                // DateTime.Now is this client's local clock, passed as the start time.
                Server.ServiceProxy.ADD_Action(p.ID, ActionStartTypes.Single, DateTime.Now, null, serverGuid);
                OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                OnResult(string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), p.ToString()));
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        /// <summary>
        /// Starts an AdHoc run for chosen records. The ID columns of the process's source object
        /// are offered in ParameterPrompt, and the entered values travel with the action as one
        /// VeltevikParam.
        /// </summary>
        void Process_Start_Single_Clicked(object sender, EventArgs e)
        {
            try
            {
                ProcessBase proc = (ProcessBase)((MenuItem)sender).Tag;

                // The schema object is matched by case-insensitive name against SourceObject, so
                // "Orders" matches "ORDERS". Find returns the first match.
                VeltevikSchemaObject schemaObject = proc.Source.SchemaObjects.Find(delegate(VeltevikSchemaObject item)
                {
                    return item.Name.ToLower() == proc.SourceObject.ToVeltevikString().ToLower();
                });

                // When no schema object matches, the handler ends with ERR_NoSchema before any
                // prompt appears.
                if (schemaObject == null)
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchema"));

                List<VeltevikColumn> veltevikColumnList = new List<VeltevikColumn>();
                foreach (VeltevikSchemaColumn x in schemaObject.IdColumns)
                    veltevikColumnList.Add(x.ToVeltevikColumn());

                // The prompt writes the operator's input into the column objects themselves. That
                // is why veltevikColumnList, not the prompt, is serialised into the parameter below.
                ParameterPrompt PP = new ParameterPrompt(veltevikColumnList);
                // Cancelling the prompt queues nothing and reports nothing.
                if (PP.ShowDialog() == DialogResult.OK)
                {
                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", proc.ToString(), proc.ID)));
                    OnAction(GlobalLocalizedStrings.Localize("MSG_StartProcess"));

                    // The parameter pairs the source object with the string that
                    // ColumnListToString builds from all the ID column values.
                    VeltevikParam p = new VeltevikParam(proc.SourceObject, VeltevikUtils.ColumnListToString(veltevikColumnList));

                    string serverGuid = null;
                    if (proc.ServerConstraint != null)
                        serverGuid = proc.ServerConstraint.ServerGuid;

                    Server.ServiceProxy.ADD_Action(proc.ID, ActionStartTypes.AdHoc, DateTime.Now, new List<VeltevikParam>() { p }, serverGuid);
                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                    OnResult(string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), proc.ToString()));
                }
            }
            catch (Exception ex)
            {
                OnLocalError(ex);
            }
        }

        /// <summary>
        /// Processes the delete clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void Process_Delete_Clicked(object sender, EventArgs e)
        {
            // The Tag is read before the confirmation. The dialog defaults to No (Button2), so
            // pressing Enter does not delete.
            ProcessBase proc = (ProcessBase)((MenuItem)sender).Tag;

            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_DeleteProcess"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;

            RunAsynch(delegate()
            {
                try
                {
                    // The server delete runs first. The process leaves ProcessInstances only if
                    // that call returns without throwing.
                    Server.ServiceProxy.DELETE_Process(proc.ID, true, true, true, true, true);
                    // Removal is by ID rather than by reference. This still finds the entry if
                    // ShowProcessProperties replaced the instance in the list after the menu was
                    // built.
                    int i = ProcessInstances.FindIndex(delegate(ProcessBase p)
                    {
                        return p.ID == proc.ID;
                    });
                    if (i > -1)
                        ProcessInstances.RemoveAt(i);
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }

                // The refresh goes through Invoke to reach the form from inside the RunAsynch
                // delegate. It runs whether the delete succeeded or failed.
                this.Invoke((MethodInvoker)delegate()
                {
                    Refresh_TreeNode_Processes();
                });
            }, true);
        }

        /// <summary>
        /// Calls a method of the process through reflection. The Tag is an object array that holds
        /// the process at index 0 and its MethodInfo at index 1.
        /// </summary>
        void Process_DynamicMethod_Clicked(object sender, EventArgs e)
        {
            object[] tags = (object[])((MenuItem)sender).Tag;
            ProcessBase proc = (ProcessBase)tags[0];
            MethodInfo mi = (MethodInfo)tags[1];

            List<VeltevikColumn> veltevikColumnList = new List<VeltevikColumn>();
            // Every parameter must be a string. The first non-string one reports ERR_DynamicMethod
            // and returns before the prompt, so nothing is invoked. A method with no parameters
            // still goes through a prompt with no columns.
            foreach (ParameterInfo pi in mi.GetParameters())
            {
                if (pi.ParameterType != typeof(string))
                {
                    OnLocalError(new Exception(GlobalLocalizedStrings.Localize("ERR_DynamicMethod")));
                    return;
                }
                // Each parameter becomes one String column named after it. The prompt writes the
                // entered value back into that column's Value.
                VeltevikColumn col = new VeltevikColumn(pi.Name, ColumnTypes.String);
                veltevikColumnList.Add(col);
            }

            ParameterPrompt PP = new ParameterPrompt(veltevikColumnList);
            if (PP.ShowDialog() == DialogResult.OK)
            {
                // Values are gathered in list order, which is the order of GetParameters, so each
                // value lands on the parameter it was prompted for. For example, (string a, string
                // b) receives { value for a, value for b }.
                List<object> vals = new List<object>();
                foreach (VeltevikColumn c in veltevikColumnList)
                    vals.Add(c.Value);
                try
                {
                    // Invoke runs the method on this process instance inside this client.
                    // Exceptions thrown by the method arrive wrapped in TargetInvocationException
                    // and go to OnLocalError.
                    mi.Invoke(proc, vals.ToArray());
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
            }
        }

        /// <summary>
        /// Activates the schedule of each process in the tagged list, one at a time. Each process
        /// has its own try, so a failure is reported and the loop moves on to the next one.
        /// </summary>
        void ProcessList_Start_Schedule_Clicked(object sender, EventArgs e)
        {
            List<ProcessBase> ProcessList = GetSenderTag<List<ProcessBase>>(sender);

            RunAsynch(delegate()
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_ActivateSchedules"));
                foreach (ProcessBase p in ProcessList)
                {
                    try
                    {
                        if (p.ProcessSchedule != null)
                        {
                            // A process whose schedule is inactive is skipped without a message. A
                            // null schedule, by contrast, is reported as an error.
                            if (p.ProcessSchedule.Active)
                            {
                                //Existing scheduled actions need to be cancelled first
                                if (Server.ServiceProxy.GET_Action_List(p.ID, null, ActionStatus.Pending, ActionStartTypes.Scheduled, null, null, null, null, null, null).Count <= 0)
                                {
                                    // This point is reached only when the process has no pending
                                    // Scheduled action, so running the command twice does not
                                    // queue a second scheduled action.
                                    p.ProcessSchedule.Validate(true);

                                    DateTime? start = p.ProcessSchedule.GetNextActionDate(true);

                                    if (start == null)
                                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + p.ToString());

                                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", p.ToString(), p.ID)));
                                    string serverGuid = null;
                                    if (p.ServerConstraint != null)
                                        serverGuid = p.ServerConstraint.ServerGuid;

                                    Server.ServiceProxy.ADD_Action(p.ID, ActionStartTypes.Scheduled, (DateTime)start, null, serverGuid);
                                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                                    // Batch runs report each process as a VeltevikMessageMessage
                                    // rather than through OnResult, which the single-process
                                    // handlers use.
                                    OnLocalMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), p.ToString())));

                                    Server.ServiceProxy.SAVE_ProcessScheduled(p.ID, true);
                                    p.IsScheduled = true;
                                    p.HasScheduledActions = true;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + p.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        OnLocalError(ex);
                    }
                }
                // The tree is refreshed once after the whole list, through Invoke, and then the
                // status returns to Ready.
                this.Invoke((MethodInvoker)delegate()
                {
                    Refresh_TreeNode_Processes();
                });
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        /// <summary>
        /// Deactivates schedules for a list of processes in two passes. The first pass records
        /// which processes have pending actions of any type. The second goes through the list
        /// process by process, using that record to decide whether a delete call is needed.
        /// </summary>
        void ProcessList_Stop_Schedule_Clicked(object sender, EventArgs e)
        {
            List<ProcessBase> ProcessList = GetSenderTag<List<ProcessBase>>(sender);
            RunAsynch(delegate()
            {
                // The outer try covers the first pass, so a failing query there ends the run
                // before any process is changed. The inner try limits a failure in the second pass
                // to its own process.
                try
                {
                    // Processes of the list that still have pending actions (status 0) in the queue.
                    List<int> ProcessIDs = new List<int>();
                    foreach (ProcessBase p in ProcessList)
                        if (Server.ServiceProxy.GET_Action_List(p.ID, null, ActionStatus.Pending, null, null, null, null, null, null, null).Count > 0)
                            ProcessIDs.Add(p.ID);

                    OnAction(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules"));
                    foreach (ProcessBase p in ProcessList)
                    {
                        try
                        {
                                if (Server.ServiceProxy.GET_Action_List(p.ID, null, ActionStatus.Pending, ActionStartTypes.Scheduled, null, null, null, null, null, null).Count <= 0)
                                {
                                    // Pending actions are deleted only when the queue query
                                    // found some, which saves a server call per process. The
                                    // scheduled flag is cleared either way.
                                    if (ProcessIDs.Contains(p.ID))
                                    {
                                        OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules") + " '{0}' (ID={1})", p.ToString(), p.ID)));
                                        Server.ServiceProxy.DELETE_Actions(p.ID, null, ActionStatus.Pending, null, null, null, "");
                                    }
                                    // The flag is saved as false on the server before the local
                                    // IsScheduled and HasScheduledActions are cleared. A failed
                                    // save therefore leaves the local object marked as scheduled.
                                    Server.ServiceProxy.SAVE_ProcessScheduled(p.ID, false);
                                    p.IsScheduled = false;
                                    p.HasScheduledActions = false;
                                }
                        }
                        catch (Exception ex)
                        {
                            OnLocalError(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
                this.Invoke((MethodInvoker)delegate()
                {
                    Refresh_TreeNode_Processes();
                });
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        /// <summary>
        /// Queues a Single action starting now for each process in the tagged list, each inside its
        /// own try. No tree refresh follows, because no flags change.
        /// </summary>
        void ProcessList_Start_Clicked(object sender, EventArgs e)
        {
            var ProcessList = GetSenderTag<List<ProcessBase>>(sender);

            RunAsynch(delegate()
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartProcesses"));
                foreach (ProcessBase p in ProcessList)
                {
                    try
                    {
                        OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", p.ToString(), p.ID)));
                        string serverGuid = null;
                        if (p.ServerConstraint != null)
                            serverGuid = p.ServerConstraint.ServerGuid;
                        Server.ServiceProxy.ADD_Action(p.ID, ActionStartTypes.Single, DateTime.Now, null, serverGuid);
                        OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                        OnLocalMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), p.ToString())));
                    }
                    catch (Exception ex)
                    {
                        OnLocalError(ex);
                    }
                }
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        #endregion

        #region Show Form Callbacks

        /// <summary>
        /// Shows the process properties.
        /// </summary>
        /// <param name="proc">The proc.</param>
        /// <returns></returns>
        DialogResult ShowProcessProperties(ProcessBase proc)
        {
            // The form is disabled while the server is queried. It is re-enabled either in the
            // catch, before rethrowing, or just before the dialog opens.
            SetEnabledTo(false);
            List <GarriVioInfo> serverInfoList;
            ProcessBase latest = null;
            try
            {
                // The server list is fetched on every call, both to match the server constraint
                // and to fill the editor's server choices. A process with ID > 0 is also reloaded
                // from the server here.
                serverInfoList = Server.ServiceProxy.GET_ServerInfo_List();
                if (proc.ID > 0)
                    latest = Server.ServiceProxy.GET_Process(proc.ID);
            }
            catch
            {
                SetEnabledTo(true);
                throw;
            }

            // For an existing process the passed object is discarded. The entry with the same ID
            // leaves ProcessInstances, and the freshly loaded copy is edited and added back, so
            // the dialog shows server state rather than local edits.
            if (proc.ID > 0)
            {
                int i = ProcessInstances.FindIndex(delegate(ProcessBase p)
                {
                   return p.ID == proc.ID;
                });
                if (i > -1)
                    ProcessInstances.RemoveAt(i);


                proc = latest;


                // The post-process reference is resolved against ProcessInstances: by ID when it
                // has one, otherwise by case-insensitive name against each instance's ToString. A
                // hit rewrites Name and ID from the found instance, and a miss clears the
                // reference.
                if (proc.PostProcess != null)
                {
                    ProcessBase p = null;
                    if (proc.PostProcess.ID > 0)
                    {

                        p = ProcessInstances.Find(delegate(ProcessBase pb)
                        {
                            return pb.ID == proc.PostProcess.ID;
                        });
                    }
                    else
                    {

                        p = ProcessInstances.Find(delegate(ProcessBase pb)
                        {
                            return pb.ToString().ToLower() == proc.PostProcess.Name.ToVeltevikString().ToLower();
                        });
                    }

                    if (p != null)
                    {
                        proc.PostProcess.Name = (p).ToString();
                        proc.PostProcess.ID = p.ID;
                    }
                    else
                    {
                        proc.PostProcess = null;
                    }
                }

                // The server constraint survives only if its GUID matches a listed server,
                // ignoring case. Its Name is then taken from that entry, so a renamed server shows
                // its current name.
                if(proc.ServerConstraint != null)
                {
                    GarriVioInfo si = serverInfoList.Find(delegate(GarriVioInfo s)
                    {
                        return s.ServerGuid.ToVeltevikString().ToLower() == proc.ServerConstraint.ServerGuid.ToVeltevikString().ToLower();
                    });
                    if (si !=  null)
                    {
                        proc.ServerConstraint.Name = si.Name;
                    }
                    else
                        proc.ServerConstraint = null;
                }

                // The reloaded instance is appended at the end of ProcessInstances, in place of
                // the entry removed above.
                ProcessInstances.Add(proc);
            }
            else
            {
                // For a new process the post-process is matched by name only. It is kept only when
                // the found process has the same ClientNumber as the new one.
                if (proc.PostProcess != null)
                {
                    ProcessBase p = ProcessInstances.Find(delegate(ProcessBase pb)
                    {
                        return pb.ToString().ToLower() == proc.PostProcess.Name.ToVeltevikString().ToLower();
                    });
                    if (p != null && proc.ClientNumber == p.ClientNumber)
                    {
                        proc.PostProcess.Name = (p).ToString();
                        proc.PostProcess.ID = p.ID;
                    }
                    else
                    {
                        proc.PostProcess = null;
                    }
                }

                if(proc.ServerConstraint != null)
                {
                    GarriVioInfo si =serverInfoList.Find(delegate(GarriVioInfo s)
                    {
                        return s.ServerGuid.ToVeltevikString().ToLower() == proc.ServerConstraint.ServerGuid.ToVeltevikString().ToLower();
                    });
                    if (si !=  null)
                    {
                        // Because the match ignores case, the GUID is replaced with the list's own
                        // value. A GUID that differs only in case takes the server's spelling.
                        proc.ServerConstraint.ServerGuid = si.ServerGuid;
                        proc.ServerConstraint.Name = si.Name;
                    }
                    else
                        proc.ServerConstraint = null;
                }



            }

            ClassPropertyForm<ProcessBase> pf = new ClassPropertyForm<ProcessBase>(proc);

            // The editor offers only connections whose ConnectionType equals the process's
            // SourceType, or TargetType for targets.
            pf.AvailableSourceConnections = ConnectionInstances.FindAll(delegate(ConnectionBase conn)
            {
                return conn.ConnectionType == proc.SourceType;
            });

            pf.AvailableTargetConnections = ConnectionInstances.FindAll(delegate(ConnectionBase conn)
            {
                return conn.ConnectionType == proc.TargetType;
            });

            // Processes that are EventBase or a subclass of it are left out of the processes the
            // editor offers.
            pf.AvailableProcesses = ProcessInstances.FindAll(delegate(ProcessBase p)
            {
                return !VeltevikUtils.IsTypeOrSubclassOf(p, typeof(EventBase));
            });

            pf.AvailableServers = serverInfoList;


            //below, ID=0 means the new Process is not yet yet inserted
            if (proc.ID <= 0)
            {
                List<ConnectionBase> sourceconnections = ConnectionInstances.FindAll(delegate(ConnectionBase conn)
                {
                    return conn.ConnectionType == proc.SourceType;
                });
                if(sourceconnections.Count() == 1)
                    pf.WorkingObject.Source = sourceconnections[0];

                List<ConnectionBase> targetconnections = ConnectionInstances.FindAll(delegate(ConnectionBase conn)
                {
                    return conn.ConnectionType == proc.TargetType;
                });
                if (targetconnections.Count() == 1)
                    pf.WorkingObject.Target = targetconnections[0];
            }

            // Saving and validation are handed to SaveProcess and ValidateProcess through the
            // editor. This method only returns the dialog's result to its caller.
            pf.SaveMethod = SaveProcess;
            pf.ValidateMethod = ValidateProcess;
            pf.ServiceClient = this.Server;
            SetEnabledTo(true);
            return pf.ShowDialog();
        }

        #endregion

        #region DataService callbacks

        /// <summary>
        /// Imports a data service from an XML file as a new, unsaved object and opens it in the
        /// data-service editor. It joins DataServiceInstances only on OK.
        /// </summary>
        private void DataService_Import_Clicked()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "XML|*.xml";
            ofd.Multiselect = false;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                List<DataServiceBase> dataServiceTypes = VeltevikGlobalConfig.Instance.DataServiceTypes;
                // The type array holds the runtime type of each registered data-service prototype,
                // with ProcessChoice and ServerChoice in the last two slots. For example, 3
                // prototypes give 5 entries: indexes 0 to 2 for them, 3 for ProcessChoice and 4
                // for ServerChoice.
                Type[] types = new Type[dataServiceTypes.Count + 2];
                for (int i = 0; i < dataServiceTypes.Count; i++)
                    types[i] = ((dataServiceTypes[i])).GetType();
                types[types.Length - 2] = typeof(ProcessChoice);
                types[types.Length - 1] = typeof(ServerChoice);
                DataServiceBase dsb = VeltevikUtils.DeserializeFromXml<DataServiceBase>(System.IO.File.ReadAllText(ofd.FileName), types);
                // The import is reset to a new object: ID and SourceConnectionId become 0 and the
                // attached process is removed.
                dsb.ID = 0;
                dsb.SourceConnectionId = 0;
                dsb.Process = null;
                // Drill links to services that already have an ID above 0 are cut, clearing both
                // DrillService and DrillColumn, while links with ID 0 or less are kept. Each
                // nested null check guards the next level down.
                if (dsb.Query != null)
                    if (dsb.Query.Columns != null)
                        foreach (VeltevikQuerySchemaColumn c in dsb.Query.Columns)
                            if (c.DrillService != null)
                                if (c.DrillService.ID > 0)
                                {
                                    c.DrillService = null;
                                    c.DrillColumn = null;
                                }
                if (ShowDataServiceProperties(dsb) == DialogResult.OK)
                {
                    dsb.SetLocalObject(false);
                    DataServiceInstances.Add(dsb);
                }
                Refresh_TreeNode_DataServices();
            }
        }

        /// <summary>
        /// The Tag is a prototype of the chosen data-service type. A fresh instance of the same
        /// runtime type is created and edited, and the prototype itself stays untouched.
        /// </summary>
        private void DataService_New_Clicked(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (mi.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(mi.Tag, typeof(DataServiceBase)))
            {
                DataServiceBase d = (DataServiceBase)Activator.CreateInstance((mi.Tag).GetType());
                if (ShowDataServiceProperties(d) == DialogResult.OK)
                {
                    d.SetLocalObject(false);
                    DataServiceInstances.Add(d);
                }
                Refresh_TreeNode_DataServices();
            }
        }

        /// <summary>
        /// Activates schedules for every data service in DataServiceInstances, not just a
        /// selection. It follows the same per-item rules as process lists: inactive schedules are
        /// skipped, null schedules are reported, and items with a pending Scheduled service action
        /// are left alone.
        /// </summary>
        private void DataServices_Start_Schedule_Clicked()
        {
            RunAsynch(delegate()
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_ActivateSchedules"));
                foreach (DataServiceBase d in DataServiceInstances)
                {
                    try
                    {
                        if (d.ServiceSchedule != null)
                        {
                            if (d.ServiceSchedule.Active)
                            {
                                //Existing scheduled actions need to be cancelled first
                                if (Server.ServiceProxy.GET_ServiceAction_List(d.ID, ServiceActionStatus.Pending, ServiceActionStartTypes.Scheduled, null, null, null, null, null, null).Count <= 0)
                                {
                                    // Validation and the next-date lookup run before anything is
                                    // queued. An exception from them, or a null date, stops only
                                    // this data service.
                                    d.ServiceSchedule.Validate(true);

                                    DateTime? start = d.ServiceSchedule.GetNextActionDate(true);

                                    if (start == null)
                                        throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + d.ToString());

                                    OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", d.ToString(), d.ID)));
                                    string serverGuid = null;
                                    if (d.ServerConstraint != null)
                                        serverGuid = d.ServerConstraint.ServerGuid;

                                    Server.ServiceProxy.ADD_ServiceAction(d.ID, ServiceActionStartTypes.Scheduled, (DateTime)start, null, serverGuid);
                                    OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                                    OnLocalMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), d.ToString())));

                                    // As with processes, the service action is queued first. Then
                                    // the scheduled flag is saved and mirrored on the local
                                    // object.
                                    Server.ServiceProxy.SAVE_DataServiceScheduled(d.ID, true);
                                    d.IsScheduled = true;
                                    d.HasScheduledActions = true;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_NoSchedule") + " " + d.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        OnLocalError(ex);
                    }
                }
                this.Invoke((MethodInvoker)delegate()
                {
                    Refresh_TreeNode_DataServices();
                });
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);

        }

        /// <summary>
        /// Deactivates schedules for every data service in DataServiceInstances. Pending service
        /// actions are deleted only where CountPending found some, and the scheduled flag is then
        /// saved as false.
        /// </summary>
        private void DataServices_Stop_Schedule_Clicked()
        {
            RunAsynch(delegate()
            {
                // A single try encloses the whole loop, so an exception for one data service ends
                // the run for the rest. The tree is still refreshed and the status set to Ready
                // afterwards.
                try
                {
                    OnAction(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules"));
                    foreach (DataServiceBase d in DataServiceInstances)
                    {
                        // Pending actions (status 0) of this data service in the queue.
                        int CountPending = Server.ServiceProxy.GET_ServiceAction_List(d.ID, ServiceActionStatus.Pending, null, null, null, null, null, null, null).Count;

                        if (Server.ServiceProxy.GET_ServiceAction_List(d.ID, ServiceActionStatus.Pending, ServiceActionStartTypes.Scheduled, null, null, null, null, null, null).Count <= 0)
                        {
                            if (CountPending > 0)
                            {
                                OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeactivateSchedules") + " '{0}' (ID={1})", d.ToString(), d.ID)));
                                Server.ServiceProxy.DELETE_ServiceActions(d.ID, null, ServiceActionStatus.Pending, null, null, null, "");
                            }
                            Server.ServiceProxy.SAVE_DataServiceScheduled(d.ID, false);
                            d.IsScheduled = false;
                            d.HasScheduledActions = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnLocalError(ex);
                }
                this.Invoke((MethodInvoker)delegate()
                {
                    Refresh_TreeNode_DataServices();
                });
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);
        }

        /// <summary>
        /// Queues a Single service action starting now for every data service in
        /// DataServiceInstances, each inside its own try. No refresh follows, because no flags
        /// change.
        /// </summary>
        private void DataServices_Start_Clicked()
        {
            RunAsynch(delegate()
            {
                OnAction(GlobalLocalizedStrings.Localize("MSG_StartService"));
                foreach (DataServiceBase d in DataServiceInstances)
                {
                    try
                    {
                        OnLocalMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_CreateAction") + " '{0}' (ID={1})", d.ToString(), d.ID)));
                        string serverGuid = null;
                        if (d.ServerConstraint != null)
                            serverGuid = d.ServerConstraint.ServerGuid;
                        Server.ServiceProxy.ADD_ServiceAction(d.ID, ServiceActionStartTypes.Single, DateTime.Now, null, serverGuid);
                        OnLocalMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_ActionCreated")));
                        OnLocalMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_ServiceScheduled"), d.ToString())));
                    }
                    catch (Exception ex)
                    {
                        OnLocalError(ex);
                    }
                }
                OnAction(GlobalLocalizedStrings.Localize("Ready"));
            }, true);

        }

        /// <summary>
        /// Shows the version the server reports for a saved data service, looked up by its ID.
        /// </summary>
        void DataService_Get_Version(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (mi.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(mi.Tag, typeof(DataServiceBase)))
            {
                DataServiceBase d = (DataServiceBase)((MenuItem)sender).Tag;
                MessageBox.Show(Server.ServiceProxy.GET_DataServiceVersion(d.ID), "Version",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Shows the version of the locally loaded data-service type without calling the server. A
        /// fresh instance is created through the parameterless constructor and asked for its
        /// version.
        /// </summary>
        void DataServicePlugin_Get_Version(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (mi.Tag != null && VeltevikUtils.IsTypeOrSubclassOf(mi.Tag, typeof(DataServiceBase)))
            {
                DataServiceBase d = (DataServiceBase)Activator.CreateInstance(mi.Tag.GetType());
                MessageBox.Show(d.GetVersion(), "Version",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        #endregion
    }
}
