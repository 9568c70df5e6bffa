/*
 * Provides an abstract, serializable base for synchronization processes that links a source
 * connection to a target connection. It lazily creates five configuration controls and wires their
 * save, open and change hooks so that edits in one control reload the parameters of the others. At
 * run time it fills placeholders in the client where clause from the current record's column
 * values. It also writes last-sync version and date parameters to this process's data mapping and
 * to the mappings of complementary and parallel processes. Finally, it decides which action to
 * queue next after a normal run or a failure, and it records the final action status.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Reflection;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Delegates;

namespace SF_OL_Processes
{
    /// <summary>
    /// The dialog fields below are marked NonSerialized, so serializing a process never includes UI
    /// controls. After deserialization those fields are null until one of the Get...Control methods
    /// creates them again.
    /// </summary>
    [Serializable]
    [DefaultProperty("Name")]
    public abstract class OLSF : ProcessBase
    {
        /// <summary>
        /// Created on the first call to GetScheduleControl and reused afterwards. The same lazy
        /// pattern applies to the other four dialog fields.
        /// </summary>
        [NonSerialized]
        private DefaultProcessScheduleControl ScheduleControl = null;
        [NonSerialized]
        private DefaultProcessControl ConfigDialog = null;
        [NonSerialized]
        private DefaultProcessConversionControl ConversionDialog = null;
        [NonSerialized]
        private DefaultProcessMappingControl MappingDialog = null;
        [NonSerialized]
        private DefaultProcessXmlEditor XmlDialog = null;

        [NonSerialized]
        public readonly object _locker = new object();

        #region BaseControls

        /// <summary>
        /// Creates the general configuration control once and attaches its handlers on that first
        /// call only. Later calls return the same instance, so the ValueChanged handler is never
        /// subscribed twice.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetConfigControl()
        {
            if (this.ConfigDialog == null)
            {
                this.ConfigDialog = new DefaultProcessControl(this);
                this.ConfigDialog.BeforeSave = ConfigDialog_BeforeSave;
                this.ConfigDialog.ValueChanged += ConfigDialog_ValueChanged;
            }
            return this.ConfigDialog;
        }

        /// <summary>
        /// Runs before the general settings are saved. The source connection is checked first, so
        /// at most one of the two messages is thrown. A connection counts as missing when it is
        /// null or its ID is zero or negative.
        /// </summary>
        private void ConfigDialog_BeforeSave()
        {
            if (this.Source == null || this.Source.ID <= 0)
            {
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            }
			else if (this.Target == null || this.Target.ID <= 0)
			{
				throw new Exception("Sie müssen eine Zielverbindung angeben.");
			}

            // A post-process reference whose ID is zero or negative is dropped to null, so an
            // empty selection is not saved as a reference.
            if (this.PostProcess != null && this.PostProcess.ID <= 0)
            {
                this.PostProcess = null;
            }

            // A server constraint with a null or empty ServerGuid is dropped the same way, so
            // FindOrCreateNext... methods only copy a real GUID into new actions.
            if (this.ServerConstraint != null && string.IsNullOrEmpty(this.ServerConstraint.ServerGuid))
            {
                this.ServerConstraint = null;
            }
        }

        /// <summary>
        /// Changing the source or target connection changes which parameters apply, so both
        /// dependent dialogs reload them. The property name is compared case-insensitively. Each
        /// dialog is null-checked because it may not have been created yet.
        /// </summary>
        private void ConfigDialog_ValueChanged(string propertyName, object propertyValue)
        {
            if (propertyName.ToLower() == "source" || propertyName.ToLower() == "target")
            {
                if (this.ConversionDialog != null) this.ConversionDialog.LoadParams();
                if (this.MappingDialog != null) this.MappingDialog.LoadParams();
            }
        }

        public IVeltevikConfigControl<ProcessBase> GetScheduleControl()
        {
            if (this.ScheduleControl == null)
            {
                this.ScheduleControl = new DefaultProcessScheduleControl(this);
                this.ScheduleControl.BeforeSave = ScheduleControl_BeforeSave;
            }
            return this.ScheduleControl;
        }

        /// <summary>
        /// Runs before the schedule is saved. It re-validates the schedule and then clears the
        /// fields that the chosen trigger type does not use. Trigger types not listed in the switch
        /// are left untouched.
        /// </summary>
        private void ScheduleControl_BeforeSave()
        {
            if (this.ProcessSchedule != null)
            {
                // neu validieren, da der User ja änderungen gemacht haben kann
                this.ProcessSchedule.Validate(true);

                switch (this.ProcessSchedule.TriggerType)
                {
                    // A one-time trigger uses none of the recurrence fields, so day names, days
                    // and months are all cleared.
                    case TaskSchedulerTriggerTypes.once:
                        this.ProcessSchedule.DayNames = null;
                        this.ProcessSchedule.Days = null;
                        this.ProcessSchedule.Months = null;
                        break;
                    // A weekly trigger keeps only DayNames.
                    case TaskSchedulerTriggerTypes.weekly:
                        this.ProcessSchedule.Days = null;
                        this.ProcessSchedule.Months = null;
                        break;
                    case TaskSchedulerTriggerTypes.monthly:
                        // With automatic monthly choice the trigger is defined by day names, so
                        // the explicit Days list is cleared. Otherwise the explicit Days are kept
                        // and DayNames is cleared.
                        if (this.ProcessSchedule.MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.automatic)
                        {
                            this.ProcessSchedule.Days = null;
                        }
                        else
                        {
                            this.ProcessSchedule.DayNames = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the mapping control once and hooks BeforeOpen and ValueChanged on that first
        /// call.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetMappingControl()
        {
            if (this.MappingDialog == null)
            {
                this.MappingDialog = new DefaultProcessMappingControl(this);
                this.MappingDialog.BeforeOpen = MappingDialog_BeforeOpen;
                this.MappingDialog.ValueChanged += MappingDialog_ValueChanged;
            }
            return this.MappingDialog;
        }

        /// <summary>
        /// Raises the same exceptions as ConfigDialog_BeforeSave when the source or target
        /// connection is missing. A mapping has no meaning without both ends.
        /// </summary>
        private void MappingDialog_BeforeOpen()
        {
            if (this.Source == null || this.Source.ID <= 0)
            {
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            }
            else if (this.Target == null || this.Target.ID <= 0)
            {
                throw new Exception("Sie müssen eine Zielverbindung angeben.");
            }
        }

        /// <summary>
        /// Marks the process as changed and reloads the conversion dialog's parameters after a
        /// mapping edit. When the controls come from GetAllConfigControls, the conversion dialog is
        /// created before the mapping dialog.
        /// </summary>
        private void MappingDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
            //MAP laden
            this.ConversionDialog.LoadParams();
        }

        public IVeltevikConfigControl<ProcessBase> GetConversionControl()
        {
            if (this.ConversionDialog == null)
            {
                this.ConversionDialog = new DefaultProcessConversionControl(this);
                this.ConversionDialog.BeforeOpen = ConversionDialog_BeforeOpen;
                this.ConversionDialog.ValueChanged += ConversionDialog_ValueChanged;
            }
            return this.ConversionDialog;
        }

        /// <summary>
        /// Applies the same source-then-target connection check as the mapping dialog before the
        /// conversion dialog opens.
        /// </summary>
        private void ConversionDialog_BeforeOpen()
        {
            if (this.Source == null || this.Source.ID <= 0)
            {
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            }
            else if (this.Target == null || this.Target.ID <= 0)
            {
                throw new Exception("Sie müssen eine Zielverbindung angeben.");
            }
        }

        /// <summary>
        /// Mirrors MappingDialog_ValueChanged: a conversion edit marks the process changed and
        /// reloads the mapping dialog. GetAllConfigControls creates that dialog right after this
        /// one.
        /// </summary>
        private void ConversionDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
            //MAP laden
            this.MappingDialog.LoadParams();
        }

        public IVeltevikConfigControl<ProcessBase> GetXmlControl()
        {
            if (this.XmlDialog == null)
            {
                this.XmlDialog = new DefaultProcessXmlEditor(this);
                this.XmlDialog.BeforeOpen = XmlDialog_BeforeOpen;
                this.XmlDialog.ValueChanged += XmlDialog_ValueChanged;
            }
            return this.XmlDialog;
        }

        /// <summary>
        /// Rebinds the editor to this process each time it opens, so it always shows the current
        /// state of the object.
        /// </summary>
        private void XmlDialog_BeforeOpen()
        {
            this.XmlDialog.SelectedObject = this;
        }

        /// <summary>
        /// A raw XML edit can touch any property, so both dependent dialogs are reloaded if they
        /// exist.
        /// </summary>
        private void XmlDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
            //MAP laden
            if (this.ConversionDialog != null) this.ConversionDialog.LoadParams();
            if (this.MappingDialog != null) this.MappingDialog.LoadParams();
        }

        /// <summary>
        /// Returns the five controls in a fixed order. Because each getter caches its control,
        /// repeated calls return the same instances.
        /// </summary>
        public override List<IVeltevikConfigControl<ProcessBase>> GetAllConfigControls()
        {
            return new List<IVeltevikConfigControl<ProcessBase>>
            {
                this.GetConfigControl(),
                this.GetScheduleControl(),
                this.GetConversionControl(), // BASimpleCMapping-Process braucht dringend Conversion vor Mapping
                this.GetMappingControl(),
                this.GetXmlControl()
            };
        }
        #endregion

        /// <summary>
        /// GetExecutingAssembly resolves to the assembly containing this base class, even when a
        /// derived process lives in another assembly.
        /// </summary>
        public override string GetVersion()
        {
            return "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #region Extensions

        /// <summary>
        /// Replaces placeholders of the form #path# in ClientWhereClause with column values of the
        /// given record. Matching ignores case, and single quotes in a value are doubled so it fits
        /// inside an SQL string literal. For example, with SourceObject "Kunde" and a column Name
        /// holding O'Neil, each of #Kunde.dbo.Name#, #kunde.Name# and #Name# becomes O''Neil. The
        /// value is inserted without surrounding quotes, so the template must supply them.
        /// Regex.Replace throws on null input, so ClientWhereClause must be set whenever the record
        /// has columns.
        /// </summary>
        public string ParseWhereClause(VeltevikObject CurrentSourceObject)
        {
            string NewWhereClause = this.ClientWhereClause;

            // Top-level columns can be addressed with the full dbo path, with the object prefix,
            // or by bare name. The surrounding # signs keep #Name# from matching inside
            // #Kunde.Name#.
            foreach (VeltevikColumn column in CurrentSourceObject.Columns)
            {
                List<string> PathTypes = new List<string>
                {
                    this.SourceObject + ".dbo." + column.Name,
                    this.SourceObject + "." + column.Name,
                    column.Name
                };

                foreach (string PathType in PathTypes)
                {
                    // The name is escaped, so spaces and regex metacharacters in it match as they
                    // are, and the value is inserted as it is, without substitution tokens.
                    NewWhereClause = Regex.Replace(NewWhereClause,
                                                  @"\#" + Regex.Escape(PathType) + @"\#",
                                                    m => column.Value.ToVeltevikString().Replace("'", "''"),
                                                    RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace
                                                  );
                }
            }

            // Columns of related objects are addressed through their object group name, plus the
            // object's LinkType when one is set. Once a placeholder has been replaced it no longer
            // matches, so when two objects in a group share a column name, the first one processed
            // supplies the value.
            foreach (VeltevikObjectGroup objectGroup in CurrentSourceObject.ObjectGroups)
            {
                foreach (VeltevikObject Object in objectGroup.Objects)
                {
                    foreach (VeltevikColumn column in Object.Columns)
                    {
                        List<string> PathTypes = new List<string>();

                        // Example with LinkType: group "Orders", link type "Main" and column "Nr"
                        // accept #Orders.Main.Nr# and #Main.Nr#, as well as both prefixed forms.
                        if (!String.IsNullOrEmpty(Object.LinkType))
                        {
                            PathTypes = new List<string>
                            {
                                this.SourceObject + ".dbo." + objectGroup.Name + "." + Object.LinkType + "." + column.Name, //ohne .dbo. zwischen Objektgruppennamen geht nicht (wird angefügt)
                                this.SourceObject + "." + objectGroup.Name + "." + Object.LinkType + "." + column.Name,
                                objectGroup.Name + "." + Object.LinkType + "." + column.Name,
                                Object.LinkType + "." + column.Name
                            };
                        }
                        else
                        {
                            // Without a link type, the group name alone qualifies the column, for
                            // example #Orders.Nr#. A bare column name is not accepted here, unlike
                            // for top-level columns.
                            PathTypes = new List<string>
                            {
                                this.SourceObject + ".dbo." + objectGroup.Name + "." + column.Name, //ohne .dbo. zwischen Objektgruppennamen geht nicht (wird angefügt)
                                this.SourceObject + "." + objectGroup.Name + "." + column.Name,
                                objectGroup.Name + "." + column.Name
                            };
                        }

                        foreach (string PathType in PathTypes)
                        {
                            NewWhereClause = Regex.Replace(NewWhereClause,
                                                          @"\#" + Regex.Escape(PathType) + @"\#",
                                                            m => column.Value.ToVeltevikString().Replace("'", "''"),
                                                            RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace
                                                          );
                        }
                    }
                }
            }
            return NewWhereClause;
        }

        /// <summary>
        /// Updates this process's own mapping after a sync. LastSyncDate is always set.
        /// DateTimeOnly skips the version parameter and VersionOnly skips the date parameter; with
        /// both flags set, only LastSyncDate changes.
        /// </summary>
        public void IncreaseOwnDataMapping(VeltevikDataMapping ownMapping, int? NewVersion, DateTime newUpdatedDate, ref VeltevikJobResult result, bool DateTimeOnly = false, bool VersionOnly = false)
        {
            ownMapping.LastSyncDate = newUpdatedDate;
            if (!DateTimeOnly) ownMapping.SetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, NewVersion);
            if (!VersionOnly) ownMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, newUpdatedDate);
            // The saved mapping replaces only the local parameter, because ownMapping is not
            // passed by ref. Its ID is used in the debug message that follows.
            ownMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(ownMapping);
            result.Messages.Add(new VeltevikMessage(MessageLevels.Debug, String.Format("Das eigene Mapping wurde aktualisiert. ProzessId: {0}, MappingId: {1}, NewVersion: {2}, NewSynchDate: {3}", base.ID, ownMapping.ID, (NewVersion.HasValue ? NewVersion.Value.ToString() : "NULL (!)"), newUpdatedDate)));
        }

        /// <summary>
        /// Propagates the sync state to complementary processes, which look up mappings by this
        /// record's source ID. An existing mapping gets only its version and date parameters
        /// updated. When none exists, a new mapping is created only for a process running in
        /// exactly the opposite direction.
        /// </summary>
        public void IncreaseComplementaryMappings(string CurrentSourceId, string CurrentTargetId, int? NewVersion, DateTime newUpdatedDate, ref VeltevikJobResult result, bool DateTimeOnly = false, bool VersionOnly = false)
        {
            // CompInfo.TargetObject == ThisProcessObj.SourceObject --> entspricht "DestinationID" bzw. "EntityID" bzw. "TargetRecordId" in Bezug zum aktuellen Prozess
            List<VeltevikProcessInfo> CompProcessInfos = VeltevikDatabaseWrapper.Instance.GetProcessInfoComplementary(this.ID);
            List<VeltevikDataMapping> CompDataMappings = VeltevikDatabaseWrapper.Instance.GetDataMappingComplementaryBySourceId(this.ID, CurrentSourceId);

            foreach (VeltevikProcessInfo CompProcessInfo in CompProcessInfos)
            {
                VeltevikDataMapping CompMapping = CompDataMappings.Find(m => m.ProcessId == CompProcessInfo.ID);
                if (CompMapping != null)
                {
                    // update mapping for complement
                    if (!DateTimeOnly) CompMapping.SetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, NewVersion);
                    if (!VersionOnly) CompMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, newUpdatedDate);
                    CompMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(CompMapping);
                    result.Messages.Add(new VeltevikMessage(MessageLevels.Debug, String.Format("Das Mapping des Komplemetär-Prozesses wurde aktualisiert. KomplementärProzessId: {0}, KomplementärMappingId: {1}, NewVersion: {2}, NewSynchDate: {3}", CompProcessInfo.ID, CompMapping.ID, (NewVersion.HasValue ? NewVersion.Value.ToString() : "NULL (!)"), newUpdatedDate)));
                }
                else if (CompProcessInfo.SourceObject.ToVeltevikString().ToLower() == base.TargetObject.ToVeltevikString().ToLower() &&
                        CompProcessInfo.TargetObject.ToVeltevikString().ToLower() == base.SourceObject.ToVeltevikString().ToLower())
                {
                    // create new mapping for complement
                    CompMapping = new VeltevikDataMapping();
                    CompMapping.ProcessId = CompProcessInfo.ID;
                    // For example, if this process maps source record "A1" to target "P7", the
                    // reverse process gets SourceRecordId "P7" and TargetRecordId "A1".
                    CompMapping.SourceRecordId = CurrentTargetId; // rolle vertauscht!!!
                    CompMapping.TargetRecordId = CurrentSourceId;
                    CompMapping.LastSyncDate = newUpdatedDate;
                    if (!DateTimeOnly) CompMapping.SetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, NewVersion);
                    if (!VersionOnly) CompMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, newUpdatedDate);
                    CompMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(CompMapping);
                    result.Messages.Add(new VeltevikMessage(MessageLevels.Debug, String.Format("Für den direkten Komplemetär-Prozess wurde ein neues Mapping angelegt. KomplementärProzessId: {0}, KomplementärMappingId: {1}, NewVersion: {2}, NewSynchDate: {3}", CompProcessInfo.ID, CompMapping.ID, (NewVersion.HasValue ? NewVersion.Value.ToString() : "NULL (!)"), newUpdatedDate)));
                }
            }
        }

        /// <summary>
        /// Propagates the sync state to parallel processes. Their mappings are looked up by this
        /// record's target ID. The flags behave as in IncreaseOwnDataMapping.
        /// </summary>
        public void IncreaseParallelMappings(string CurrentSourceId, string CurrentTargetId, int? NewVersion, DateTime newUpdatedDate, ref VeltevikJobResult result, bool DateTimeOnly = false, bool VersionOnly = false)
        {
            List<VeltevikProcessInfo> PartnerProcessInfos = VeltevikDatabaseWrapper.Instance.GetProcessInfoParallel(this.ID);
            List<VeltevikDataMapping> PartnerDataMappings = VeltevikDatabaseWrapper.Instance.GetDataMappingParallelByTargetId(this.ID, CurrentTargetId);

            foreach (VeltevikProcessInfo PartnerProcessInfo in PartnerProcessInfos)
            {
                // The list can include this process itself, which is skipped so that its own
                // mapping is not touched here.
                if (PartnerProcessInfo.ID != this.ID)
                {
                    VeltevikDataMapping PartnerMapping = PartnerDataMappings.Find(m => m.ProcessId == PartnerProcessInfo.ID); //var wichtig für Update, da ID benötigt würde
                    if (PartnerMapping != null)
                    {
                        if (!DateTimeOnly) PartnerMapping.SetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, NewVersion);
                        if (!VersionOnly) PartnerMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, newUpdatedDate);
                        PartnerMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(PartnerMapping);
                        result.Messages.Add(new VeltevikMessage(MessageLevels.Debug, String.Format("Das Mapping des Partner-Prozesses wurde aktualisiert. PartnerProzessId: {0}, PartnerMappingId: {1}, NewVersion: {2}, NewSynchDate: {3}", PartnerProcessInfo.ID, PartnerMapping.ID, (NewVersion.HasValue ? NewVersion.Value.ToString() : "NULL (!)"), newUpdatedDate)));
                    }
                    else if (PartnerProcessInfo.SourceObject.ToVeltevikString().ToLower() == base.SourceObject.ToVeltevikString().ToLower() &&
                             PartnerProcessInfo.TargetObject.ToVeltevikString().ToLower() == base.TargetObject.ToVeltevikString().ToLower())
                    {
                        // create new mapping for partner
                        PartnerMapping = new VeltevikDataMapping();
                        PartnerMapping.ProcessId = PartnerProcessInfo.ID;
                        PartnerMapping.SourceRecordId = CurrentSourceId;
                        PartnerMapping.TargetRecordId = CurrentTargetId;
                        PartnerMapping.LastSyncDate = newUpdatedDate;
                        if (!DateTimeOnly) PartnerMapping.SetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, NewVersion);
                        if (!VersionOnly) PartnerMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, newUpdatedDate);
                        PartnerMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(PartnerMapping);
                        result.Messages.Add(new VeltevikMessage(MessageLevels.Debug, String.Format("Für den Partner-Prozesses wurde ein neues Mapping angelegt. PartnerProzessId: {0}, PartnerMappingId: {1}, NewVersion: {2}, NewSynchDate: {3}", PartnerProcessInfo.ID, PartnerMapping.ID, (NewVersion.HasValue ? NewVersion.Value.ToString() : "NULL (!)"), newUpdatedDate)));
                    }
                }
            }
        }
        #endregion Extensions

        #region Methods

        /// <summary>
        /// Decides the follow-up action after a run and returns null when nothing should be queued.
        /// A failure under ErrorActions other than STOP and IGNORE falls through to the normal
        /// scheduling below.
        /// </summary>
        public VeltevikAction FindOrCreateNextOwnAction()
        {
            VeltevikAction result = null;
            if (this.Action.StartType != ActionStartTypes.Scheduled) return null; //run once
            if (this.Action.Status == ActionStatus.Failed && this.ErrorAction == ErrorActions.STOP) return null; //error cancle -> no next action
            // With IGNORE, a failed scheduled run is retried by copying the current action with a
            // start time one minute from now. Pending actions and the schedule are not consulted
            // in this case.
            if (this.Action.Status == ActionStatus.Failed && this.ErrorAction == ErrorActions.IGNORE) //error wait -> retry action
            {
                result = new VeltevikAction(this.Action);
                result.ExecuteDate = DateTime.Now.AddMinutes(1);
                if (this.ServerConstraint != null) result.ServerGuid = this.ServerConstraint.ServerGuid;
                return result;
            }

            //01. test if there is a pending own action
            List<VeltevikAction> PendingActions = VeltevikDatabaseWrapper.Instance.GetActions("act_procId = " + this.ID + " AND act_status = '" + ActionStatus.Pending + "' AND act_id <> " + this.Action.ID);
            if (PendingActions != null && PendingActions.Count > 0)
            {
                PendingActions = PendingActions.FindAll(act => act.StartType == ActionStartTypes.Scheduled);
                if (PendingActions != null && PendingActions.Count > 0)
                {
                    // When several scheduled actions are pending, the earliest ExecuteDate wins
                    // and the others stay queued. The warning that follows reports their total
                    // count.
                    PendingActions = PendingActions.OrderBy(act => act.ExecuteDate).ToList();
                    result = PendingActions.First();
                    if (PendingActions.Count > 1) OnMessage(MessageLevels.Warning, "ACHTUNG! Es wurden " + PendingActions.Count + " anstehende Operationen für den Prozess gefunden.");
                }
            }

            //02. if no pending action -> create next own action from schedule
            if (result == null)
            {
                // The code treats a null result from Validate(false) as a valid schedule. An
                // invalid or removed schedule leads to no next action.
                if (this.ProcessSchedule != null && this.ProcessSchedule.Validate(false) == null)
                {
                    // GetNextScheduleDate returns no value once the schedule has run out, so the
                    // process then stops recurring.
                    DateTime? nextScheduledDateTime = this.GetNextScheduleDate(false);
                    if (nextScheduledDateTime.HasValue)
                    {
                        //create next process-info & assign parameters (same as original action + next date)
                        result = new VeltevikAction(this.Action);
                        result.ExecuteDate = nextScheduledDateTime.Value;
                        OnMessage(MessageLevels.Debug, "Der Prozess wird erneut für folgende Uhrzeit eingereiht: " + nextScheduledDateTime.Value);
                    }
                    else
                    {
                        OnMessage(MessageLevels.Debug, "Der Zeitplan ist abgelaufen. Der Prozess wird nicht erneut eingereiht.");
                    }
                }
                else
                {
                    OnMessage(MessageLevels.Warning, "Der Zeitplan wurde während der Ausführung entfernt oder ist ungültig. Der Prozess wird nicht erneut eingereiht.");
                }
            }

            // The server constraint is applied both to a pending action that was found and to a
            // newly created one.
            if (result != null && this.ServerConstraint != null) result.ServerGuid = this.ServerConstraint.ServerGuid;
            return result;
        }

        /// <summary>
        /// Queues a one-time error-handling run after a failure. The action is created only when
        /// ErrorAction is REPEAT_DIFFERENCES or Force is true.
        /// </summary>
        public VeltevikAction FindOrCreateNextErrorAction(bool Force = false)
        {
            //exit
            if (this.Action.Status != ActionStatus.Failed) return null;

            // A failed FailRepeat action is never queued again, so error handling cannot chain
            // into an endless series of retries.
            if (this.Action.StartType == ActionStartTypes.FailRepeat)
            {
                OnMessage(MessageLevels.Debug, "Die aktuelle Aktion war bereits eine Fehlerbehandlung und wird nicht wieder eingereiht.");
                return null;
            }

            if (this.ErrorAction != ErrorActions.REPEAT_DIFFERENCES && !Force) return null;

            // Copies the current action, marks it FailRepeat and schedules it one minute from now.
            VeltevikAction result = new VeltevikAction(this.Action);
            result.StartType = ActionStartTypes.FailRepeat;
            result.ExecuteDate = DateTime.Now.AddMinutes(1);
            OnMessage(MessageLevels.Debug, "Es wird ein Fehlerwiederholungsprozess zur sofortigen Ausführung eingereiht.");
            if (this.ServerConstraint != null) result.ServerGuid = this.ServerConstraint.ServerGuid;
            return result;
        }

        /// <summary>
        /// Sets the final status. Any child result of Failed marks the action Failed, unless it
        /// is Canceled: that is kept as it is and reported as a user cancel. Only when the action is
        /// neither canceled nor failed does it become Complete. The action is saved in every case.
        /// </summary>
        public void FinishProcessRollback(List<VeltevikJobResult> results)
        {
            foreach (VeltevikJobResult result in results)
            {
                // Only Failed child results affect the status. Every other result type leaves the
                // action's status as it was.
                switch (result.Result)
                {
                    case VeltevikJobResultTypes.Failed:
                        // wenn ein Kindprozess Fehler hatte, dann defintiv fehlerhaft
                        if (this.Action.Status != ActionStatus.Canceled) this.Action.Status = ActionStatus.Failed;
                        break;
                    default:
                        break;
                }
            }

            // Canceled is checked before Failed, so a user cancel is reported as such even when
            // children had errors.
            if (this.Action.Status == ActionStatus.Canceled)
            {
                //User Abbruch beachten
                OnError(new Exception("Abbruch durch Benutzer"));
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (this.Action.Status == ActionStatus.Failed)
            {
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem Fehler abgeschlossen.");
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else
            {
                // Any status that is neither Canceled nor Failed, whatever it was before, is
                // replaced by Complete here.
                this.Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde erfolgreich abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE);
            }

            base.Server.SAVE_Action(base.Action);
        }
        #endregion
    }
}
