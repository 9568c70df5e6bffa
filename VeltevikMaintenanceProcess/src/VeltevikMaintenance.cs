/*
 * Runs periodic maintenance by deleting aged records from several stores. These are the process
 * action queue, logs, backup records, change records and the data service queue, and after them
 * old files in the server log folder. Each store has its own age limit in days, and a limit of
 * zero or less skips it. A store may also be archived: matching records are first written one by
 * one as XML files into a configured folder, and only then deleted from the database. The settings
 * are edited through a property grid whose captions come from GetLocalizedString, and through
 * three editor controls that are created on first request and then reused. RunProcess reports
 * progress, checks for cancellation between steps, saves the final status of its action and stores
 * the next scheduled action found by FindOrCreateNextOwnAction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using VELTEVIK.Types;
using System.IO;
using VELTEVIK.ClientServer.Interfaces;
using System.Globalization;
using System.Data.Common;
using VELTEVIK.Types.Interfaces;
using System.ComponentModel;
using VELTEVIK.Types.PropertyGridEditors;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types.Exceptions;
using VELTEVIK.Types.Const;
using VELTEVIK.Common;
using System.Drawing.Design;

namespace VeltevikMaintenanceProcess
{
    /// <summary>
    /// The class is serializable, so the editor control fields below are marked NonSerialized and
    /// come back as null after deserialization; the Get…Control methods then create them again on
    /// the next request.
    /// </summary>
    [Serializable]
    [DefaultProperty("Name")]
    public class VeltevikMaintenance : ProcessBase
    {
        

        #region class attributes and properties

        /// <summary>
        /// Schedule editor, created and wired on the first call to GetScheduleControl and reused
        /// afterwards.
        /// </summary>
        [NonSerialized]
        private DefaultProcessScheduleControl ScheduleControl;
        /// <summary>
        /// Property editor, created on the first call to GetConfigControl; its ValueChanged event
        /// checks the age settings.
        /// </summary>
        [NonSerialized]
        private DefaultProcessControl ConfigDialog;
        /// <summary>
        /// Raw XML editor, created on the first call to GetXmlControl; before each opening it is
        /// pointed at this instance again.
        /// </summary>
        [NonSerialized]
        private DefaultProcessXmlEditor XmlDialog;
        
        /// <summary>
        /// Returns the German text when the current culture name starts with "de", so "de-AT" and
        /// "de-CH" also get German. Every other culture, including the invariant one with an empty
        /// name, gets English. Keys not in this switch fall through to the shared localizer at the
        /// end. The LocalizedCategory, LocalizedDisplayName and LocalizedDescription attributes in
        /// this class name this type together with one of these keys.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            switch (Key)
            {
                // This category is not handled here but passed on to the shared localizer, so the
                // common section matches the caption used in other processes.
                case "CAT_Common": return GlobalLocalizedStrings.Localize("CAT_Common");
                case "CAT_Additional": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Zusätzliche Informationen"; return "Additional Information";
                case "CAT_Execution": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "2. Ausführungsoptionen"; return "2. Execution options";
                case "CAT_IntData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "3. Sicherungsspeicher"; return "3. Backup storage";
                case "CAT_Logs": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "4. Protokolle"; return "4. Logs";
                case "CAT_Queue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "5. Warteschlange Prozesse"; return "5. Queue processes";
                case "CAT_ServiceQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "6. Warteschlange Datendienste"; return "6. Queue data services";
                case "CAT_LogFiles": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "7. Server Protokolldateien"; return "7. Server log files";
                case "CAT_ChangedData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "8. Änderungsspeicher"; return "8. Changed data storage";
                case "VeltevikMaintenance": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Wartungsprozess"; return "Maintenance process";
                case "ServerConstraint": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "3. GarriVio-Einschränkung"; return "3. GarriVio restriction";
                case "DESC_ServerConstraint": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Wählen Sie hier einen GarriVio aus, wo dieser Prozess ausschließlich ausgeführt werden darf. Ohne diese Einschränkung wird der Dienst auf dem nächsten freien Server ausgeführt."; return "Select here a GarriVio, where this process may only be executed. Without this restriction, the service will run on the next free server.";
                case "ErrorAddress": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Abweichende E-Mail Adresse für Fehlermeldung"; return "1. Different e-mail address for error message";
                case "MaxAgeForIntData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Maximales Alter in Tagen eines Backupdatensatzes"; return "1. Maximum age in days of a backup record";
                case "DESC_MaxAgeForIntData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Die erste und die letzte Sicherung werden nicht gelöscht. Hierfür ist ein manuelles Löschen erforderlich."; return "The first and last backups are not deleted. This requires manual deletion.";
                case "BackupToFile": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "2. Alte Daten vor dem Löschen in Dateien archivieren"; return "2. Archive old data to files before deleting";
                case "BackupPath": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "3. Ablagepfad für Archivierung"; return "3. Storage path for archiving";
                case "MaxAgeForLogs": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Maximales Alter in Tagen eines Protokolldatensatzes"; return "1. Maximum age in days of a log record";
                case "MaxAgeForActions": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Maximales Alter in Tagen eines Warteschlangen-Datensatzes"; return "1. Maximum age in days of a queue record";
                case "MaxAgeForDataServices": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Maximales Alter in Tagen eines Warteschlangen-Datensatzes"; return "1. Maximum age in days of a queue record";
                case "MaxAgeForLogFiles": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Maximales Alter in Tagen einer Protokolldatei"; return "1. Maximum age in days of a log file";
                case "MaxAgeForChangedData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "1. Maximales Alter in Tagen eines Änderungsdatensatzes"; return "1. Maximum age in days of a change record";
                    
                //Log-Messages
                case "MSG_StartMaintenance": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Wartung wird gestartet."; return "Maintenance is started.";
                case "ERR_BackupPathQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Der Pfad für die Archivierung von Warteschlangen-Datensätzen ist ungültig."; return "The path for archiving queue records is invalid.";
                case "MSG_SearchQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Suche nach Warteschlangen-Datensätzen."; return "Search for queue records.";
                // The text starts with a space because RunProcess appends it directly after a
                // number, giving for example "42 records were found."
                case "MSG_RecordsFound": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return " Datensätze wurden gefunden."; return " records were found.";
                case "MSG_DeleteQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Warteschlangen-Datensätzen wurden gelöscht."; return "Queue records have been deleted.";
                case "ERR_BackupPathLogs": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Der Pfad für die Archivierung von Protokollen ist ungültig."; return "The path for archiving logs is invalid.";
                case "MSG_SearchLogs": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Suche nach Protokollen."; return "Search for logs.";
                case "MSG_DeleteLogs": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Protokolle wurden gelöscht."; return "Logs have been deleted.";
                case "ERR_BackupPathIntData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Der Pfad für die Archivierung von Backup-Datensätzen ist ungültig."; return "The path for archiving backup records is invalid.";
                case "MSG_SearchIntData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Suche nach Backup-Datensätzen."; return "Search for backup records.";
                case "MSG_DeleteIntData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Backup-Datensätze wurden gelöscht."; return "Backup records have been deleted.";
                case "ERR_BackupPathChangedData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Der Pfad für die Archivierung von Änderungsdatensätzen ist ungültig."; return "The path for archiving change records is invalid.";
                case "MSG_SearchChangedDate": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Suche nach Änderungsdatensätzen."; return "Search for change records.";
                case "MSG_DeleteChangedData": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Änderungsdatensätze wurden gelöscht."; return "Change records have been deleted.";
                case "ERR_BackupPathServiceQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Der Pfad für die Archivierung von Warteschlangen-Datensätzen für Datendienste ist ungültig."; return "The path for archiving queuing records for data services is invalid.";
                case "MSG_SearchServiceQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Suche nach Warteschlangen-Datensätzen für Datendienste."; return "Search for queue records for data services.";
                case "MSG_DeleteServiceQueue": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Warteschlangen-Datensätzen für Datendienste wurden gelöscht."; return "Queue records for data services have been deleted.";
                case "MSG_Complete": if (CultureInfo.CurrentCulture.Name.StartsWith("de")) return "Die Wartung wurde erfolgreich abgeschlossen."; return "The maintenance was completed successfully.";
            }
            // Fallback for every key not listed above, for example ERR_CancelByUser or unknown
            // keys.
            return GlobalLocalizedStrings.Localize(Key);   
        }


        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Additional"), DisplayName("Adaptername")]
        public override string AdapterName
        {
            // Shown read-only in the grid; in English this yields "VELTEVIK Maintenance process".
            get { return "VELTEVIK " + GetLocalizedString("VeltevikMaintenance"); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the defaults for a new process. Five of the stores start with an age limit of 21
        /// days. MaxAgeForLogFiles is not set, so it keeps the int default of 0 and the server log
        /// file cleanup stays off until someone configures it.
        /// </summary>
        public VeltevikMaintenance() : base()
        {
            InternalName = "";
            Name = GetLocalizedString("VeltevikMaintenance");
            MaxAgeForActions = 21;
            MaxAgeForDataServices = 21;
            MaxAgeForIntData = 21;
            MaxAgeForLogs = 21;
            MaxAgeForChangedData = 21;
            // This class declares its own ClientNumber, which hides the one on ProcessBase, so
            // both the hiding property and the base member are set to 0.
            ClientNumber = 0;
            base.ClientNumber = 0;
        }
        #endregion

        #region IVeltevikCommunicationObject Members

        /// <summary>
        /// These members are all hidden from the property grid by Browsable(false). None of them is
        /// read by the maintenance run below.
        /// </summary>
        [Browsable(false)]
        public int ClientNumber { get; set; }

        [Browsable(false)]
        public VELTEVIK.Types.PropertyGridEditors.ProcessChoice PostProcess { get; set; }

        [Browsable(false)]
        public bool SupportAdHoc { get; set; }

        [Browsable(false)]
        public bool PostProcessOnlyOnAdhoc { get; set; }

        [Browsable(false)]
        public ConnectionBase Source { get; set; }

        [Browsable(false)]
        public ConnectionBase Target { get; set; }

        [Browsable(false)]
        public string WhereClause { get; set; }

        [Browsable(false)]
        public bool ForceQueryAll { get; set; }

        [Browsable(false)]
        public bool ForceNextRunInitial { get; set; }

        [Browsable(false)]
        public ConflictActions ConflictAction { get; set; }

        [Browsable(false)]
        public ErrorActions ErrorAction { get; set; }

        [Browsable(false)]
        public string ClientWhereClause { get; set; }

        [Browsable(false)]
        public DublettActionsNoMatch DublettActionNoMatch { get; set; }

        [Browsable(false)]
        public DublettActionsOneMatch DublettActionOneMatch { get; set; }

        [Browsable(false)]
        public DublettActionsMultipleMatches DublettActionMultipleMatches { get; set; }

        [Browsable(false)]
        public int MaxRepeatCount { get; set; }

        [Browsable(false)]
        public string SecondWhereClause { get; set; }

        [Browsable(false)]
        public bool NoComplementarySyncInfoOnInsert { get; set; }

        #endregion

        #region GetConfigControl

        /// <summary>
        /// Creates the property editor once and returns the cached instance afterwards, so the
        /// ValueChanged handler is attached only once however often this is called.
        /// </summary>
        [Browsable(false)]
        public IVeltevikConfigControl<ProcessBase> GetConfigControl()
        {
            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultProcessControl(this);
                ConfigDialog.ValueChanged += new VELTEVIK.Types.Delegates.VoidDelegate<string, object>(ConfigDialog_ValueChanged);
            }
            return ConfigDialog;
        }

        /// <summary>
        /// Checks the five database age limits after an edit. When the entered value does not parse
        /// as an int or is below 1, the property is reset to 7. A valid value leaves the property
        /// untouched, because the parsed number is not assigned. For example "0" or "abc" gives 7
        /// and "30" is kept. MaxAgeForLogFiles is not checked here, and edits made through the XML
        /// editor skip this check, so a limit of 0 (which RunProcess treats as "skip this store")
        /// can only be reached through those paths.
        /// </summary>
        void ConfigDialog_ValueChanged(string propertyName, object propertyValue)
        {
            if (propertyName== "MaxAgeForChangedData")
            {
                int value =7;
                // The initial 7 is overwritten by TryParse in any case; only the explicit
                // assignment to the property sets the fallback.
                if (!int.TryParse(propertyValue.ToVeltevikString(),out value) || value < 1) MaxAgeForChangedData = 7;
            }
            if (propertyName == "MaxAgeForIntData")
            {
                int value = 7;
                if (!int.TryParse(propertyValue.ToVeltevikString(), out value) || value < 1) MaxAgeForIntData = 7;
            }
            if (propertyName == "MaxAgeForLogs")
            {
                int value = 7;
                if (!int.TryParse(propertyValue.ToVeltevikString(), out value) || value < 1) MaxAgeForLogs = 7;
            }
            if (propertyName == "MaxAgeForActions")
            {
                int value = 7;
                if (!int.TryParse(propertyValue.ToVeltevikString(), out value) || value < 1) MaxAgeForActions = 7;
            }
            if (propertyName == "MaxAgeForDataServices")
            {
                int value = 7;
                if (!int.TryParse(propertyValue.ToVeltevikString(), out value) || value < 1) MaxAgeForDataServices = 7;
            }
            // Any property edit marks the process as changed, whether or not a value was corrected
            // above.
            this.HasChanged = true;
        }
        #endregion GetConfigControl

        #region GetScheduleControl

        /// <summary>
        /// Creates the schedule editor once and caches it; BeforeSave is assigned with "=", so the
        /// handler replaces any earlier one instead of adding to it.
        /// </summary>
        [Browsable(false)]
        public IVeltevikConfigControl<ProcessBase> GetScheduleControl()
        {
            if (ScheduleControl == null)
            {
                ScheduleControl = new DefaultProcessScheduleControl(this);
                ScheduleControl.BeforeSave = new VELTEVIK.Types.Delegates.VoidDelegate(ScheduleControl_BeforeSave);
            }
            return ScheduleControl;
        }

        /// <summary>
        /// Runs just before the schedule is saved. It clears the schedule fields that do not apply
        /// to the chosen trigger type, so leftovers from an earlier trigger type are not stored.
        /// Trigger types other than the three below are left as they are.
        /// </summary>
        void ScheduleControl_BeforeSave()
        {
            if (ProcessSchedule != null)
            {
                // The return value of this validation is not used here; FindOrCreateNextOwnAction
                // calls Validate(false) and treats a null result as a usable schedule.
                ProcessSchedule.Validate(true);
                switch (ProcessSchedule.TriggerType)
                {
                    // A one-time trigger needs neither weekday names, day numbers nor months.
                    case TaskSchedulerTriggerTypes.once:
                        ProcessSchedule.DayNames = null;
                        ProcessSchedule.Days = null;
                        ProcessSchedule.Months = null;
                        break;
                    // A daily trigger keeps DayNames and drops day numbers and months.
                    case TaskSchedulerTriggerTypes.daily:
                        ProcessSchedule.Days = null;
                        ProcessSchedule.Months = null;
                        break;
                    // A monthly trigger uses either explicit day numbers (manual choice) or
                    // weekday names, and the other list is cleared.
                    case TaskSchedulerTriggerTypes.monthly:
                        if (ProcessSchedule.MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.manual)
                        {
                            ProcessSchedule.DayNames = null;
                        }
                        else
                        {
                            ProcessSchedule.Days = null;
                        }
                        break;
                }
            }
        }
        #endregion GetScheduleControl

        #region GetXmlControl

        /// <summary>
        /// Creates the XML editor once and caches it. BeforeOpen is assigned, replacing any earlier
        /// handler, and ValueChanged is subscribed only on creation.
        /// </summary>
        [Browsable(false)]
        public IVeltevikConfigControl<ProcessBase> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new DefaultProcessXmlEditor(this);
                XmlDialog.BeforeOpen = new VELTEVIK.Types.Delegates.VoidDelegate(XmlDialog_BeforeOpen);
                XmlDialog.ValueChanged += new VELTEVIK.Types.Delegates.VoidDelegate<string, object>(XmlDialog_ValueChanged);
            }
            return XmlDialog;
        }

        /// <summary>
        /// Binds the editor to this instance each time it opens, so it shows the current property
        /// values.
        /// </summary>
        void XmlDialog_BeforeOpen()
        {
            XmlDialog.SelectedObject = this;
        }

        /// <summary>
        /// Edits made here only set HasChanged; unlike ConfigDialog_ValueChanged they do not check
        /// the age limits.
        /// </summary>
        void XmlDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
        }
        #endregion GetXmlControl

        #region GetAllConfigControls

        /// <summary>
        /// Returns the property, schedule and XML editors in that order. Each getter returns its
        /// cached instance, so repeated calls return the same three controls.
        /// </summary>
        [Browsable(false)]
        public override List<IVeltevikConfigControl<ProcessBase>> GetAllConfigControls()
        {
            return new List<IVeltevikConfigControl<ProcessBase>>() { GetConfigControl(), GetScheduleControl(), GetXmlControl() };
        }
        #endregion GetAllConfigControls
        #region Add parameters

        /// <summary>
        /// Server on which this process may run; the description text says that without it the next
        /// free server is used.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Common")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "ServerConstraint")]
        [LocalizedDescription(typeof(VeltevikMaintenance), "DESC_ServerConstraint")]
        [Editor(typeof(ServerDropDown), typeof(UITypeEditor))]
        public ServerChoice ServerConstraint
        {
            get;
            set;
        }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Execution")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "ErrorAddress")]
        public string ErrorAddress { get; set; }

        /// <summary>
        /// Age limit in days for backup records. Records at least this old are archived when
        /// BackupIntDataToFile is set, but only those without a protection mark are deleted.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_IntData")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "MaxAgeForIntData")]
        [LocalizedDescription(typeof(VeltevikMaintenance), "DESC_MaxAgeForIntData")]
        public int MaxAgeForIntData { get; set; }

        /// <summary>
        /// When true, RunProcess needs an existing BackupPathForIntData; otherwise it logs an error
        /// and deletes no backup records in that run.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_IntData")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupToFile")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool BackupIntDataToFile { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_IntData")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupPath")]
        public string BackupPathForIntData { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "MaxAgeForLogs")]
        public int MaxAgeForLogs { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupToFile")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool BackupLogsToFile { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupPath")]
        [Description("")]
        public string BackupPathForLogs { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Queue")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "MaxAgeForActions")]
        public int MaxAgeForActions { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Queue")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupToFile")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool BackupActionsToFile { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_Queue")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupPath")]
        public string BackupPathForActions { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_ServiceQueue")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "MaxAgeForDataServices")]
        public int MaxAgeForDataServices { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_ServiceQueue")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupToFile")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool BackupDataServicesToFile { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_ServiceQueue")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupPath")]
        public string BackupPathForDataServices { get; set; }

        /// <summary>
        /// Age limit in days for files in the server log folder. There is no archive option for
        /// these files, and 0 (the constructor default) turns the cleanup off.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_LogFiles")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "MaxAgeForLogFiles")]
        public int MaxAgeForLogFiles { get; set; }


        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_ChangedData")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "MaxAgeForChangedData")]
        public int MaxAgeForChangedData { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_ChangedData")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupToFile")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool BackupChangedDataToFile { get; set; }

        [LocalizedCategory(typeof(VeltevikMaintenance), "CAT_ChangedData")]
        [LocalizedDisplayName(typeof(VeltevikMaintenance), "BackupPath")]
        public string BackupPathForChangedData { get; set; }
        #endregion Add parameters

        /// <summary>
        /// Reports the four-part version of the executing assembly, prefixed with "Version: ".
        /// </summary>
        public override string GetVersion()
        {
            return "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Cleans each store in a fixed order: actions, logs, backup records, change records, data
        /// service actions and then server log files. Any store whose limit is 0 or less is
        /// skipped. Cancellation is checked between and inside the steps; a cancel, like any
        /// exception, stops the remaining steps and lands in the catch blocks. The method then
        /// turns the action status into the final progress report, saves the action and stores the
        /// next scheduled run.
        /// </summary>
        public override void RunProcess()
        {
            //Wird für die Dateinamen verwendet
            string format = "yyyyMMdd-HHmmss";

            // The timestamp format declared above, "yyyyMMdd-HHmmss", gives file names such as
            // "<stamp>_Action42.xml", where the stamp is a four-digit year, month, day, a dash and
            // a 24-hour time.
            OnProgress(ProcessStatusTypes.STARTED);
            Action.Status = ActionStatus.InProgress;

            // Captured once, so every store measures its cutoff from the same instant; with a
            // limit of 21 the cutoff is exactly 21 days before this moment.
            DateTime timeMaintenanceStart=DateTime.Now;

            try
            {
                OnMessage(MessageLevels.Feedback, GetLocalizedString("MSG_StartMaintenance"), null);
                // A cancel thrown here or anywhere below is caught further down and turns the
                // action status into Canceled.
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                #region Actions
                
                
                // Action queue cleanup; a limit of 0 or less skips both the archive and the
                // delete.
                if (MaxAgeForActions > 0)
                {
                    // Stays true when no archive is requested, so the records are then deleted
                    // without being written to files.
                    bool canDoBackup = true;
                    if (BackupActionsToFile)
                    {
                        // A missing or non-existent folder only logs an error and disables
                        // deletion for this store; nothing is thrown, so the later stores still
                        // run and the run can still end as Complete.
                        if (string.IsNullOrEmpty(BackupPathForActions) || !Directory.Exists(BackupPathForActions))
                        {
                            canDoBackup = false;
                            OnMessage(MessageLevels.Error, GetLocalizedString("ERR_BackupPathQueue"), null);
                        }
                        else
                        {
                            OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_SearchQueue"), null);

                            // Collects the actions with the states Canceled, Complete and Failed
                            // in one list; Pending or InProgress actions are neither archived nor
                            // deleted.
                            List<VeltevikAction> actions = new List<VeltevikAction>();

                            int oldCount;
                            int offset;
                            int limit;

                            //Erst alle Actions mit dem Status Canceled
                            oldCount =-1;
                            offset = 0;
                            limit = 100;

                            // Pages through the results 100 at a time. oldCount starts at -1 so
                            // the first pass always runs, and the loop stops when a page adds
                            // nothing. For example, 250 matching actions take four calls returning
                            // 100, 100, 50 and 0 records.
                            while (oldCount!=actions.Count)
                            {
                                oldCount = actions.Count;
                                // The cutoff, start time minus MaxAgeForActions days, is passed as
                                // a date filter of the query.
                                actions.AddRange(Server.GET_Action_List(null, null, ActionStatus.Canceled, null, null, timeMaintenanceStart.AddDays(MaxAgeForActions*-1), null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }


                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();


                            //Dann alle Actions mit dem Status Done
                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != actions.Count)
                            {
                                oldCount = actions.Count;
                                // Second status, paged the same way into the same list; oldCount
                                // and offset were reset above so this query starts at its own
                                // first page.
                                actions.AddRange(Server.GET_Action_List(null, null, ActionStatus.Complete, null, null, timeMaintenanceStart.AddDays(MaxAgeForActions * -1), null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            //Dann alle Actions mit dem Status Error
                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != actions.Count)
                            {
                                oldCount = actions.Count;
                                // Third status; after this loop the list holds all three groups in
                                // the order Canceled, Complete, Failed.
                                actions.AddRange(Server.GET_Action_List(null, null, ActionStatus.Failed, null, null, timeMaintenanceStart.AddDays(MaxAgeForActions * -1), null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            // Reports the total of all three groups, for example "250 records were
                            // found."
                            OnMessage(MessageLevels.Debug, actions.Count.ToString() + GetLocalizedString("MSG_RecordsFound"), null);

                            #region Dateien erstellen

                            foreach (var item in actions)
                            {
                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();

                                // One UTF-8 XML file is written per action, named from its execute
                                // date and ID; an existing file with the same name is overwritten.
                                // A write error jumps to the general catch before the delete
                                // below, so the database rows stay in place.
                                File.WriteAllText(BackupPathForActions + "\\" + item.ExecuteDate.ToString(format) + "_Action" + item.ID.ToString() + ".xml", VeltevikUtils.SerializeIntoXml<VeltevikAction>(item), System.Text.Encoding.UTF8);
                            }
                            #endregion
                        }
                    }

                    //Jobs löschen
                    if (canDoBackup)
                    {
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        // The delete uses the same three statuses and the same cutoff as the
                        // search above, each status in its own call.
                        VeltevikDatabaseWrapper.Instance.DeleteAction(null, null, ActionStatus.Canceled,null,null,null,null,timeMaintenanceStart.AddDays(MaxAgeForActions * -1),"");
                        
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        VeltevikDatabaseWrapper.Instance.DeleteAction(null, null, ActionStatus.Complete, null, null,null, null, timeMaintenanceStart.AddDays(MaxAgeForActions * -1), "");

                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        VeltevikDatabaseWrapper.Instance.DeleteAction(null, null, ActionStatus.Failed, null, null,null, null, timeMaintenanceStart.AddDays(MaxAgeForActions * -1), "");

                        OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_DeleteQueue"), null);
                    }
                }
                #endregion

                // Checked between stores so that a cancel after one store's cleanup skips all the
                // stores that follow.
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();
            
                #region Logs

                // Log cleanup, built the same way as the action cleanup but with one query,
                // selected by a date condition written as SQL text.
                if (MaxAgeForLogs > 0)
                {
                    bool canDoBackup = true;
                    if (BackupLogsToFile)
                    {
                        if (string.IsNullOrEmpty(BackupPathForLogs) || !Directory.Exists(BackupPathForLogs))
                        {
                            canDoBackup = false;
                            OnMessage(MessageLevels.Error, GetLocalizedString("ERR_BackupPathLogs"), null); 
                        }
                        else
                        {
                            OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_SearchLogs"), null);

                            List<VeltevikLog> logs = new List<VeltevikLog>();

                            int oldCount;
                            int offset;
                            int limit;

                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != logs.Count)
                            {
                                oldCount = logs.Count;
                                // The condition is log_createddate <= cutoff, with the cutoff
                                // formatted as SqlDateTimeFormat and quoted; results are ordered
                                // newest first, so the offset-based paging moves through a stable
                                // order.
                                logs.AddRange(Server.GET_Logs(null, null, null,null,null,null,null,null,null,"log_createddate <= '" + timeMaintenanceStart.AddDays(MaxAgeForLogs * -1).ToString(VeltevikUtils.SqlDateTimeFormat)+"'", "log_createddate desc", limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, logs.Count.ToString() + GetLocalizedString("MSG_RecordsFound"), null);

                            #region Dateien erstellen

                            foreach (var item in logs)
                            {
                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();

                                // Named from the log's creation date and ID, for example
                                // "<stamp>_Log17.xml".
                                File.WriteAllText(BackupPathForLogs + "\\" + item.CreatedDate.ToString(format) + "_Log" + item.ID.ToString() + ".xml", VeltevikUtils.SerializeIntoXml<VeltevikLog>(item), System.Text.Encoding.UTF8);
                            }
                            #endregion
                        }
                    }

                    //Jobs löschen
                    if (canDoBackup)
                    {
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        // Deletes with the same date condition as the search, so the rows removed
                        // are the ones selected for archiving, apart from rows that changed in
                        // between.
                        VeltevikDatabaseWrapper.Instance.DeleteLogs(null, null, null, null, null, null, null, "log_createddate <= '" + timeMaintenanceStart.AddDays(MaxAgeForLogs * -1).ToString(VeltevikUtils.SqlDateTimeFormat) +"'");
                        OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_DeleteLogs"), null);
                    }                        
                }
                #endregion

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();
            
                #region IntData

                // Backup record cleanup. The archive covers every record older than the cutoff,
                // whether it is protected or not.
                if (MaxAgeForIntData > 0)
                {
                    bool canDoBackup = true;
                    if (BackupIntDataToFile)
                    {
                        if (string.IsNullOrEmpty(BackupPathForIntData) || !Directory.Exists(BackupPathForIntData))
                        {
                            canDoBackup = false;
                            OnMessage(MessageLevels.Error, GetLocalizedString("ERR_BackupPathIntData"), null);
                        }
                        else
                        {

                            OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_SearchIntData"), null);

                            List<VeltevikIntData> intData = new List<VeltevikIntData>();

                            int oldCount;
                            int offset;
                            int limit;

                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != intData.Count)
                            {
                                oldCount = intData.Count;
                                // Pages through data_datetime <= cutoff, 100 records per call,
                                // until a call returns nothing.
                                intData.AddRange(Server.GET_IntData_List("data_datetime <= '" + timeMaintenanceStart.AddDays(MaxAgeForIntData * -1).ToString(VeltevikUtils.SqlDateTimeFormat) + "'",null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, intData.Count.ToString() + GetLocalizedString("MSG_RecordsFound"), null);


                            #region store files

                            // File names use the record's CreatedDate, while the selection above
                            // used data_datetime.
                            foreach (var item in intData)
                            {
                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();

                                File.WriteAllText(BackupPathForIntData + "\\" + item.CreatedDate.ToString(format) + "_IntData" + item.ID.ToString() + ".xml", VeltevikUtils.SerializeIntoXml<VeltevikIntData>(item), System.Text.Encoding.UTF8);
                            }

                            #endregion
                        }
                    }

                    //delete non protected data
                    if (canDoBackup)
                    {
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        // Only rows whose data_protect is NULL are deleted. Protected rows older
                        // than the cutoff are written to files but kept, so every later run
                        // archives them again under the same file names.
                        StringBuilder whereClause = new StringBuilder();

                        whereClause.Append("data_protect IS NULL");
                        whereClause.Append(" AND ");
                        whereClause.Append("data_datetime <= '" + timeMaintenanceStart.AddDays(MaxAgeForIntData * -1).ToString(VeltevikUtils.SqlDateTimeFormat) + "'");

                        // The first argument is left null and the whole filter is passed as the
                        // SQL condition built above.
                        VeltevikDatabaseWrapper.Instance.DeleteIntData(null, whereClause.ToString());
                        OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_DeleteIntData"), null);
                    }
                }
                #endregion

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();
            
                #region ChangedData

            // Change record cleanup; selected and deleted by chan_datetime <= cutoff.
            if (MaxAgeForChangedData > 0)
                {
                    bool canDoBackup = true;
                    if (BackupChangedDataToFile)
                    {
                        if (string.IsNullOrEmpty(BackupPathForChangedData) || !Directory.Exists(BackupPathForChangedData))
                        {
                            canDoBackup = false;
                            OnMessage(MessageLevels.Error, GetLocalizedString("ERR_BackupPathChangedData"), null);
                        }
                        else
                        {

                            OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_SearchChangedDate"), null);

                            List<VeltevikChangedData> changedData = new List<VeltevikChangedData>();

                            int oldCount;
                            int offset;
                            int limit;

                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != changedData.Count)
                            {
                                oldCount = changedData.Count;
                                // Same paging as the other stores: 100 per call, stopping at the
                                // first call that adds no rows.
                                changedData.AddRange(Server.GET_ChangedData_List("chan_datetime <= '" + timeMaintenanceStart.AddDays(MaxAgeForChangedData * -1).ToString(VeltevikUtils.SqlDateTimeFormat) + "'", null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, changedData.Count.ToString() + GetLocalizedString("MSG_RecordsFound"), null);


                            #region store files

                            foreach (var item in changedData)
                            {
                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();

                                // Named from CreatedDate and ID, for example
                                // "<stamp>_ChangedData5.xml"; the selection above used
                                // chan_datetime.
                                File.WriteAllText(BackupPathForChangedData + "\\" + item.CreatedDate.ToString(format) + "_ChangedData" + item.ID.ToString() + ".xml", VeltevikUtils.SerializeIntoXml<VeltevikChangedData>(item), System.Text.Encoding.UTF8);
                            }

                            #endregion
                        }
                    }
                    if (canDoBackup)
                    {
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();
                      
                        // Deletes with the same chan_datetime condition as the search, without any
                        // protection check.
                        VeltevikDatabaseWrapper.Instance.DeleteChangedData(null, "chan_datetime <= '" + timeMaintenanceStart.AddDays(MaxAgeForChangedData * -1).ToString(VeltevikUtils.SqlDateTimeFormat) +"'");
                        OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_DeleteChangedData"), null);
                    }
                }
                #endregion

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();
            
                #region DataServices

                // Data service queue cleanup, the same as the action cleanup but with
                // ServiceActionStatus values and the service action calls.
                if (MaxAgeForDataServices > 0)
                {
                    bool canDoBackup = true;
                    if (BackupDataServicesToFile)
                    {
                        if (string.IsNullOrEmpty(BackupPathForDataServices) || !Directory.Exists(BackupPathForDataServices))
                        {
                            canDoBackup = false;
                            OnMessage(MessageLevels.Error, GetLocalizedString("ERR_BackupPathServiceQueue"), null);
                        }
                        else
                        {

                            OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_SearchServiceQueue"), null);

                            List<VeltevikServiceAction> actions = new List<VeltevikServiceAction>();

                            int oldCount;
                            int offset;
                            int limit;

                            //Erst alle Actions mit dem Status Canceled
                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != actions.Count)
                            {
                                oldCount = actions.Count;
                                // Canceled service actions first; Complete and Failed follow into
                                // the same list, each with its own reset paging.
                                actions.AddRange(Server.GET_ServiceAction_List(null, ServiceActionStatus.Canceled, null, null, timeMaintenanceStart.AddDays(MaxAgeForDataServices * -1), null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }


                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();


                            //Dann alle Actions mit dem Status Done
                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != actions.Count)
                            {
                                oldCount = actions.Count;
                                actions.AddRange(Server.GET_ServiceAction_List(null, ServiceActionStatus.Complete, null, null, timeMaintenanceStart.AddDays(MaxAgeForDataServices * -1), null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            //Dann alle Actions mit dem Status Error
                            oldCount = -1;
                            offset = 0;
                            limit = 100;

                            while (oldCount != actions.Count)
                            {
                                oldCount = actions.Count;
                                actions.AddRange(Server.GET_ServiceAction_List(null, ServiceActionStatus.Failed, null, null, timeMaintenanceStart.AddDays(MaxAgeForDataServices * -1), null, limit, offset));
                                offset += limit;

                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();
                            }

                            OnMessage(MessageLevels.Debug, actions.Count.ToString() + GetLocalizedString("MSG_RecordsFound"), null);

                            #region Dateien erstellen

                            foreach (var item in actions)
                            {
                                if (CancellationPending)
                                    throw new VeltevikOperationCanceledException();

                                // Named from the execute date and ID, for example
                                // "<stamp>_ServiceAction8.xml"; an existing file with that name is
                                // overwritten.
                                File.WriteAllText(BackupPathForDataServices + "\\" + item.ExecuteDate.ToString(format) + "_ServiceAction" + item.ID.ToString() + ".xml", VeltevikUtils.SerializeIntoXml<VeltevikServiceAction>(item), System.Text.Encoding.UTF8);
                            }
                            #endregion
                        }
                    }

                    //Jobs löschen
                    if (canDoBackup)
                    {
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        // One delete call per status with the same cutoff as the search, with a
                        // cancel check between the calls.
                        VeltevikDatabaseWrapper.Instance.DeleteServiceAction(null, null, ServiceActionStatus.Canceled, null, null,null, null, timeMaintenanceStart.AddDays(MaxAgeForDataServices * -1), "");
                        
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        VeltevikDatabaseWrapper.Instance.DeleteServiceAction(null, null, ServiceActionStatus.Complete, null, null, null,null, timeMaintenanceStart.AddDays(MaxAgeForDataServices * -1), "");

                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        VeltevikDatabaseWrapper.Instance.DeleteServiceAction(null, null, ServiceActionStatus.Failed, null, null, null,null, timeMaintenanceStart.AddDays(MaxAgeForDataServices * -1), "");

                        OnMessage(MessageLevels.Debug, GetLocalizedString("MSG_DeleteServiceQueue"), null);
                    }
                }
                #endregion

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();
            
                #region Server Log Files

                // Server log file cleanup; it runs only when MaxAgeForLogFiles was set above 0,
                // because the constructor leaves it at 0.
                if (MaxAgeForLogFiles > 0)
                {
                    // The folder comes from the global configuration. A missing folder is skipped
                    // silently, and GetFiles without options lists only the top level, so
                    // subfolders are not touched.
                    DirectoryInfo directory = new DirectoryInfo(VeltevikGlobalConfig.Instance.LogPath);
                    if (directory.Exists)
                    {
                        foreach (var file in directory.GetFiles())
                        {
                            // Each file is handled in its own try with an empty catch, so a file
                            // that cannot be read or deleted is passed over and the rest are still
                            // processed.
                            try
                            {
                                // A file is deleted once its last write time plus the limit lies
                                // before the current time. With a limit of 10, a file last written
                                // 11 days ago is removed and one written 9 days ago is kept. This
                                // uses DateTime.Now rather than timeMaintenanceStart, and the loop
                                // has no cancel check.
                                if (file.LastWriteTime.AddDays(MaxAgeForLogFiles) < DateTime.Now)
                                {
                                    File.Delete(file.FullName);
                                }
                            }
                            catch { }                           
                        }
                    }
                }		

                #endregion
            }
            catch (VeltevikOperationCanceledException)
            {
                // Cancellation is not reported here; the status check below does that, so it
                // happens only once.
                Action.Status = ActionStatus.Canceled;
            }
            catch (Exception ex)
            {
                // Any other failure is reported with its exception, and the remaining stores are
                // left untouched for this run.
                OnError(ex, null);
                Action.Status = ActionStatus.Failed;
            }

            // The final progress is chosen from the status: Canceled and Failed both report
            // FAILED, and only the success path reports DONE.
            if (Action.Status == ActionStatus.Canceled)
            {
                // A cancel is reported as an error with the localized cancel message before the
                // FAILED progress.
                OnError(new Exception(GlobalLocalizedStrings.Localize("ERR_CancelByUser")), null);
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (Action.Status == ActionStatus.Failed)
            {
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else
            {
                // Reached only when neither catch ran, because the status is still InProgress at
                // this point.
                Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, GetLocalizedString("MSG_Complete"), null);
                OnProgress(ProcessStatusTypes.DONE);
            }

            // The action is saved in every outcome, and only after that is the next run looked up
            // and saved.
            Server.SAVE_Action(Action);
            // Only scheduled runs get a follow-up; for other start types this returns null and
            // nothing more is saved.
            VeltevikAction nextOwnAction = FindOrCreateNextOwnAction();
            if (nextOwnAction != null)
            {
                Server.SAVE_Action(nextOwnAction);
            }
        }

        /// <summary>
        /// Returns the pending scheduled action of this process with the earliest execute date,
        /// leaving out the current action. When there is none and the schedule is set and valid, it
        /// builds a new action for the next schedule date. An existing pending action is returned
        /// as it is and saved again by RunProcess, so no second pending run is created.
        /// </summary>
        private VeltevikAction FindOrCreateNextOwnAction()
        {
            VeltevikAction nextOwnAction = null;
            // Suche async. Prozese und eigenen Prozess
            if (Action.StartType != ActionStartTypes.Scheduled)
            {
                return null;
            }
            // Selects this process's Pending actions other than the current one by building the
            // SQL condition text from the process ID, the status and the current action ID.
            var actions = VeltevikDatabaseWrapper.Instance.GetActions("act_procId = " + ID + " AND act_status = '" + ActionStatus.Pending + "' AND act_id <> " + Action.ID);
            if (actions != null && actions.Count > 0)
            {
                // Only scheduled actions count; pending actions of any other start type do not
                // stop a new scheduled one from being created.
                actions = actions.FindAll(act => act.StartType == ActionStartTypes.Scheduled);
                if (actions != null && actions.Count > 0)
                {
                    // The earliest execute date is taken, so with pending runs one hour and one
                    // day away, the one-hour run is returned.
                    actions = actions.OrderBy(act => act.ExecuteDate).ToList();
                    nextOwnAction = actions.First();
                }
            }
            // falls noch kein Process vorgemerkt wurde, wird ein neuer Process vorgemerkt.
            if (nextOwnAction == null && ProcessSchedule != null && ProcessSchedule.Validate(false) == null)
            {
                // A null result means the schedule gives no further date, and then no new action
                // is created.
                DateTime? pruefdatum = GetNextScheduleDate(false);
                if (pruefdatum != null)
                {
                    // Built from the current action, with only the execute date set to the next
                    // schedule date here; RunProcess saves it.
                    nextOwnAction = new VeltevikAction(Action);
                    nextOwnAction.ExecuteDate = (DateTime)pruefdatum;
                    OnMessage(MessageLevels.Debug, GlobalLocalizedStrings.Localize("MSG_NextSchedule") + pruefdatum, null);
                }
                else
                {
                    // Logged when the valid schedule yields no further date; the method then
                    // returns null and nothing more is saved.
                    OnMessage(MessageLevels.Debug, GlobalLocalizedStrings.Localize("MSG_ScheduleExpired"), null);
                }
            }
            return nextOwnAction;
        }
    }


}
