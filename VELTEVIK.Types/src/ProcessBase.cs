using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VELTEVIK.ClientServer;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.Interfaces;
using Hik.Communication.Scs.Client;
using VELTEVIK.Types.PropertyGridEditors;
using Hik.Communication.ScsServices.Client;
using System.ComponentModel;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Base-Class for all processes.
    /// A Process is the description of transferring one record from one source to one target.
    /// A Process will be executed by an appropriate Action with its records as objects definded in ActionObjects-property.
    /// For Execution this Process has one or more Mappings.
    /// The Execution could be started by a scheduled ScheduledAction of type VELTEVIKTaskScheduler.
    /// If no ScheduledAction exists the Process will not be executed, but can be executed for testing purposes.
    /// </summary>
    [Serializable]
    public class ProcessBase : IGarriVioProxy, IVeltevikDynamicParamsObject, IVeltevikConfigurable<ProcessBase>, IVeltevikProvidesProcessChoice, IVeltevikProvidesConnectionChoice, IVeltevikProvidesServerChoice, IDisposable
    {



        #region private fields

        [NonSerialized()]
        private bool IsLocalObject = true;

        /// <summary>
        /// Current state of this process.
        /// </summary>
        [NonSerialized()]
        private VeltevikProcessStatus _ProcessStatus = new VeltevikProcessStatus();

        /// <summary>
        /// All source records are stored in this list that have to be checked and transferred (with complementary elements for process execution.
        /// </summary>
        [NonSerialized()]
        protected List<VeltevikObject> _AllRecords = new List<VeltevikObject>();

        /// <summary>
        /// (Perhaps partly) Currently processed records are stored in this list.
        /// </summary>
        [NonSerialized()]
        protected List<VeltevikObject> _CurrentRecords = new List<VeltevikObject>();

        /// <summary>
        /// While the Process-Run - Successful processed records are stored 
        /// in this list and will be stored also in the Action.SuccessFulRecordIds - List
        /// </summary>
        [NonSerialized()]
        protected List<VeltevikObject> _SuccessfulRecords = new List<VeltevikObject>();

        /// <summary>
        /// While the Process-Run - Incorrect processed records are stored 
        /// in this list and will be stored also in the Action.FailedRecordIds - List
        /// </summary>
        [NonSerialized()]
        protected List<VeltevikObject> _FailedRecords = new List<VeltevikObject>();

        /// <summary>
        /// While the Process-Run - Records that must be repeated are stored 
        /// in this list and will be stored also in the Action.FailedRecordIds - List
        /// </summary>
        [NonSerialized()]
        protected List<VeltevikObject> _RepeatRecords = new List<VeltevikObject>();

        /// <summary>
        /// A list of Record-Id's which must be processed in the next Run.
        /// </summary>
        [NonSerialized()]
        public List<VeltevikParam> RepeatRecordIds = new List<VeltevikParam>();

        private List<VeltevikParam> _Params = new List<VeltevikParam>();


        #endregion


        /// <summary>
        /// The numeric prefixes in the display names fix the order of entries inside each property
        /// grid category. Keys that are not matched fall through to GlobalLocalizedStrings.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            switch (Key)
            {
                case "ID":
                    return "3. ID";
                case "AdapterName":
                    return "4. Adaptername";
                case "CAT_Common":
                    return GlobalLocalizedStrings.Localize( Key);
                case "CAT_Additional":
                    return GlobalLocalizedStrings.Localize("CAT_Additional");
                default:
                    // Any German culture (de, de-CH and so on) gets the German texts. All other
                    // cultures get English.
                    if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
                    {
                        switch (Key)
                        {
                            case "CAT_DataAndConnection":
                                return "2. Daten und Verbindungen";
                            case "CAT_Execution":
                                return "3. Ausführungsoptionen";
                            case "CAT_MatchingRules":
                                return "4. Übereinstimmungsregeln";
                            case "Name":
                                return "1. Anzeigename";
                            case "DESC_Name":
                                return "Verwenden Sie diesen Namen zur Anzeige in Menüs, Protokollen und Endsystemen.";
                            case "Description":
                                return "2. Beschreibung";
                            case "DESC_Desc":
                                return "Verwenden Sie diesen Namen für eine interne Beschreibung des Datendienstes.";
                            case "ClientNumber":
                                return "3. Laufende Nummer des Mandanten";
                            case "DESC_ClientNumber":
                                return "Geben Sie hier an, in welche fortlaufend nummerierten Felder die Informationen dieses Prozesses geschrieben werden sollen, z.B. comp_veltevik_account1, comp_veltevik_account2, ...";
                            case "PostProcess":
                                return "4. Nachfolgeprozess";
                            case "DESC_PostProcess":
                                return "Wählen Sie hier den Prozess, der direkt im Anschluss ausgeführt werden soll.";
                            case "SupportAdHoc":
                                return "5. AdHoc Ausführung unterstützt";
                            case "DESC_SupportAdHoc":
                                return "Bei multiplen Prozessen zu einem Objekt kann damit der AdHoc-Prozess durch das Endsystem identifiziert werden.";
                            case "ServerConstraint":
                                return "6. GarriVio-Einschränkung";
                            case "DESC_ServerConstraint":
                                return "Wählen Sie hier einen GarriVio aus, wo dieser Prozess ausschließlich ausgeführt werden darf. Ohne diese Einschränkung wird der Dienst auf dem nächsten freien Server ausgeführt.";
                            case "IsScheduled":
                                return "7. Zeitsteuerung wurde aktiviert";
                            case "DESC_IsScheduled":
                                return "Dieser Wert wird durch den Administrator beim Aktivieren der Zeitsteuerung gesetzt. Er wird nicht durch die Warteschlange beeinflusst, sondern dient der Information und der Reaktivierung.";
                            case "Source":
                                return "1. Quell-Verbindung";
                            case "DESC_Source":
                                return "Wählen Sie hier die Verbindung aus, von der die Daten gelesen werden sollen.";
                            case "Target":
                                return "2. Ziel-Verbindung";
                            case "DESC_Target":
                                return "Wählen Sie hier die Verbindung aus, in die die Daten geschrieben werden sollen.";
                            case "WhereClause":
                                return "3. Filter für Quelldaten";
                            case "DESC_WhereClause":
                                return "Filtern Sie hier die Daten, die von diesem Prozess synchronisiert werden sollen. Verwenden Sie hierzu die jeweils gültige Abfragesprache Ihres Quellsystemes, z.B. SQL oder JSON";
                            case "ForceQueryAll":
                                return "4. Immer alle Datensätze aus Quelle abfragen";
                            case "DESC_ForceQueryAll":
                                return "Gewisse Prozesse können keine Änderungen erkennen und müssen immer alle Daten aus der Quelle abfragen.";
                            case "SecondWhereClause":
                                return "5. Zweiter Filter für abgefragte und transformierte Daten";
                            case "DESC_SecondWhereClause":
                                return "Filtern Sie hier die Daten nach erfolgter Abfrage und Transformation, die von diesem Prozess synchronisiert werden sollen. Verwenden Sie hierzu die Abfragesprache SQL.";
                            case "ForceNextRunInitial":
                                return "1. Bei nächster Ausführung Initial-Synchronisierung erzwingen";
                            case "DESC_ForceNextRunInitial":
                                return "Diese Einstellung veranlasst den Prozess, beim nächsten Lauf alle Daten aus der Quellverbindung zu lesen, statt nur der geänderten Daten. Diese Einstellung wird nach Ihrer Ausführung auf 'False' zurückgestellt.";
                            case "ConflictAction":
                                return "2. Verhalten bei Konflikten";
                            case "DESC_ConflictAction":
                                return "Geben Sie an, was mit Datensätzen geschehen soll, die zeitgleich in Quelle und Ziel geändert wurden.";
                            case "ErrorAction":
                                return "3. Verhalten bei Fehlern";
                            case "DESC_ErrorAction":
                                return "Geben Sie an, wie der Prozess im Falle eines Fehlers reagieren soll.";
                            case "ErrorAddress":
                                return "4. Abweichende E-Mail Adresse für Fehlermeldung";
                            case "MaxRepeatCount":
                                return "5. Maximale Anzahl an fortlaufenden Wiederholungen";
                            case "DESC_MaxRepeatCount":
                                return "Geben Sie an, wie oft ein Datensatz in Folge wiederholt werden soll. Wiederholungen entstehen aus nicht erfüllbaren Abhängigkeiten. Beispiel: Ein Person soll übertragen werden, bevor die zugeordnete Firma übertragen wurde.";
                            case "NoComplementarySyncInfoOnInsert":
                                return "6. Keine Synchronisationsinformation für Komplementärprozesse bei Neuanlage schreiben";
                            case "DESC_NoComplementarySyncInfoOnInsert":
                                return "Durch das Weglassen der Synchronisationsinformationen im Komplemntärprozess wird dieser die Änderung erkennen, aber den Datensatz nicht für synchron erklären. Dadurch findet ein einmaliges Rückschreiben bei Neuanlage durch den Komplementärprozess statt.";
                            case "PostProcessOnlyOnAdhoc":
                                return "7. Den Nachfolgeprozess nur bei AdHoc-Ausführung starten";
                            case "DESC_PostProcessOnlyOnAdhoc":
                                return "Hiermit wird der Nachfolgeprozess nur bei AdHoc- und Nachfolger-Ausführungen gestartet, damit die Last in der zeitgesteuerten Ausführung verringert wird.";
                            case "ClientWhereClause":
                                return "1. Abfrage zur Ermittlung von Übereinstimmungen im Zielsystem";
                            case "DESC_ClientWhereClause":
                                return "Geben Sie hier eine exemplarische Abfrage zur Ermittlung von bereits bestehenden Daten im Ziel ein. Verwenden Sie hierzu die jeweils gültige Abfragesprache Ihres Quellsystemes, z.B. SQL oder JSON. Nutzen Sie die Raute-Notation für Felder der Quelle. Beispiel: comp_name='#Name1#'. Felder aus untergeordneten Gruppen (wie z.B. Adressen einer Firma) können und sollten mit Ihrem kompletten Pfad angegeben werden, z.B. #adress.bussiness.addr_postcode#. Die verfügbaren Feldnamen können Sie dem Dialog 'Mapping' entnehmen.";
                            case "ActionNoMatch":
                                return "2. Verhalten bei keiner Übereinstimmung";
                            case "DESC_ActionNoMatch":
                                return "Legen Sie fest, wie sich der Prozess verhalten soll, wenn mit der Abfrage zur Übereinstimmung im Ziel kein Datensatz gefunden wurde. Diese Einstellung wird auch generell für die Steuerung der Neuanlage verwendet.";
                            case "ActionOneMatch":
                                return "3. Verhalten bei exakter Übereinstimmung";
                            case "DESC_ActionOneMatch":
                                return "Legen Sie fest, wie sich der Prozess verhalten soll, wenn mit der Abfrage zur Übereinstimmung im Ziel genau ein Datensatz gefunden wurde.";
                            case "ActionMultipleMatch":
                                return "4. Verhalten bei mehrdeutiger Übereinstimmung";
                            case "DESC_ActionMultipleMatch":
                                return "Legen Sie fest, wie sich der Prozess verhalten soll, wenn mit der Abfrage zur Übereinstimmung im Ziel mehrere Datensätze gefunden wurden.";
                            case "LAST_SYNCH_DATE_PROCESS":
                                return "Letztes Synchronisierungsdatum";
                            case "LAST_SYNCH_VERSION_PROCESS":
                                return "Letzte Datensatzversion";
                            case "CAT_CrmOptions":
                                return "5. CRM Optionen";
                            case "UseDatabaseForWriting":
                                return "1. Datenbankverbindung für Schreibaktionen verwenden";
                            case "DESC_UseDatabaseForWriting":
                                return "ACHTUNG: Dieser Parameter darf nicht für die Synchronisation verwendet werden! Mit diesem Parameter wird keine CRM-interne Business-Logik ausgeführt und es findet auch keine Mutationserkennung statt. Dieser Parameter kann für Massenaktualisierungen (z.B. Umsatzzahlen oder geänderte Zuordnung) eingesetzt werden.";
                        
                        }
                    }
                    else
                    {
                        switch (Key)
                        {
                            case "CAT_DataAndConnection":
                                return "2. Data and connections";
                            case "CAT_Execution":
                                return "3. Execution options";
                            case "CAT_MatchingRules":
                                return "4. Matching rules";
                            case "Name":
                                return "1. Displayname";
                            case "DESC_Name":
                                return "Use this name to display in menus, logs and end systems.";
                            case "Description":
                                return "2. Description";
                            case "DESC_Desc":
                                return "Used internal only.";
                            case "ClientNumber":
                                return "3. Running number of the client";
                            case "DESC_ClientNumber":
                                return "Indicate in which consecutively numbered fields the information of this process should be written, e.g. comp_veltevik_account1, comp_veltevik_account2, ...";
                            case "PostProcess":
                                return "4. Succession process";
                            case "DESC_PostProcess":
                                return "Select here the process to be carried out directly afterwards.";
                            case "SupportAdHoc":
                                return "5. AdHoc execution supported";
                            case "DESC_SupportAdHoc":
                                return "With multiple processes to an object, the ad hoc process can be identified by the end system.";
                            case "ServerConstraint":
                                return "6. GarriVio restriction";
                            case "DESC_ServerConstraint":
                                return "Select here a GarriVio, where this process may only be executed. Without this restriction, the service will run on the next free server.";
                            case "IsScheduled":
                                return "9. Time control has been activated";
                            case "DESC_IsScheduled":
                                return "This value is set by the administrator when activating the timer. It is not affected by the queue, but is for information and reactivation.";
                            case "Source":
                                return "1. Source connection";
                            case "DESC_Source":
                                return "Select here the connection from which the data should be read.";
                            case "Target":
                                return "2. Target connection";
                            case "DESC_Target":
                                return "Select here the connection in which the data should be written.";
                            case "WhereClause":
                                return "3. Filter for source data";
                            case "DESC_WhereClause":
                                return "Filter here the data to be synchronized by this process. Use the valid query language of your source system, e.g. SQL or JSON";
                            case "ForceQueryAll":
                                return "4. Always query all records from source";
                            case "DESC_ForceQueryAll":
                                return "Certain processes can not detect changes and must always query all data from the source.";
                            case "SecondWhereClause":
                                return "5. Second filter for queried and transformed data";
                            case "DESC_SecondWhereClause":
                                return "Here you can filter the data after the query and transformation have been synchronized by this process. Use the query language SQL.";
                            case "ForceNextRunInitial":
                                return "1. Force initial synchronization on next execution";
                            case "DESC_ForceNextRunInitial":
                                return "This setting causes the process to read all data from the source connection on the next run, rather than just the changed data. This setting is reset to false after execution.";
                            case "ConflictAction":
                                return "2. Behavior in conflicts";
                            case "DESC_ConflictAction":
                                return "Specify what to do with records that have been changed at the same time in source and destination.";
                            case "ErrorAction":
                                return "3. Behavior in case of errors";
                            case "DESC_ErrorAction":
                                return "Indicate how the process should react in case of failure.";
                            case "ErrorAddress":
                                return "4. Different e-mail address for error message";
                            case "MaxRepeatCount":
                                return "5. Maximum number of consecutive repetitions";
                            case "DESC_MaxRepeatCount":
                                return "Specify the number of times a record should be repeated in succession. Repetitions arise from unfulfillable dependencies. Example: A person is to be transferred before the assigned company has been transferred.";
                            case "NoComplementarySyncInfoOnInsert":
                                return "6. Do not write synchronization information for complementary processes when creating a new record";
                            case "DESC_NoComplementarySyncInfoOnInsert":
                                return "By omitting the synchronization information in the complementary processes this will recognize the change, but not declare the record for synchronous. As a result, a one-time write-back takes place in the case of a new record.";
                            case "PostProcessOnlyOnAdhoc":
                                return "7. Start the follow-up process only with AdHoc execution";
                            case "DESC_PostProcessOnlyOnAdhoc":
                                return "This will start the follow-up process only for AdHoc and Successor executions to reduce the load in Scheduled Execution.";
                            case "ClientWhereClause":
                                return "1. Query for determining matches in the target system";
                            case "DESC_ClientWhereClause":
                                return "Enter an example query to determine existing data in the target. Use the valid query language of your source system, e.g. SQL or JSON. Use the hash notation for fields of the source. For example: comp_name = '# Name1 #'. Fields from subordinate groups (such as company addresses) can and should be specified with your complete path, e.g. # # Adress.bussiness.addr_postcode. The available field names can be found in the 'Mapping' dialog.";
                            case "ActionNoMatch":
                                return "2. Behavior in case of no match";
                            case "DESC_ActionNoMatch":
                                return "Determine how the process should behave if no record was found with the match to target match. This setting is also generally used for the control of the new plant.";
                            case "ActionOneMatch":
                                return "3. Behavior with exact match";
                            case "DESC_ActionOneMatch":
                                return "Determine how the process should behave if exactly one record was found with the matching match target.";
                            case "ActionMultipleMatch":
                                return "4. Behavior in case of ambiguous matches";
                            case "DESC_ActionMultipleMatch":
                                return "Determine how the process should behave if multiple records are found with the match to target match.";
                            case "LAST_SYNCH_DATE_PROCESS":
                                return "Last sync date";
                            case "LAST_SYNCH_VERSION_PROCESS":
                                return "Last sync version";
                            case "CAT_CrmOptions":
                                return "5. CRM options";
                            case "UseDatabaseForWriting":
                                return "1. Use database connection for write actions";
                            case "DESC_UseDatabaseForWriting":
                                return "ATTENTION: This parameter must not be used for synchronization! With this parameter, no CRM-internal business logic is executed and no mutation detection takes place. This parameter can be used for bulk updates (for example, sales figures or changed assignment).";
                        }
                    }
                    // This is reached for keys missing in the chosen language table, for example
                    // "DefaultAdapterName" used by AdapterName.
                    return GlobalLocalizedStrings.Localize(Key);
            }
        }




        /// <summary>
        /// Create default process
        /// </summary>
        public ProcessBase()
        {
            HasChanged = false;
            Params = new List<VeltevikParam>();
            Mappings = new List<VeltevikMapping>();
            ConversionSteps = new List<OperationBase>();
            ColumnsForBasic = new List<string>();
            Action = new VeltevikAction();
            ClientNumber = 1;
            ConflictAction = ConflictActions.SKIP;
            DublettActionNoMatch = DublettActionsNoMatch.WRITE;
            DublettActionOneMatch = DublettActionsOneMatch.MAPPING_ONLY;
            DublettActionMultipleMatches = DublettActionsMultipleMatches.SKIP_WITH_WARNING;
            MaxRepeatCount = 1;
        }
        /// <summary>
        /// Create process as copy
        /// </summary>
        /// <param name="Process"></param>
        public ProcessBase(ProcessBase Process)
        {
            ID = Process.ID;
            Name = Process.Name;
            InternalName = Process.InternalName;

            SourceObject = Process.SourceObject;
            TargetObject = Process.TargetObject;

            SourceType = Process.SourceType;
            TargetType = Process.TargetType;

            // Connections are cloned here, unlike in Copy, which shares them.
            if (Process.Source != null)
            {
                Source = new ConnectionBase(Process.Source);
            }
            if (Process.Target != null)
            {
                Target = new ConnectionBase(Process.Target);
            }

            ClientNumber = Process.ClientNumber;
            // ConflictAction is not copied. The copy always starts with SKIP. Properties not
            // listed here keep their type defaults rather than the defaults of the parameterless
            // constructor.
            ConflictAction = ConflictActions.SKIP;

            SupportAdHoc = Process.SupportAdHoc;
            WhereClause = Process.WhereClause;

            if (Process.ServerConstraint != null)
            {
                ServerConstraint = new ServerChoice(Process.ServerConstraint.ServerGuid, Process.ServerConstraint.Name);
            }

            if (Process.PostProcess != null)
            {
                PostProcess = new ProcessChoice(Process.PostProcess.ID, Process.PostProcess.Name);
            }

        }

        [XmlIgnore(), Browsable(false)]
        public bool HasScheduledActions { get; set; }


        /// <summary>
        /// Current Action-State for this Process.
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public VeltevikAction Action { get; set; }

        /// <summary>
        /// Als Flag, ob das Objekt geändert wurde (ist derzeit bedeutungslos!!)
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public bool HasChanged { get; set; }

        /// <summary>
        /// VeltevikProcessStatus - Object with detailed information about latest status.
        /// </summary>
        /// <value>The status.</value>
        [XmlIgnore(), Browsable(false)]
        public VeltevikProcessStatus ProcessStatus
        {
            // For a local object, every read rebuilds the status from the record lists and
            // replaces _ProcessStatus. A value assigned through the setter only lasts until the
            // next read. Only Status is carried over.
            get
            {
                if (IsLocalObject)
                {
                    _ProcessStatus = GetStatus();
                }
                return _ProcessStatus;
            }
            set
            {
                _ProcessStatus = value;
            }
        }


        /// <summary>
        /// SchemaObjekt that is source for this Process.
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public VeltevikSchemaObject SourceSchemaObject
        {
            get
            {
                return _SourceSchemaObject;
            }
        }


        /// <summary>
        /// SchemaObjekt that is target for this Process.
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public VeltevikSchemaObject TargetSchemaObject
        {
            get
            {
                return _TargetSchemaObject;
            }

        }

        /// <summary>
        /// AdditionalTypes that could be required for serialization.
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public Type[] AdditionalTypes { get; set; }


        /// <summary>
        /// Returns the AdapterName from Source-Connection if set. Else a default "VELTEVIK" is returned 
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public string SourceAdapterName
        {
            get
            {
                // Without a source connection, the fixed name "VELTEVIK" is returned.
                if (Source != null)
                {
                    return Source.AdapterName;
                }
                else
                {
                    return "VELTEVIK";
                }
            }
        }




        /// <summary>
        /// Contains SourceColumns which are allowed to transfer for server.
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public List<string> ColumnsForBasic { get; set; }

        /// <summary>
        /// Contains the infos concerning this process 
        /// </summary>
        [XmlIgnore(), Browsable(false)]
        public string DialogInfo { get; set; }



        [Browsable(false)]
        public int ID { get; set; }

        [Browsable(false)]
        public ConnectionTypes SourceType { get; set; }

        [Browsable(false)]
        public ConnectionTypes TargetType { get; set; }

        [Browsable(false)]
        public string SourceObject { get; set; }

        [Browsable(false)]
        public string TargetObject { get; set; }

        [Browsable(false)]
        public List<OperationBase> ConversionSteps { get; set; }


        /// <summary>
        /// A List of VeltevikMapping, all SourcFields mapped to TargetFields.
        /// </summary>
        [Browsable(false)]
        public List<VeltevikMapping> Mappings { get; set; }


        /// <summary>
        /// The Schedule defines all relevant settings for a scheduled execution.
        /// </summary>
        [Browsable(false)]
        public VeltevikTaskScheduler ProcessSchedule { get; set; }


        /// <summary>
        /// Provides last execution-info if a scheduled action has been executed for this process.
        /// </summary>
        [Browsable(false)]
        public VeltevikProcessExecutionInfo ProcessExecutionInfo { get; set; }


        /// <summary>
        /// Page #1 - 4 on Configuration-Dialog: Provides the DateTime of last executed action from Type=VELTEVIKTaskScheduler
        /// </summary>
        [Browsable(false)]
        public DateTime? LastScheduledExecutionDate
        {
            get
            {
                // This is null until a scheduled action has finished for this process.
                if (ProcessExecutionInfo == null || ProcessExecutionInfo.LatestFinishedScheduledAction == null)
                {
                    return null;
                }
                else
                {
                    return ProcessExecutionInfo.LatestFinishedScheduledAction.ExecuteDate;
                }
            }
        }


        /// <summary>
        /// You could enter your source connection-ID here to avoid loading the connection from Server.
        /// If not provided the ID will be loaded automatically from Server.
        /// </summary>
        [Browsable(false)]
        public int? SourceConnectionId { get; set; }

        /// <summary>
        /// You could enter your target connection-ID here to avoid loading the connection from Server.
        /// If not provided the ID will be loaded automatically from Server.
        /// </summary>
        [Browsable(false)]
        public int? TargetConnectionId { get; set; }


        #region "Tab 1 - Common"

        /// <summary>
        /// Page #1 on Configuration-Dialog: Visible Name of Process in client views.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "Name"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_Name")]
        public string Name { get; set; }

        /// <summary>
        /// Page #1 on Configuration-Dialog: Optional name shown as Description in Process-list.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "Description"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_Desc")]
        public string InternalName { get; set; }

        /// <summary>
        /// Page #1 on Configuration-Dialog: Number of Client whose Process-shall be run.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ClientNumber"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_ClientNumber")]
        public int ClientNumber { get; set; }

        /// <summary>
        /// Page #1 on Configuration-Dialog: OPTIONAL: a Process that shall be run after finishing this task.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "PostProcess"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_PostProcess"), Editor(typeof(ProcessDropDown), typeof(System.Drawing.Design.UITypeEditor))]
        public ProcessChoice PostProcess { get; set; }

        /// <summary>
        /// Page #1 on Configuration-Dialog: True if AdHoc-Runs are allowed.
        /// If there are multiple processes for this endsystem, this is also useful 
        /// to determine which has to be run in next AdHoc.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "SupportAdHoc"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_SupportAdHoc")]
        [TypeConverterAttribute(typeof(YesNoTypeConverter))]
        public bool SupportAdHoc { get; set; }

        /// <summary>
        /// Page #1 on Configuration-Dialog: Name of server that is allowed to process this Action. If empty all Servers are allowed.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ServerConstraint"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_ServerConstraint"), Editor(typeof(ServerDropDown), typeof(System.Drawing.Design.UITypeEditor))]
        public ServerChoice ServerConstraint { get; set; }


        /// <summary>
        /// roperty to check whathere the process has automatic scheduler or not
        /// NOTE : This will not affect timer control. This is purely informative. 
        /// Once a process is set to schedule active you cannot set this ON/OF.
        /// The admin panel will automatically activated/deactiavted this
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "IsScheduled"), LocalizedCategory(typeof(ProcessBase), "CAT_Common"), LocalizedDescription(typeof(ProcessBase), "DESC_IsScheduled"), ReadOnly(true)]
        [TypeConverterAttribute(typeof(YesNoTypeConverter))]
        public bool IsScheduled
        {
            get;
            set;
        }



        #endregion

        #region "Tab 2 - Data and connection"
        /// <summary>
        /// Page #2 on Configuration-Dialog: ID of Connection that is source for this Process.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "Source"), LocalizedCategory(typeof(ProcessBase), "CAT_DataAndConnection"), LocalizedDescription(typeof(ProcessBase), "DESC_Source"), Editor(typeof(SourceConnectionDropDown), typeof(System.Drawing.Design.UITypeEditor))]
        [XmlIgnore()]
        public ConnectionBase Source
        {
            get
            {
                return _Source;
            }
            set
            {
                _Source = value;
                // Assigning a connection also keeps SourceConnectionId in step; null clears it.
                if (value != null)
                {
                    SourceConnectionId = value.ID;
                }
                else
                {
                    SourceConnectionId = null;
                }
            }
        }


        /// <summary>
        /// Page #2 on Configuration-Dialog: ID of Connection that is target for this Process.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "Target"), LocalizedCategory(typeof(ProcessBase), "CAT_DataAndConnection"), LocalizedDescription(typeof(ProcessBase), "DESC_Target"), Editor(typeof(TargetConnectionDropDown), typeof(System.Drawing.Design.UITypeEditor))]
        [XmlIgnore()]
        public ConnectionBase Target
        {
            get
            {
                return _Target;
            }
            set
            {
                _Target = value;
                // Assigning a connection also keeps TargetConnectionId in step; null clears it.
                if (value != null)
                {
                    TargetConnectionId = value.ID;
                }
                else
                {
                    TargetConnectionId = null;
                }
            }
        }

        /// <summary>
        /// Page #2 on Configuration-Dialog: Where-Clausel to limit Query from Source.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "WhereClause"), LocalizedCategory(typeof(ProcessBase), "CAT_DataAndConnection"), LocalizedDescription(typeof(ProcessBase), "DESC_WhereClause")]
        public string WhereClause { get; set; }

        /// <summary>
        /// Page #2 on Configuration-Dialog: If true, always query all records from source.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ForceQueryAll"), LocalizedCategory(typeof(ProcessBase), "CAT_DataAndConnection"), LocalizedDescription(typeof(ProcessBase), "DESC_ForceQueryAll"), TypeConverterAttribute(typeof(YesNoTypeConverter))]
        public bool ForceQueryAll { get; set; }


        /// <summary>
        /// Page #2 on Configuration-Dialog: Where-Clausel to filter queried and transformed data before write.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "SecondWhereClause"), LocalizedCategory(typeof(ProcessBase), "CAT_DataAndConnection"), LocalizedDescription(typeof(ProcessBase), "DESC_SecondWhereClause")]
        public string SecondWhereClause { get; set; }

        #endregion


        #region "Tab 3 - ExecutionParams"

        /// <summary>
        /// Page #3 on Configuration-Dialog: If true, next Run will query all data from source regardless of Last-Synch-Infos.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ForceNextRunInitial"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution"), LocalizedDescription(typeof(ProcessBase), "DESC_ForceNextRunInitial"), TypeConverterAttribute(typeof(YesNoTypeConverter))]
        public bool ForceNextRunInitial { get; set; }



        /// <summary>
        /// Page #3 on Configuration-Dialog: Action for Conflicts (overriding main-process-setting) - What should happen if source 
        /// and target records were changed since last synch?
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ConflictAction"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution"), LocalizedDescription(typeof(ProcessBase), "DESC_ConflictAction"), TypeConverterAttribute(typeof(EnumTypeConverter))]
       public ConflictActions ConflictAction { get; set; }

        /// <summary>
        /// Page #3 on Configuration-Dialog: Action for Errors - What should happen if error occures during synch?
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ErrorAction"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution"), LocalizedDescription(typeof(ProcessBase), "DESC_ErrorAction"), TypeConverterAttribute(typeof(EnumTypeConverter))]
        public ErrorActions ErrorAction { get; set; }

        /// <summary>
        /// Page #3 on Configuration-Dialog: Another eMail address for ErrorAddress (overriding main-process-setting)
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ErrorAddress"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution")]
        public string ErrorAddress { get; set; }

        /// <summary>
        /// Page #3 on Configuration-Dialog: Maximum number of consecutive repetitions when needed (overriding main-process-setting)
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "MaxRepeatCount"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution"), LocalizedDescription(typeof(ProcessBase), "DESC_MaxRepeatCount")]
        public int MaxRepeatCount { get; set; }


        /// <summary>
        /// True: Synch-Info of this process will NOT be set if a new record is created in target as result of running this process.
        /// If a new record is created, no Last-Synch-Info will be written, so the counterpart-process will detect the new record.
        /// Typically the counterpart process also needs a new-flag and must also be set to avoid synchronisation-info in target of counterpart-process.
        /// So the Last-Synch-Info will be written back to source from counterpart process in a second run.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "NoComplementarySyncInfoOnInsert"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution"), LocalizedDescription(typeof(ProcessBase), "DESC_NoComplementarySyncInfoOnInsert"), TypeConverterAttribute(typeof(YesNoTypeConverter))]
        public bool NoComplementarySyncInfoOnInsert { get; set; }

        /// <summary>
        /// When true the PostProcess is invoked only when an adhoc-process (or successor) invoked this process. 
        /// Use in typical Basis/SE-Scenarios.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "PostProcessOnlyOnAdhoc"), LocalizedCategory(typeof(ProcessBase), "CAT_Execution"), LocalizedDescription(typeof(ProcessBase), "DESC_PostProcessOnlyOnAdhoc"), TypeConverterAttribute(typeof(YesNoTypeConverter))]
        public bool PostProcessOnlyOnAdhoc { get; set; }

        #endregion


        #region "Tab 4 - MatchingRules"

        /// <summary>
        /// Page #4 on Configuration-Dialog: WhereClause to check if the current Source-Record already exists in Target.
        /// Hashtag-Syntax is to be used, e.g. comp_name='#Name1#'
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ClientWhereClause"), LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules"), LocalizedDescription(typeof(ProcessBase), "DESC_ClientWhereClause")]
        public string ClientWhereClause { get; set; }

        /// <summary>
        /// Page #4 on Configuration-Dialog: Define what should happen if no dublett is found in target system.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ActionNoMatch"), LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules"), LocalizedDescription(typeof(ProcessBase), "DESC_ActionNoMatch"), TypeConverterAttribute(typeof(EnumTypeConverter))]
        public DublettActionsNoMatch DublettActionNoMatch { get; set; }


        /// <summary>
        /// Page #4 on Configuration-Dialog: Define what should happen if exactly ONE dublett is found in target system.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ActionOneMatch"), LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules"), LocalizedDescription(typeof(ProcessBase), "DESC_ActionOneMatch"), TypeConverterAttribute(typeof(EnumTypeConverter))]
        public DublettActionsOneMatch DublettActionOneMatch { get; set; }


        /// <summary>
        /// Page #4 on Configuration-Dialog: Define what should happen if more than ONE dublett is found in target system.
        /// </summary>
        [LocalizedDisplayName(typeof(ProcessBase), "ActionMultipleMatch"), LocalizedCategory(typeof(ProcessBase), "CAT_MatchingRules"), LocalizedDescription(typeof(ProcessBase), "DESC_ActionMultipleMatch"), TypeConverterAttribute(typeof(EnumTypeConverter))]
        public DublettActionsMultipleMatches DublettActionMultipleMatches { get; set; }

        #endregion



        #region Public Methods and Functions

        /// <summary>
        /// A override Method to be invoked - Used on Adapter-level.
        /// Writes all source records, synchronized Infos and so on and
        /// handles the returning messages and errors by events.
        /// </summary>
        public virtual void RunProcess()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Provides the Version defined in adapter
        /// </summary>
        /// <returns></returns>
        public virtual string GetVersion()
        {
            return "";
        }

        /// <summary>
        /// Provides a copy of this process
        /// </summary>
        /// <returns></returns>
        public ProcessBase Copy()
        {
            try
            {
                List<Type> lAddTypes = new List<Type>();
                lAddTypes.Add(this.GetType());

                if (Source != null)
                {
                    lAddTypes.Add((Source.GetType()));
                }
                if (Target != null)
                {
                    lAddTypes.Add((Target.GetType()));
                }
                if (ProcessSchedule != null)
                {
                    lAddTypes.Add((ProcessSchedule.GetType()));
                }
                if (ProcessExecutionInfo != null)
                {
                    lAddTypes.Add((ProcessExecutionInfo.GetType()));
                }
                if (AdditionalTypes != null)
                {
                    lAddTypes.AddRange(AdditionalTypes);
                }

                Type[] lTypes = new Type[lAddTypes.Count];
                lAddTypes.CopyTo(lTypes);

                // The copy is made by an XML round trip. Every runtime type of the members must be
                // listed in lTypes, or serialization fails for derived connection, schedule or
                // info types.
                ProcessBase lCopy = VeltevikUtils.DeserializeFromXml<ProcessBase>(VeltevikUtils.SerializeIntoXml<ProcessBase>(this, lTypes), lTypes);


                // Source and Target are marked XmlIgnore and are lost in the round trip. They are
                // set again as the same instances, not clones, and their setters restore the
                // connection ids.
                if (Source != null)
                {
                    lCopy.Source = Source;
                }
                if (Target != null)
                {
                    lCopy.Target = Target;
                }
                return lCopy;
            }
            catch (Exception Exp)
            {
                // Any failure is wrapped with the process description so the caller can tell which
                // process could not be copied.
                throw new Exception("Copy Process: " + this.ToString(), Exp);
            }

        }

        /// <summary>
        /// Provides a XMLrepresentation of this process
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            List<Type> lAddTypes = new List<Type>();
            lAddTypes.Add(this.GetType());

            if (Source != null)
            {
                lAddTypes.Add((Source.GetType()));
            }
            if (Target != null)
            {
                lAddTypes.Add((Target.GetType()));
            }
            if (ProcessSchedule != null)
            {
                lAddTypes.Add((ProcessSchedule.GetType()));
            }
            if (ProcessExecutionInfo != null)
            {
                lAddTypes.Add((ProcessExecutionInfo.GetType()));
            }
            if (AdditionalTypes != null)
            {
                lAddTypes.AddRange(AdditionalTypes);
            }
            Type[] lTypes = new Type[lAddTypes.Count];
            lAddTypes.CopyTo(lTypes);

            return VeltevikUtils.SerializeIntoXml<ProcessBase>(this, lTypes);
        }

        /// <summary>
        /// Override ToString-function.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The internal name is shown in brackets only when it is set. ToVeltevikString is used so a
            // null Name does not break the text.
            if (!string.IsNullOrEmpty(InternalName))
            {
                return ClientNumber.ToVeltevikString() + " - " + Name.ToVeltevikString() + " (" + InternalName.ToVeltevikString() + ")";
            }
            else
            {
                return ClientNumber.ToVeltevikString() + " - " + Name.ToVeltevikString();
            }
        }

        /// <summary>
        /// Returns the date of next execution (if schedule exists) - else null.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetNextScheduleDate(DateTime fromDate, bool allowDelay = true)
        {
            DateTime? getNextScheduleDate = null;
            if (this.ProcessSchedule != null)
            {
                try
                {
                    this.ProcessSchedule.Validate(true);
                    getNextScheduleDate = this.ProcessSchedule.GetNextActionDate(fromDate, allowDelay);
                }
                catch (Exception exp)
                {
                    OnError(new Exception(GlobalLocalizedStrings.Localize( "ERR_NextScheduleDate"), new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(exp.Message, exp.InnerException)));
                }
            }
            return getNextScheduleDate;

        }

        /// <summary>
        /// Returns the date of next execution (if schedule exists) - else null.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetNextScheduleDate(bool allowDelay=true)
        {
            return GetNextScheduleDate(DateTime.Now, allowDelay);
        }



        /// <summary>
        /// Reads the current status of this process and writes it
        /// into an external object.
        /// </summary>
        private VeltevikProcessStatus GetStatus()
        {
            // CountDone counts failed and successful records only, so repeat records stay in
            // CountRemaining. Example: total 10, failed 2, successful 5, repeat 1 gives done 7 and
            // remaining 3.
            VeltevikProcessStatus oStatus = new VeltevikProcessStatus();
            oStatus.ProcessId = this.ID;
            oStatus.Status = _ProcessStatus.Status;
            oStatus.CountTotal = this._AllRecords.Count;
            oStatus.CountFailed = this._FailedRecords.Count;
            oStatus.CountSuccessful = this._SuccessfulRecords.Count;
            oStatus.CountRepeat = this._RepeatRecords.Count;
            oStatus.CountDone = oStatus.CountFailed + oStatus.CountSuccessful;
            oStatus.CountRemaining = oStatus.CountTotal - oStatus.CountDone;
            return oStatus;
        }


        /// <summary>
        /// Checks if a property belongs to a basic-column
        /// </summary>
        /// <param name="Mapping"></param>
        /// <returns></returns>
        public bool IsAllowedMappingForBasic(VeltevikMapping Mapping)
        {
            // An empty or null ColumnsForBasic list means no restriction: every mapping is
            // allowed. Target paths are compared without regard to case.
            if ((ColumnsForBasic != null) && ColumnsForBasic.Count > 0)
            {
                if (ColumnsForBasic.Find(item => (Mapping.TargetPath.ToVeltevikString()).ToLower() == (item.ToVeltevikString()).ToLower()) != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Removes all mappings, that are not basic-mappings
        /// </summary>
        public void ClearForBasic()
        {

            // Nothing is cleared when there are no basic columns, so ClientWhereClause and the
            // matching rules stay as configured.
            if ((ColumnsForBasic != null) && ColumnsForBasic.Count > 0)
            {
                this.ClientWhereClause = "";
                this.DublettActionNoMatch = DublettActionsNoMatch.WRITE;
                // The loop runs backwards so that RemoveAt does not shift the items still to be
                // checked.
                for (int mi = this.Mappings.Count - 1; mi >= 0; mi += -1)
                {
                    if (!IsAllowedMappingForBasic(this.Mappings[mi]))
                    {
                        this.Mappings.RemoveAt(mi);
                    }
                }
            }
        }



        /// <summary>
        /// Setting the property 
        /// </summary>
        /// <param name="Value"></param>
        public void SetLocalObject(bool Value)
        {
            // When false, ProcessStatus returns the last assigned status instead of rebuilding it
            // from the local record lists, and the Available lists return null.
            this.IsLocalObject = Value;
        }

        /// <summary>
        /// Dispose this process.
        /// </summary>
        public void Dispose()
        {
            Action = null;
            ProcessStatus = null;
        }
        #endregion


        #region Run Methods on Base-Level - for use of adapter-writers

        /// <summary>
        /// Use this override Method to set Results for a slim Action. 
        /// This Method should be invoked by an process, e.g. an adapter
        /// that uses source-columns as ids.
        /// </summary>
        public void PrepareResults(List<VeltevikJobResult> results)
        {
            // Only the first id column identifies a record here; adapters with composite keys must
            // use PrepareResultsWithMultiID, or different records that share the first column
            // collapse into one id.
            Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam(this.SourceObject, r.SourceObject.IdColumns[0].Value)).ToList());
            Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam(this.SourceObject, r.SourceObject.IdColumns[0].Value)).ToList());
            Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam(this.SourceObject, r.SourceObject.IdColumns[0].Value)).ToList());
            // Cancelled results are counted as failed, so a cancelled record is picked up again by
            // the error handling in CreateAndStoreNextAction.
            Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Failed || r.Result==VeltevikJobResultTypes.Cancelled).Select(r => new VeltevikParam(this.SourceObject, r.SourceObject.IdColumns[0].Value)).ToList());
            // A repeat record that already carries a repeat entry from the previous run keeps that
            // entry's name, so SetRepeatCount builds on the existing name; a first-time repeat
            // starts from the SourceObject name. MaxRepeatCount is not checked here.
            Action.RepeatRecordIds.AddRangeUnique( results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => {
                    var param = RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString());
                    if (param != null)
                    {
                        return new VeltevikParam( VeltevikUtils.SetRepeatCount(param.Name), r.SourceObject.IdColumns[0].Value);
                    }
                    else
                    {
                        return new VeltevikParam(VeltevikUtils.SetRepeatCount(this.SourceObject), r.SourceObject.IdColumns[0].Value);
                    }
                    
                }).ToList());
            // The order of these three steps matters. Ids that got a result are removed from the
            // planned list first. Anything still planned never got a result and is added as
            // failed. The planned list is then cleared. Example: planned {1,2,3}, results for 1
            // and 2, so 3 is recorded as failed.
            VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList()); //all successful but w/o error/failed/repeat
            Action.FailedRecordIds.AddRangeUnique( Action.PlannedRecordIds);
            Action.PlannedRecordIds.Clear();
        }


        /// <summary>
        /// Use this override Method to set Results for a slim Action. 
        /// This Method should be invoked by a process, e.g. an adapter
        /// that uses multiple columns as object identifier.
        /// </summary>
        public void PrepareResultsWithMultiID(List<VeltevikJobResult> results)
        {
            Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam(this.SourceObject, VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns))).ToList());
            Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam(this.SourceObject, VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns))).ToList());
            Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam(this.SourceObject, VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns))).ToList());
            Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Failed || r.Result == VeltevikJobResultTypes.Cancelled).Select(r => new VeltevikParam(this.SourceObject, VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns))).ToList());
            Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r =>
                {
                    var param = RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns));
                    if (param != null)
                    {
                        return new VeltevikParam(VeltevikUtils.SetRepeatCount(param.Name), VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns));
                    }
                    else
                    {
                        return new VeltevikParam(VeltevikUtils.SetRepeatCount(this.SourceObject), VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns));
                    }
                    
                }).ToList());
            // Same order as in PrepareResults. Here the comparison uses the string built by
            // ColumnListToString, so it must match the form the planned ids were stored in.
            VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => VeltevikUtils.ColumnListToString(r.SourceObject.IdColumns)).ToList()); //all successful but w/o error/failed/repeat
            Action.FailedRecordIds.AddRangeUnique( Action.PlannedRecordIds);
            Action.PlannedRecordIds.Clear();
        }


        /// <summary>
        /// Call this Method when process finished.:
        /// Provides the current state of process and saves it
        /// to the current action.
        /// </summary>
        public void ReportAndStoreFinishedAction()
        {
            //If Cancelled...
            if (Action.Status == ActionStatus.Canceled)
            {
                OnError(new Exception(GlobalLocalizedStrings.Localize( "ERR_CancelByUser")));
                OnProgress(ProcessStatusTypes.FAILED);
            }
            // If Failed...
            else if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                if (Action.FailedRecordIds.Count == 0)
                {
                    OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize("ERR_ProcessGlobal"));
                }
                else
                {
                    OnMessage(Const.MessageLevels.Feedback, string.Format(GlobalLocalizedStrings.Localize("ERR_ProcessError"), Action.FailedRecordIds.Count, this.ErrorAction));
                }
            }
            // If Warned...
            else if (Action.WarnedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(Const.MessageLevels.Feedback, string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessWarning"), Action.WarnedRecordIds.Count));
                OnProgress(ProcessStatusTypes.DONE);
            }
            // If Repeating...
            else if (Action.RepeatRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Complete;

                if (Action.RepeatRecordIds.Count == 1)
                {
                    OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize( "MSG_ProcessCompleteRepeatRecord"));
                }
                else
                {
                    OnMessage(Const.MessageLevels.Feedback, string.Format(GlobalLocalizedStrings.Localize( "MSG_ProcessCompleteRepeatRecords"), Action.RepeatRecordIds.Count));
                }
                OnProgress(ProcessStatusTypes.DONE);

            }
            // Else all records set to complete!
            else
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize("MSG_ProcessCompleted"));
                OnProgress(ProcessStatusTypes.DONE);
            }

            // For a local object, ProcessStatus is rebuilt from the record lists at this point, so
            // the saved action holds the final counts.
            Action.ProcessStatus = this.ProcessStatus;
            Server.SAVE_Action(Action);

            // Overwrite Strategy if failed.
            if (Action.Status == ActionStatus.Failed && Action.FailedRecordIds.Count == 0)
            {
                ErrorAction = ErrorActions.REPEAT_ALL;
            }
        }

        /// <summary>
        /// Checks if a new Action has to be created and created it if required.
        /// </summary>
        public void CreateAndStoreNextAction()
        {
            // This is computed before the error handling, so that QUERY_NEXT can attach the failed
            // ids to the next scheduled action instead of saving a separate error action.
            var newAction = CreateNextOwnAction();

            // The link back to this action is only set when there are repeat records, which lets
            // the next run find its predecessor's repeat ids.
            if (newAction != null && Action.RepeatRecordIds.Count > 0)
            {
                newAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
            }

            if (Action.Status == ActionStatus.Failed)
            {
                VeltevikAction nextErrorAction = CreateNextErrorAction();
                switch (ErrorAction)
                {
                    case ErrorActions.IGNORE:
                        break;
                    case ErrorActions.STOP:
                        break;
                    case ErrorActions.REPEAT_ALL:
                        // When the failed run was itself scheduled, REPEAT_ALL saves no error
                        // action. The re-run is left to the next own action.
                        if (Action.StartType != ActionStartTypes.Scheduled && nextErrorAction != null)
                        {
                            Server.SAVE_Action(nextErrorAction);
                        }
                        break;
                    case ErrorActions.REPEAT_DIFFERENCES:
                        if (nextErrorAction != null)
                        {
                            Server.SAVE_Action(nextErrorAction);
                        }
                        break;
                    // QUERY_NEXT prefers folding the failed ids into the next own action. Without
                    // one, it falls back to a separate error action, and with neither it only
                    // reports that nothing will be repeated.
                    case ErrorActions.QUERY_NEXT:
                        if (newAction != null)
                        {
                            newAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
                        }
                        else if (nextErrorAction != null)
                        {
                            // The warning is raised only when neither this run nor the run it came
                            // from was AdHoc.
                            if (Action.StartType != ActionStartTypes.AdHoc && Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Single) != ActionStartTypes.AdHoc)
                            {
                                OnMessage(Const.MessageLevels.Warning, GlobalLocalizedStrings.Localize("MSG_NoScheduleForFailed"));
                            }
                            Server.SAVE_Action(nextErrorAction);
                        }
                        else
                        {
                            OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize( "MSG_NoFailedRepeat"));
                        }
                        break;
                }
            }

            // This is saved last, after any additions to its PlannedRecordIds made by QUERY_NEXT
            // above.
            if (newAction != null)
            {
                Server.SAVE_Action(newAction);
            }
        }


        public void CreateAndStoreSuccessorAction(string AffectedObjectName=null, List<string> AffectedObjectIds=null)
        {
            // A follow-up process only starts after a run completed without failure. When
            // PostProcessOnlyOnAdhoc is set, it starts only for AdHoc or Successor runs.
            if (this.PostProcess != null && Action.Status == ActionStatus.Complete)
            {
                if (!PostProcessOnlyOnAdhoc || Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor)
                {
                    // The successor is loaded from the server by id, so a deleted process is
                    // skipped silently.
                    var process = Server.GET_ProcessBase(this.PostProcess.ID);
                    if (process != null)
                    {
                        VeltevikAction NextAction = new VeltevikAction();
                        NextAction.ProcessId = process.ID;
                        NextAction.StartType = ActionStartTypes.Successor;
                        NextAction.SetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(),  Action.StartType);
                        NextAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
                        // The successor is scheduled one minute ahead instead of running
                        // immediately.
                        NextAction.ExecuteDate = DateTime.Now.AddMinutes(1);
                        if (AffectedObjectName != null && AffectedObjectIds != null && AffectedObjectIds.Count > 0)
                        {
                            // Affected ids are handed on only when the successor reads the same
                            // source object, compared without regard to case. Otherwise the
                            // successor runs without planned ids.
                            if (process.SourceObject.ToLower() == AffectedObjectName.ToLower())
                            {
                                AffectedObjectIds.ForEach(o => NextAction.PlannedRecordIds.AddUnique(new VeltevikParam(AffectedObjectName, o)));
                            }
                        }
                        if (process.ServerConstraint != null)
                        {
                            NextAction.ServerGuid = process.ServerConstraint.ServerGuid;
                        }
                        Server.SAVE_Action(NextAction);
                        OnMessage(Const.MessageLevels.DebugInfo, GlobalLocalizedStrings.Localize("MSG_PostProcessScheduled"));
                    }
                }
            }
        }

        /// <summary>
        /// Creates an own Action (LocalMethod)
        /// </summary>
        /// <returns></returns>
        public VeltevikAction CreateNextOwnAction()
        {
            VeltevikAction newAction = null;
            // Only scheduled runs create their own next action. AdHoc, successor and repeat runs
            // return null.
            if (Action.StartType != ActionStartTypes.Scheduled)
            {
                return null;
            }
            if (Action.Status == ActionStatus.Failed && this.ErrorAction == ErrorActions.STOP)
            {
                return null;
            }
            // With IGNORE, a failed run is simply cloned to run again in one minute. The schedule
            // and pending actions are not consulted.
            if (Action.Status == ActionStatus.Failed && this.ErrorAction == ErrorActions.IGNORE)
            {
                newAction = new VeltevikAction(Action);
                newAction.ExecuteDate = DateTime.Now.AddMinutes(1);

                if (this.ServerConstraint != null)
                {
                    newAction.ServerGuid = this.ServerConstraint.ServerGuid;
                }
                return newAction;
            }

            List<VeltevikAction> ScheduledActions = Server.GET_Action_List(this.ID, startType: ActionStartTypes.Scheduled, status: ActionStatus.Pending );
            if (ScheduledActions != null)
            {
                // The current action may still be pending on the server, so it is excluded to
                // avoid picking itself as the next one.
                ScheduledActions = ScheduledActions.FindAll(act => act.ID != Action.ID);
            }

            if (ScheduledActions != null && ScheduledActions.Count > 0)
            {
                // An existing pending scheduled action is reused (the earliest one), so no
                // duplicate is created.
                ScheduledActions = ScheduledActions.OrderBy(act => act.ExecuteDate).ToList();
                newAction = ScheduledActions.First();
            }

            //Next execution-date shifted....
            if (newAction == null && this.ProcessSchedule != null && this.ProcessSchedule.Validate(false) == null)
            {
                // allowDelay is false, so the next date is taken strictly from the schedule.
                DateTime? NextExecuteDate = GetNextScheduleDate(allowDelay: false);
                if (NextExecuteDate != null)
                {
                    newAction = new VeltevikAction(Action);
                    newAction.ExecuteDate = (DateTime)NextExecuteDate;
                    OnMessage(Const.MessageLevels.DebugInfo, GlobalLocalizedStrings.Localize("MSG_NextSchedule") + NextExecuteDate);
                }
                else
                {
                    OnMessage(Const.MessageLevels.DebugInfo, GlobalLocalizedStrings.Localize("MSG_ScheduleExpired"));
                }
            }

            if (newAction != null && this.ServerConstraint != null)
            {
                newAction.ServerGuid = this.ServerConstraint.ServerGuid;
            }

            return newAction;
        }



        /// <summary>
        /// Creates an action to rerun failed records
        /// </summary>
        /// <returns></returns>
        public VeltevikAction CreateNextErrorAction()
        {
            if (Action.Status != ActionStatus.Failed)
            {
                return null;
            }

            // A FailRepeat run is not repeated again unless the chain started AdHoc. This caps
            // non-AdHoc error repeats at one.
            if (Action.StartType == ActionStartTypes.FailRepeat && Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Single) != ActionStartTypes.AdHoc)
            {
                OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize("MSG_ErrorRepeatOnce"));
                return null;
            }

            VeltevikAction ErrorAction = new VeltevikAction(Action);
            ErrorAction.StartType = ActionStartTypes.FailRepeat;
            ErrorAction.ExecuteDate = DateTime.Now.AddMinutes(1);
            ErrorAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
            // PREVIOUS_STARTTYPE always holds the start type of the first run in the chain.
            // Repeats carry it forward instead of recording FailRepeat.
            if (Action.StartType != ActionStartTypes.FailRepeat)
            {
                ErrorAction.SetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
            }
            else
            {
                ErrorAction.SetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Single));
            }
           
            if (this.ServerConstraint != null)
            {
                ErrorAction.ServerGuid = this.ServerConstraint.ServerGuid;
            }

            return ErrorAction;
        }


        /// <summary>
        /// Call this Method when process finished.:
        /// Provides the current state of process and saves it
        /// to the current action.
        /// </summary>
        public void FinishProcessRollback(List<VeltevikJobResult> results)
        {
            // Only Failed results affect the status. Cancelled, skipped and warned results leave
            // it unchanged, so a rollback with no failures ends as Complete.
            foreach (var res in results)
            {
                switch (res.Result)
                {

                    case VeltevikJobResultTypes.Failed:
                        Action.Status = ActionStatus.Failed;
                        break;
                    case VeltevikJobResultTypes.Cancelled:
                        break;
                    case VeltevikJobResultTypes.Skipped:
                        break;
                    case VeltevikJobResultTypes.Success:
                        break;
                    case VeltevikJobResultTypes.Warnings:
                        break;
                }
            }



            //If Cancelled...
            if (Action.Status == ActionStatus.Canceled)
            {
                OnError(new Exception(GlobalLocalizedStrings.Localize("ERR_CancelByUser")));
                OnProgress(ProcessStatusTypes.FAILED);
            }
            // If Failed...
            else if (Action.Status == ActionStatus.Failed)
            {
                OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize( "ERR_ProcessFailed"));
                OnProgress(ProcessStatusTypes.FAILED);
            }
            // Else all records set to complete!
            else
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(Const.MessageLevels.Feedback, GlobalLocalizedStrings.Localize("MSG_ProcessCompleted"));
                OnProgress(ProcessStatusTypes.DONE);
            }

            Server.SAVE_Action(Action);
        }


        #endregion



        #region Events

        /// <summary>
        /// Raised if there is a progress-informations in process-class while Local-Run.
        /// Provides actual Run-Status and writes it into VeltevikStatus-Property.
        /// Could be copied to Server via eg. server-Proxy if external.
        /// </summary>
        [Browsable(false)]
        public event Delegates.VoidDelegate<VeltevikProcessStatus> ProcessStatusChanged;

        /// <summary>
        /// Raised if there is a message in process-class while Local-Run
        /// Could be copied to Server via eg. server-Proxy if external.
        /// </summary>
        [Browsable(false)]
        public event Delegates.VoidDelegate<VeltevikMessage> ProcessMessage;

        /// <summary>
        /// Raised if there is an exception in process-class while Local-Run.
        /// Could be copied to Server via eg. server-Proxy if external.
        /// </summary>
        [Browsable(false)]
        public event Delegates.VoidDelegate<Exception> ProcessError;

        /// <summary>
        /// Call this override function if a local process from type 'ProcessBase' runs.
        /// Causes a client-event with actual state of process while a local run or 
        /// if this process is called by localhost-server.
        /// </summary>
        public void OnProgress()
        {
            // Failures while notifying listeners are turned into an OnError call, so a broken
            // listener does not stop the run.
            try
            {
                if ((ProcessStatusChanged != null))
                {
                    ProcessStatusChanged(GetStatus());
                }
                if (RemoteServer != null)
                {
                    RemoteServer.ServiceProxy.OnProcessStatus(this);
                }
                if (LocalServer != null)
                {
                    LocalServer.OnProcessStatus(this);
                }

            }
            catch (Exception Exp)
            {
                this.OnError(Exp);
            }
        }


        public void OnProgress(ProcessStatusTypes Status)
        {
            _ProcessStatus.Status = Status;
            OnProgress();
        }


        public void OnMessage(Const.MessageLevels level, string message, VeltevikObject refObject=null)
        {
            VeltevikMessage lMsg;
            if (refObject == null)
            {
                lMsg = new VeltevikMessage(level, message);
            }
            else
            {
                // The referenced object is copied, so later changes to the record do not alter the
                // message that was already sent.
                lMsg = new VeltevikMessage(level, message, refObject.Copy());
            }
            OnMessage(lMsg);
        }

        /// <summary>
        /// Call this Method to writes message to Server-log
        /// </summary>
        /// <param name="Message"></param>
        public void OnMessage(VeltevikMessage Message)
        {
            // The process, action and sender are stamped onto the message. The same message then
            // goes to the event, the remote server and the local server; each target that is set
            // receives it.
            Message.ProcessId = this.ID;
            if (Action != null)
            {
                Message.ActionId = Action.ID;
            }
            Message.Sender = this.Name;
            if (ProcessMessage != null)
            {
                ProcessMessage(Message);
            }

            if (RemoteServer != null)
            {
                RemoteServer.ServiceProxy.OnProcessMessage(this, Message);
            }
            if (LocalServer != null)
            {
                LocalServer.OnProcessMessage(this, Message);
            }
        }

        /// <summary>
        /// Call this override function if a local process from type 'ProcessBase' runs.
        /// Causes a client-event with occured exception while a local run or 
        /// if this process is called by localhost-server.
        /// </summary>
        public void OnError(Exception Exp, VeltevikObject refObject=null)
        {
            if ((ProcessError != null))
            {
                Exp.Data.Add("ProcessId", this.ID);
                ProcessError(Exp);
            }

            if (RemoteServer != null)
            {
                RemoteServer.ServiceProxy.OnProcessError(this, new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(Exp.Message, Exp.InnerException), refObject);
            }
            if (LocalServer != null)
            {
                LocalServer.OnProcessError(this, new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(Exp.Message, Exp.InnerException), refObject);
            }

        }


        #endregion



        #region IVeltevikDynamicParamsObject Members

        /// <summary>
        /// To set Parameter dynamically without adding a property
        /// or without extending this class.s
        /// </summary>
        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get
            {
                return _Params;
            }

            set
            {
                _Params = value;
            }
        }

        /// <summary>
        /// Gets the actual value of a IVeltevikDynamicParamsObject with Name
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public string GetParam(string Name)
        {
            if (this._Params == null)
            {
                return "";
            }
            // This lookup is case-sensitive, while SetParam and RemoveParam match names without
            // regard to case. A parameter stored as "abc" is not found under "ABC" here.
            var p = this._Params.Find(item => item.Name == Name);
            if (p != null)
            {
                return p.Value.ToVeltevikString();
            }
            else
            {
                return "";
            }
        }

        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (this._Params == null)
            {
                return defaultValue;
            }
            var p = this._Params.Find(item => item.Name == Name);
            if (p != null && p.Value != null)
            {
                // A value of type T, or of the underlying type of a nullable T, is cast directly;
                // other values are converted to the underlying type below.
                if (p.Value.GetType() == typeof(T) || p.Value.GetType() == Nullable.GetUnderlyingType(typeof(T)))
                {
                    return (T)p.Value;
                }
                try
                {


                    // Conversion uses Convert.ChangeType with the current culture. Stored values
                    // that cannot be converted raise ERR_GetParam, with the original exception as
                    // the inner one.
                    return (T)Convert.ChangeType(p.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                }
                catch (Exception exp)
                {
                    throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"), p.Value, p.Value.GetType(), typeof(T)), exp);
                }
            }
            else
            {
                return defaultValue;
            }
        }


        /// <summary>
        /// Sets the actual value of a IVeltevikDynamicParamsObject with Name.
        /// Overwrites existing value or creates new item in ParamList.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        public void SetParam(string Name, string Value)
        {
            if (this._Params == null)
            {
                this._Params = new List<VeltevikParam>();
            }
            var p = this._Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (p == null)
            {
                this._Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                p.Value = Value;
            }
        }



        /// <summary>
        ///Sets the actual value of a IVeltevikDynamicParamsObject with Name.
        /// Overwrites existing value or creates new item in ParamList.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        public void SetParam<T>(string Name, T Value)
        {
            if (this._Params == null)
            {
                this._Params = new List<VeltevikParam>();
            }
            var p = this._Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (p == null)
            {
                this._Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                p.Value = Value;
            }
        }


        /// <summary>
        /// If the string cannot be converted to T, defaultValue is stored instead. Only if that
        /// also fails is the raw string stored.
        /// </summary>
        public void SetParam<T>(string Name, string Value, T defaultValue = default(T))
        {
            try
            {
                SetParam<T>(Name, (T)Convert.ChangeType(Value, typeof(T)));
            }
            catch
            {
                try
                {
                    SetParam<T>(Name, defaultValue);
                }
                catch
                {
                    SetParam(Name, Value);
                }
            }
        }

        /// <summary>
        /// Removes one item from ParamList.
        /// </summary>
        /// <param name="Name"></param>
        public void RemoveParam(string Name)
        {
            if (this._Params != null)
            {
                var p = this._Params.Find(item => item.Name.ToLower() == Name.ToLower());
                if (p != null)
                {
                    this._Params.Remove(p);
                }
            }
        }

        public string GetParam(DefaultParamNames ParamName)
        {
            return GetParam(ParamName.ToString());
        }

        public T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T))
        {
            return GetParam<T>(ParamName.ToString(), defaultValue);
        }

        public void SetParam(DefaultParamNames ParamName, string Value)
        {
            SetParam(ParamName.ToString(), Value);

        }

        public void SetParam<T>(DefaultParamNames ParamName, T Value)
        {
            SetParam<T>(ParamName.ToString(), Value);

        }

        public void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T))
        {
            SetParam<T>(ParamName.ToString(), Value, defaultValue);

        }


        public void RemoveParam(DefaultParamNames ParamName)
        {
            RemoveParam(ParamName.ToString());
        }

        #endregion

        #region "IProcessInterface"

        /// <summary>
        /// Returns the actual IGarriVio depending on
        /// RemoteServer and/or LocalServer object.
        /// </summary>
        [XmlIgnore()]
        protected IGarriVio Server
        {
            get
            {
                // A registered local server takes precedence over a remote one. The remote proxy
                // is used only when no local server is set, and null is returned when neither is
                // available.
                if (LocalServer != null)
                {
                    return LocalServer;
                }
                else if (RemoteServer != null && RemoteServer.ServiceProxy != null)
                {
                    return RemoteServer.ServiceProxy;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Registers the server, that will be notified by a proxy
        /// if events occur in this process.
        /// </summary>
        /// <param name="Port"></param>
        /// <param name="IpAddress"></param>
        public void RegisterRemoteServer(int Port, string IpAddress = "127.0.0.1")
        {
            // The client connects immediately, so this throws if no server is listening at that
            // endpoint.
            RemoteServer = ScsServiceClientBuilder.CreateClient<IGarriVio>(new Hik.Communication.Scs.Communication.EndPoints.Tcp.ScsTcpEndPoint(IpAddress, Port));
            RemoteServer.Connect();
        }

        /// <summary>
        /// Unregisterung the remote server, that will be notified by a proxy
        /// if events occur in this process.
        /// </summary>
        public void UnregisterRemoteServer()
        {
            if (RemoteServer != null)
            {
                RemoteServer.Disconnect();
                RemoteServer = null;
            }
        }

        /// <summary>
        /// Registers the IGarriVio-object, that will be notified if 
        /// events occur in this process.
        /// </summary>
        /// <param name="server"></param>
        public void RegisterLocalServer(IGarriVio server)
        {
            LocalServer = server;
        }

        /// <summary>
        /// Unregisterung the local server, that will be notified if 
        /// events occur in this process.
        /// </summary>
        public void UnregisterLocalServer()
        {
            LocalServer = null;
        }

        /// <summary>
        /// Provides a Cancelation-Flag to processes.
        /// While the process proceeds, you could set and check this flag
        /// and react if a process shall be canceled.
        /// </summary>
        protected bool CancellationPending
        {
            get
            {
                return _CancellationPending;
            }
        }

        /// <summary>
        /// Set the cancel flat to TRUE.
        /// Running process can check 'CancellationPending'-Flag and raise a 'Rollback'-Process
        /// </summary>
        public void Cancel()
        {
            // The flag is only set here. A running process must poll CancellationPending itself;
            // nothing here stops it.
            this._CancellationPending = true;
        }

        /// <summary>
        ///  Get the cancel flat - TRUE if process should canceled .
        /// </summary>
        public bool GetCancellationPending()
        {
            return this._CancellationPending;
        }

        #region "Local List-Properties"

        [Browsable(false)]
        public virtual string AdapterName
        {
            get
            {
                return GetLocalizedString("DefaultAdapterName");
            }
        }


        public virtual List<IVeltevikConfigControl<ProcessBase>> GetAllConfigControls()
        {
            throw new NotImplementedException();
        }

        [XmlIgnore(), Browsable(false)]
        public List<ConnectionBase> AvailableSourceConnections
        {
            get
            {
                // On a process that is not local, these lists are never provided, so null is
                // returned instead of throwing.
                if (IsLocalObject == false)
                {
                    return null;
                }

                // On a local process the list must be assigned before it is read; there is no lazy
                // loading.
                if (this._AvailableSourceConnections == null)
                {
                    throw new Exception("You must give the available source connection externally.");
                }
                else
                {
                    return this._AvailableSourceConnections;
                }
            }
            set
            {
                this._AvailableSourceConnections = value;
            }
        }


        [XmlIgnore(), Browsable(false)]
        public List<ConnectionBase> AvailableTargetConnections
        {
            get
            {
                if (IsLocalObject == false)
                {
                    return null;
                }
                if (this._AvailableTargetConnections == null)
                {
                    throw new Exception("You must give the available target connection externally.");
                }
                else
                {
                    return this._AvailableTargetConnections;
                }
            }
            set
            {
                this._AvailableTargetConnections = value;
            }
        }


        [XmlIgnore(), Browsable(false)]
        public List<ProcessBase> AvailableProcesses
        {
            get
            {
                if (IsLocalObject == false)
                {
                    return null;
                }
                if (this._AvailableProcesses == null)
                {
                    throw new Exception("You must give the available processes externally.");
                }
                else
                {
                    return this._AvailableProcesses;
                }
            }
            set
            {
                this._AvailableProcesses = value;
            }
        }

        [XmlIgnore(), Browsable(false)]
        public List<GarriVioInfo> AvailableServers
            {
                get
                {
                    if (IsLocalObject == false)
                    {
                        return null;
                    }
                    if (this._AvailableServers == null)
                    {
                        throw new Exception("You must give the available servers externally.");
                    }
                    else
                    {
                        return this._AvailableServers;
                    }
                }
                set
                {
                    this._AvailableServers = value;
                }
            }

        #endregion
        #endregion

        #region Private fields


        /// <summary>
        /// Reference to local servers process-proxy-Object if process is invoked from local server.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore()]
        private IGarriVio LocalServer;

        /// <summary>
        /// Reference to remote servers process-proxy-Object if process is invoked from remote server.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore()]
        private IScsServiceClient<IGarriVio> RemoteServer;

        /// <summary>
        /// 'When True process should stop for example to rollback in cancellation case.''
        /// </summary>
        private bool _CancellationPending;

        [NonSerialized()]
        [XmlIgnore()]
        private List<ConnectionBase> _AvailableSourceConnections;

        [NonSerialized()]
        [XmlIgnore()]
        private List<ConnectionBase> _AvailableTargetConnections;


        [NonSerialized()]
        [XmlIgnore()]
        private List<ProcessBase> _AvailableProcesses;


        [NonSerialized()]
        [XmlIgnore()]
        private List<GarriVioInfo> _AvailableServers;



        /// <summary>
        /// Schema object of the source.
        /// </summary>
        [NonSerialized()]
        protected VeltevikSchemaObject _SourceSchemaObject;

        /// <summary>
        /// Schema object of the target.
        /// </summary>
        [NonSerialized()]
        protected VeltevikSchemaObject _TargetSchemaObject;


        /// <summary>
        /// Reference to source connection.
        /// </summary>
        protected ConnectionBase _Source;

        /// <summary>
        /// Reference to target connection.
        /// </summary>
        protected ConnectionBase _Target;


        #endregion




    }


}
