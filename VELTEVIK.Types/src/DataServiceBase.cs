/*
 * Holds the shared setup of a data service: source and target connections, a process, a query, a
 * schedule and named parameters. It also reports progress, messages and errors. Derived services
 * supply the work in RunService, RunServiceDirect and GetAllConfigControls, and fill the mapping
 * lists whose counts GetStatus turns into a status snapshot. Each report goes first to the class's
 * own events, then to a remote server proxy reached over TCP through the Scs client library, then
 * to a local server object. Grid labels and descriptions come from GetLocalizedString, which picks
 * German or English text by the current culture.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using VELTEVIK.Types.PropertyGridEditors;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.ClientServer.Interfaces;
using System.ComponentModel.Design;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Adds parameter storage, choice lists for processes, services and servers, server
    /// registration and cancellation to every data service. Properties marked XmlIgnore stay out of
    /// the XML written by ToXml and Copy. [NonSerialized] only affects binary serialization, where
    /// such fields come back with type defaults instead of their initializers. A
    /// binary-deserialized object therefore has IsLocalObject false and null mapping lists.
    /// </summary>
    [Serializable()]
    public class DataServiceBase : IVeltevikDynamicParamsObject, IVeltevikConfigurable<DataServiceBase>, IGarriVioProxy, IVeltevikProvidesProcessChoice, IVeltevikProvidesDataServiceChoice, IVeltevikProvidesServerChoice, IDisposable
    {
        #region Members

        // Objects
        [NonSerialized]
        [XmlIgnore]
        List<ProcessBase> _AvailableProcesses;
        [NonSerialized]
        [XmlIgnore]
        List<DataServiceBase> _AvailableDataServices;
        [NonSerialized]
        [XmlIgnore]
        List<GarriVioInfo> _AvailableServers;
        /// <summary>
        /// In-process server that receives status, message and error reports; set by
        /// RegisterLocalServer. When both this and RemoteServer are set, both receive every report,
        /// while the Server property returns this one.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        IGarriVio LocalServer;
        /// <summary>
        /// Scs client whose ServiceProxy forwards reports over TCP. RegisterRemoteServer creates
        /// and connects it, and UnregisterRemoteServer disconnects it.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        Hik.Communication.ScsServices.Client.IScsServiceClient<IGarriVio> RemoteServer;

        // Other
        [NonSerialized]
        bool IsLocalObject = true;
        /// <summary>
        /// Last known status. Its Status value carries over into each new snapshot, while the
        /// counts are recomputed by GetStatus. While IsLocalObject is true, as it is after
        /// construction, every read of ServiceStatus replaces this field. After
        /// SetLocalObject(false) the getter returns whatever was last assigned.
        /// </summary>
        [NonSerialized]
        VeltevikDataServiceStatus _ServiceStatus = new VeltevikDataServiceStatus();
        /// <summary>
        /// Filled by derived services during a run. GetStatus reads only the Count of the all,
        /// successful and failed lists. The done and remaining figures add up only if each finished
        /// mapping sits in exactly one of the successful or failed lists as well as in the all
        /// list.
        /// </summary>
        [NonSerialized]
        protected List<VeltevikDataMapping> _AllMappings = new List<VeltevikDataMapping>();
        [NonSerialized]
        protected List<VeltevikDataMapping> _CurrentMappings = new List<VeltevikDataMapping>();
        [NonSerialized]
        protected List<VeltevikDataMapping> _SuccessfulMappings = new List<VeltevikDataMapping>();
        [NonSerialized]
        protected List<VeltevikDataMapping> _FailedMappings = new List<VeltevikDataMapping>();
        /// <summary>
        /// Named parameters. Unlike the fields above, this one is neither NonSerialized nor hidden
        /// from XML through Params, so it travels with XML and binary forms. The copy constructor
        /// does not copy it.
        /// </summary>
        private List<VeltevikParam> _Params = new List<VeltevikParam>();
        /// <summary>
        /// Set by Cancel and read through CancellationPending or GetCancellationPending. Nothing in
        /// this class clears it, so a cancelled object stays cancelled.
        /// </summary>
        bool _CancellationPending;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts unchanged with an empty parameter list; the list assigned here replaces the one
        /// from the field initializer.
        /// </summary>
        public DataServiceBase()
        {
            this.HasChanged = false;
            this.Params = new List<VeltevikParam>();
        }
        /// <summary>
        /// Copies another service's configuration. Connections are duplicated through the
        /// ConnectionBase copy constructor, and the server constraint, process and query are
        /// rebuilt from their parts, so the copy gets new objects rather than the same references.
        /// Params, ServiceSchedule, ErrorAction, ErrorAddress, IsScheduled, the connection IDs and
        /// server registrations are not copied and keep their defaults.
        /// </summary>
        public DataServiceBase(DataServiceBase DataService)
        {
            this.ID = DataService.ID;
            this.Name = DataService.Name;
            this.InternalName = DataService.InternalName;
            this.SourceObject = DataService.SourceObject;
            this.TargetObject = DataService.TargetObject;
            this.SourceType = DataService.SourceType;
            this.TargetType = DataService.TargetType;
            this.SupportAdHoc = DataService.SupportAdHoc;
            this.AlwaysAdHoc = DataService.AlwaysAdHoc;
            this.SaveToCRM = DataService.SaveToCRM;
            this.Visible = DataService.Visible;
            this.PermissionGroup = DataService.PermissionGroup;
            this.DisplayMode = DataService.DisplayMode;
            this.SendAsExport = DataService.SendAsExport;
            this.SupportExport = DataService.SupportExport;

            // Any of these that is null on the source stays null on the copy.
            if (DataService.Source != null)
                this.Source = new ConnectionBase(DataService.Source);
            if (DataService.Target != null)
                this.Target = new ConnectionBase(DataService.Target);

            if (DataService.ServerConstraint != null)
            {
                this.ServerConstraint = new PropertyGridEditors.ServerChoice(DataService.ServerConstraint.ServerGuid, DataService.ServerConstraint.Name);
            }

            if (DataService.Process != null)
                this.Process = new PropertyGridEditors.ProcessChoice(DataService.Process.ID, DataService.Process.Name);

            if (DataService.Query != null)
                this.Query = new VeltevikQuery(DataService.Query.QueryType, DataService.Query.Statement, DataService.Query.Columns);
        }
        #endregion

        #region Properties
        #region XmlIgnoreable
        [XmlIgnore]
        [Browsable(false)]
        public bool HasScheduledActions { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public VeltevikServiceAction ServiceAction { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public bool HasChanged { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public VeltevikDataServiceStatus ServiceStatus
        {
            // A local object builds a new snapshot on every read, so a caller holding an earlier
            // result does not see later counts.
            get
            {
                // Take local data if my object is local
                if (this.IsLocalObject)
                    _ServiceStatus = GetStatus();

                return _ServiceStatus;
            }
            set { _ServiceStatus = value; }
        }
        [XmlIgnore]
        [Browsable(false)]
        public ConnectionBase Source { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public ConnectionBase Target { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public int SourceConnectionId { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public int TargetConnectionId { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public string SourceAdapterName
        {
            get
            {
                // With no source connection the fixed fallback name is returned instead of reading
                // an adapter name.
                if (this.Source != null)
                    return this.Source.AdapterName;
                else
                    return "VELTEVIK";
            }

        }
        [XmlIgnore]
        [Browsable(false)]
        public string DialogInfo { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsReflectingService { get; set; }
        #endregion XmlIgnoreable

        [Browsable(false)]
        public int ID { get; set; }

        // Types
        [Browsable(false)]
        public ConnectionTypes SourceType { get; set; }
        [Browsable(false)]
        public ConnectionTypes TargetType { get; set; }

        // Common Properties
        [Browsable(false)]
        public string SourceObject { get; set; }
        [Browsable(false)]
        public string TargetObject { get; set; }
        [Browsable(false)]
        public VeltevikTaskScheduler ServiceSchedule { get; set; }
        [Browsable(false)]
        public VeltevikQuery Query { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "Name")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_Name")]
        public string Name { get; set; }

        /// <summary>
        /// InternalName is shown in the grid under the label keyed "Description".
        /// </summary>
        [LocalizedDisplayName(typeof(DataServiceBase), "Description")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_Desc")]
        public string InternalName { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "Process")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_Process")]
        [Editor(typeof(PropertyGridEditors.ProcessDropDown), typeof(System.Drawing.Design.UITypeEditor))]
        public ProcessChoice Process { get; set; }


        [LocalizedDisplayName(typeof(DataServiceBase), "SupportAdHoc")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_SupportAdHoc")]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool SupportAdHoc { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "AlwaysAdHoc")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_AlwaysAdHoc")]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool AlwaysAdHoc { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "Visible")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_Visible")]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool Visible { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "PermissionGroup")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_PermissionGroup")]
        public string PermissionGroup { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "ServerConstraint")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_ServerConstraint")]
        [Editor(typeof(PropertyGridEditors.ServerDropDown), typeof(System.Drawing.Design.UITypeEditor))]
        public ServerChoice ServerConstraint { get; set; }

        /// <summary>
        /// Read-only in the grid, and nothing in this class sets it.
        /// </summary>
        [LocalizedDisplayName(typeof(DataServiceBase), "IsScheduled")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Common")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_IsScheduled")]
        [ReadOnly(true)]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool IsScheduled { get; set; }
        #endregion

        #region Virtual methods
        public virtual string GetVersion()
        {
            return "";
        }
        /// <summary>
        /// On the base class both run methods throw NotImplementedException, so every runnable
        /// service must override them.
        /// </summary>
        public virtual void RunService()
        {
            throw new NotImplementedException();
        }
        public virtual VeltevikQueryResult RunServiceDirect(VeltevikDataMapping DataMapping, int? MaxCount = null, int? StartIndex = null, string orderBy = null, List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null)
        {
            throw new NotImplementedException();
        }
        #endregion


        /// <summary>
        /// Clones through an XML round trip. The type list names the runtime type of this object
        /// and of its connections, so a derived type can be written and read back as
        /// DataServiceBase. Source and Target are XmlIgnore, so they and their IDs are put back
        /// afterwards; these are the original's connection objects, not copies. Any failure is
        /// rethrown with this service's ToString text and the original as inner exception.
        /// </summary>
        public DataServiceBase Copy()
        {
            try
            {
                List<Type> rootObjects = new List<Type>();
                rootObjects.Add(this.GetType());
                if (this.Source != null)
                    rootObjects.Add(this.Source.GetType());
                if (this.Target != null)
                    rootObjects.Add(this.Target.GetType());

                Type[] rootTypes = new Type[rootObjects.Count];
                rootObjects.CopyTo(rootTypes);
                DataServiceBase ds = VeltevikUtils.DeserializeFromXml<DataServiceBase>(VeltevikUtils.SerializeIntoXml<DataServiceBase>(this, rootTypes), rootTypes);
                ds.Source = this.Source;
                ds.SourceConnectionId = this.SourceConnectionId;
                ds.Target = this.Target;
                ds.TargetConnectionId = this.TargetConnectionId;
                return ds;
            }
            catch (Exception exp)
            {
                throw new Exception("Copy Dataservice: " + this.ToString(), exp);
            }
        }

        #region Public methods
        /// <summary>
        /// Gives "Name (InternalName)", or just the name when InternalName is null or empty. For
        /// Name "Import" and InternalName "daily" the result is "Import (daily)".
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(this.InternalName) ? this.Name.ToVeltevikString() : this.Name.ToVeltevikString() + " (" + this.InternalName.ToVeltevikString() + ")";
        }
        /// <summary>
        /// Validates the schedule, then asks it for the next action date after fromDate. Returns
        /// null when there is no schedule, and also when validation or calculation throws. In that
        /// case OnError receives a localized exception whose inner ScsRemoteException carries only
        /// the original message and inner exception.
        /// </summary>
        public DateTime? GetNextScheduleDate(DateTime fromDate, bool allowDelay = true)
        {
            DateTime? nextActionDate = null;
            if (ServiceSchedule != null)
            {
                try
                {
                    ServiceSchedule.Validate(true);
                    nextActionDate = ServiceSchedule.GetNextActionDate(fromDate, allowDelay);
                }
                catch (Exception exp)
                {
                    OnError(new Exception(GlobalLocalizedStrings.Localize("ERR_NextScheduleDate"), new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(exp.Message, exp.InnerException)));
                }
            }
            return nextActionDate;
        }
        /// <summary>
        /// Same lookup, measured from the current local time.
        /// </summary>
        public DateTime? GetNextScheduleDate(bool allowDelay = true)
        {
            return GetNextScheduleDate(DateTime.Now, allowDelay);
        }
        /// <summary>
        /// Builds a new snapshot from the mapping counts and the stored Status. Example: 10
        /// mappings in total, 2 failed and 5 successful give CountDone 7 and CountRemaining 3.
        /// </summary>
        private VeltevikDataServiceStatus GetStatus()
        {
            VeltevikDataServiceStatus s = new VeltevikDataServiceStatus();
            s.ServiceId = this.ID;
            s.Status = _ServiceStatus.Status;
            s.CountTotal = _AllMappings.Count;
            s.CountFailed = _FailedMappings.Count;
            s.CountSuccessful = _SuccessfulMappings.Count;
            s.CountDone = s.CountFailed + s.CountSuccessful;
            s.CountRemaining = s.CountTotal - s.CountDone;
            return s;
        }
        public VeltevikDataServiceInfo GetServiceInfo()
        {
            return new VeltevikDataServiceInfo(this);
        }
        /// <summary>
        /// Adds the schedule's runtime type to the known types so a derived schedule class can be
        /// written. Members marked XmlIgnore, including Source, Target and the status, are left out
        /// of the result.
        /// </summary>
        public string ToXml()
        {
            List<Type> rootObjects = new List<Type>();
            rootObjects.Add(this.GetType());
            if (this.ServiceSchedule != null)
                rootObjects.Add(ServiceSchedule.GetType());

            Type[] rootTypes = new Type[rootObjects.Count];
            rootObjects.CopyTo(rootTypes);
            return VeltevikUtils.SerializeIntoXml<DataServiceBase>(this, rootTypes);
        }
        /// <summary>
        /// True makes ServiceStatus return live snapshots; false makes it return the last assigned
        /// status. False also makes the three Available getters return null.
        /// </summary>
        public void SetLocalObject(bool Value)
        {
            IsLocalObject = Value;
        }

        /// <summary>
        /// Clears the action and the stored status. Server registrations and event handlers are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            this.ServiceAction = null;
            this.ServiceStatus = null;
        }

        #region Events & Delegates
        [Browsable(false)]
        public event Delegates.VoidDelegate<VeltevikDataServiceStatus> ServiceStatusChanged;
        [Browsable(false)]
        public event Delegates.VoidDelegate<VeltevikMessage> ServiceMessage;
        [Browsable(false)]
        public event Delegates.VoidDelegate<Exception> ServiceError;

        /// <summary>
        /// Sends a fresh snapshot to event subscribers, then passes this object to the remote proxy
        /// and then to the local server. All three steps share one try block, so if one throws, the
        /// later ones are skipped and the exception goes to OnError.
        /// </summary>
        public void OnProgress()
        {
            try
            {
                if (ServiceStatusChanged != null)
                    ServiceStatusChanged(GetStatus());
                if (RemoteServer != null)
                    RemoteServer.ServiceProxy.OnDataServiceStatus(this);
                if (LocalServer != null)
                    LocalServer.OnDataServiceStatus(this);
            }
            catch (Exception exp)
            {
                OnError(exp);
            }
        }
        /// <summary>
        /// Stores the new status first so the snapshot sent by OnProgress already carries it.
        /// </summary>
        public void OnProgress(DataServiceStatusTypes status)
        {
            _ServiceStatus.Status = status;
            OnProgress();
        }
        public void OnMessage(Const.MessageLevels level, string message)
        {
            VeltevikMessage Message = new VeltevikMessage(level, message);
            OnMessage(Message);
        }
        /// <summary>
        /// Stamps the message with this service's ID, the current action's ID when there is one,
        /// and the service name as sender. The same message object then goes to event subscribers,
        /// the remote proxy and the local server, in that order. Unlike OnProgress, exceptions from
        /// these calls are not caught here.
        /// </summary>
        public void OnMessage(VeltevikMessage Message)
        {
            Message.ServiceId = this.ID;
            if (ServiceAction != null)
                Message.ServiceActionId = this.ServiceAction.ID;

            Message.Sender = this.Name;

            if (ServiceMessage != null)
                ServiceMessage(Message);

            if (RemoteServer != null)
                RemoteServer.ServiceProxy.OnDataServiceMessage(this, Message);
            if (LocalServer != null)
                LocalServer.OnDataServiceMessage(this, Message);
        }

        /// <summary>
        /// The third argument is ignored; this forwards to the two-argument overload.
        /// </summary>
        public void OnMessage(Const.MessageLevels level, string message, VeltevikObject dummy)
        {
            OnMessage(level, message);
        }

        /// <summary>
        /// Reports an exception through the same three channels. The ServiceId entry is added to
        /// the exception's Data only when the event has subscribers. The servers receive a new
        /// ScsRemoteException built from the message and inner exception, so the original exception
        /// type and its Data do not reach them.
        /// </summary>
        public void OnError(Exception Exp)
        {
            if (ServiceError != null)
            {
                Exp.Data.Add("ServiceId", this.ID);
                ServiceError(Exp);
            }
            if (RemoteServer != null)
                RemoteServer.ServiceProxy.OnDataServiceError(this, new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(Exp.Message, Exp.InnerException));
            if (LocalServer != null)
                LocalServer.OnDataServiceError(this, new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(Exp.Message, Exp.InnerException));
        }
        #endregion
        #endregion Public methods

        #region IVeltevikDynamicParamsObject Members

        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        /// <summary>
        /// Finds a parameter by exact, case-sensitive name and returns its value as text; a null
        /// list or unknown name gives an empty string. SetParam and RemoveParam match names
        /// ignoring case. So an entry stored as "Limit" is overwritten by SetParam("limit", ...)
        /// but not found by GetParam("limit").
        /// </summary>
        public string GetParam(string Name)
        {
            if (_Params == null)
                return "";
            VeltevikParam Param = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (Param != null)
                return Param.Value.ToVeltevikString();

            return "";
        }

        /// <summary>
        /// Casts the stored value directly when its runtime type is T, or the underlying type of a
        /// nullable T. Otherwise it converts with Convert.ChangeType to that underlying type.
        /// Example: a stored string "5" read as int? becomes the int 5, then the nullable result. A
        /// missing entry or null value returns defaultValue; a failed conversion throws a localized
        /// message with the conversion error inside.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (_Params == null)
                return defaultValue;
            VeltevikParam Param = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (Param != null && Param.Value != null)
                if (Param.Value.GetType() == typeof(T) || Param.Value.GetType() == Nullable.GetUnderlyingType(typeof(T)))
                    return (T)Param.Value;
                else
                    try
                    {
                        return (T)Convert.ChangeType(Param.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"), Param.Value, Param.Value.GetType(), typeof(T)), exp);
                    }
            else
                return defaultValue;
        }

        /// <summary>
        /// Adds a parameter or overwrites the value of the first entry whose name matches ignoring
        /// case. An overwrite keeps the existing entry's name spelling, and a null list is created
        /// first.
        /// </summary>
        public void SetParam(string Name, string Value)
        {
            if (_Params == null)
                _Params = new List<VeltevikParam>();
            VeltevikParam existingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (existingParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
                existingParam.Value = Value;
        }

        /// <summary>
        /// Same as the string overload, but the value keeps its own type, so GetParam&lt;T&gt; can
        /// later cast it without conversion.
        /// </summary>
        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null)
                _Params = new List<VeltevikParam>();
            VeltevikParam existingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (existingParam == null)
                _Params.Add(new VeltevikParam(Name, Value));
            else
            {
                existingParam.Value = Value;
            }
        }

        /// <summary>
        /// Converts the text to T and stores it. If conversion fails, defaultValue is stored
        /// instead, and if that fails too, the raw text. Example: "abc" with T int stores 0. The
        /// conversion targets typeof(T) as given, not its underlying type as GetParam&lt;T&gt;
        /// does.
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
        /// Removes only the first entry whose name matches ignoring case; a null list or unknown
        /// name does nothing.
        /// </summary>
        public void RemoveParam(string Name)
        {
            if (_Params != null)
            {
                VeltevikParam existingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
                if (existingParam != null)
                    _Params.Remove(existingParam);
            }
        }

        /// <summary>
        /// These overloads use the enum member's name as the parameter name, so they read and write
        /// the same entries as the string overloads.
        /// </summary>
        public string GetParam(DefaultParamNames ParamName)
        {
            return this.GetParam(ParamName.ToString());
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
            this.SetParam<T>(ParamName.ToString(), Value, defaultValue);
        }

        public void RemoveParam(DefaultParamNames ParamName)
        {
            this.RemoveParam(ParamName.ToString());
        }
        #endregion

        #region IVeltevikConfigurable<DataServiceBase> Members

        /// <summary>
        /// Localized adapter label; derived services can override it.
        /// </summary>
        public virtual string AdapterName
        {
            get { return GetLocalizedString("DefaultAdapterName"); }
        }

        [LocalizedDisplayName(typeof(DataServiceBase), "ErrorAction")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Execution")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_ErrorAction")]
        [TypeConverter(typeof(PropertyGridEditors.EnumTypeConverter))]
        public ServiceErrorActions ErrorAction { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "ErrorAddress")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Execution")]
        public string ErrorAddress { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "SaveToCRM")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Execution")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_SaveToCRM")]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool SaveToCRM { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "DisplayMode")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Execution")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_DisplayMode")]
        [TypeConverter(typeof(PropertyGridEditors.EnumTypeConverter))]
        public DisplayModes DisplayMode { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "SupportExport")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Execution")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_SupportExport")]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool SupportExport { get; set; }

        [LocalizedDisplayName(typeof(DataServiceBase), "SendAsExport")]
        [LocalizedCategory(typeof(DataServiceBase), "CAT_Execution")]
        [LocalizedDescription(typeof(DataServiceBase), "DESC_SendAsExport")]
        [TypeConverter(typeof(PropertyGridEditors.YesNoTypeConverter))]
        public bool SendAsExport { get; set; }

        /// <summary>
        /// Choice list for the process editor. On a local object it must be assigned from outside
        /// before it is read, or the getter throws. On a non-local object the getter returns null
        /// whatever was assigned. The two list properties below follow the same rule.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<ProcessBase> AvailableProcesses
        {
            get
            {
                if (!IsLocalObject)
                    return null;

                if (_AvailableProcesses == null)
                    throw new Exception("You must give the available processes externally.");
                return _AvailableProcesses;
            }
            set { _AvailableProcesses = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public DataServiceChoice DrillService { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public List<DataServiceBase> AvailableDataServices
        {
            get
            {
                if (!IsLocalObject)
                    return null;

                if (_AvailableDataServices == null)
                    throw new Exception("You must give the available services externally.");
                return _AvailableDataServices;
            }
            set { _AvailableDataServices = value; }
        }

        [Browsable(false)]
        [XmlIgnore]
        public List<GarriVioInfo> AvailableServers
        {
            get
            {
                if (!IsLocalObject)
                    return null;

                if (_AvailableServers == null)
                    throw new Exception("You must give the available servers externally.");
                return _AvailableServers;
            }
            set { _AvailableServers = value; }
        }

        /// <summary>
        /// Server used by derived services: the local server when registered, otherwise the remote
        /// proxy when it exists, otherwise null.
        /// </summary>
        [XmlIgnore]
        protected IGarriVio Server
        {
            get
            {
                if (LocalServer != null)
                    return LocalServer;
                else if (RemoteServer != null && RemoteServer.ServiceProxy != null)
                    return RemoteServer.ServiceProxy;
                else
                    return null;
            }
        }

        /// <summary>
        /// Creates an Scs client for a TCP endpoint at the given address and port, the loopback
        /// address by default. It connects at once, so a failed connection throws from here, and
        /// the previous RemoteServer reference is replaced.
        /// </summary>
        public void RegisterRemoteServer(int Port, string IpAddress = "127.0.0.1")
        {
            RemoteServer = Hik.Communication.ScsServices.Client.ScsServiceClientBuilder.CreateClient<IGarriVio>(new Hik.Communication.Scs.Communication.EndPoints.Tcp.ScsTcpEndPoint(IpAddress, Port), null);
            RemoteServer.Connect();
        }
        /// <summary>
        /// Disconnects and drops the remote client; with none registered it does nothing.
        /// </summary>
        public void UnregisterRemoteServer()
        {
            if (this.RemoteServer != null)
            {
                RemoteServer.Disconnect();
                RemoteServer = null;
            }
        }
        public void RegisterLocalServer(IGarriVio server)
        {
            this.LocalServer = server;
        }
        public void UnregisterLocalServer()
        {
            this.LocalServer = null;
        }
        protected bool CancellationPending { get { return _CancellationPending; } }
        /// <summary>
        /// Only raises the flag; a run stops only where derived code checks CancellationPending.
        /// </summary>
        public void Cancel()
        {
            _CancellationPending = true;
        }
        public bool GetCancellationPending()
        {
            return _CancellationPending;
        }

        public virtual List<IVeltevikConfigControl<DataServiceBase>> GetAllConfigControls()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves grid labels and descriptions. Two keys give the same result in every culture.
        /// For other keys, a current culture name starting with "de" selects the German texts and
        /// any other culture the English ones. Keys missing from the chosen switch fall back to
        /// GlobalLocalizedStrings.Localize. The leading numbers keep labels in the listed order
        /// wherever names are sorted alphabetically.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            switch (Key)
            {
                case "AdapterName":
                    return "4. Adaptername";
                case "CAT_Additional":
                    return GlobalLocalizedStrings.Localize("CAT_Additional");

            }
            // The check uses CurrentCulture, not CurrentUICulture, so the formatting culture
            // decides the language.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
                switch (Key)
                {
                    case "CAT_Execution":
                        return "2. Ausführungsoptionen";
                    case "Name":
                        return "1. Anzeigename";
                    case "DESC_Name":
                        return "Verwenden Sie diesen Namen zur Anzeige in Menüs, Protokollen und Endsystemen. Kann im CRM mit der Beschriftungsgruppe 'VeltevikServiceNames' übersetzt werden.";
                    case "Description":
                        return "2. Beschreibung";
                    case "DESC_Desc":
                        return "Verwenden Sie diesen Namen für eine interne Beschreibung des Datendienstes.";
                    case "Process":
                        return "3. Prozess";
                    case "DESC_Process":
                        return "Wählen Sie hier den Prozess, der die Quelle und die Datengruppen durch die vorhandenen Abbildungen definiert.";
                    case "SupportAdHoc":
                        return "4. Direkte Ausführung unterstützt";
                    case "DESC_SupportAdHoc":
                        return "Bei direkter Ausführung wird die Zeitsteuerung umgangen und die Ergebnisse der Abfrage für eine Datenabbildung direkt zurückgeliefert.";
                    case "AlwaysAdHoc":
                        return "5. Dienst immer direkt ausführen";
                    case "DESC_AlwaysAdHoc":
                        return "Mit dieser Einstellung werden Abfragen immer an das Endsystem gestellt, auch wenn es eine Zwischenspeicherung gibt.";
                    case "Visible":
                        return "6. Im Endsystem sichtbar";
                    case "DESC_Visible":
                        return "Hiermit schalten Sie die Sichtbarkeit dieses Dienstes im Endsystem ab.";
                    case "PermissionGroup":
                        return "7. Berechtigungsgruppe";
                    case "DESC_PermissionGroup":
                        return "Diese Zeichenkette muss einem Beschriftungscode für Datendienstberechtigungen am Benutzer im CRM entsprechen, damit dieser Dienst aufgerufen werden kann.";
                    case "ServerConstraint":
                        return "8. GarriVio-Einschränkung";
                    case "DESC_ServerConstraint":
                        return "Wählen Sie hier einen GarriVio aus, wo dieser Datendienst ausschließlich ausgeführt werden darf. Ohne diese Einschränkung wird der Dienst auf dem nächsten freien Server ausgeführt.";
                    case "IsScheduled":
                        return "9. Zeitsteuerung wurde aktiviert";
                    case "DESC_IsScheduled":
                        return "Dieser Wert wird durch den Administrator beim Aktivieren der Zeitsteuerung gesetzt. Er wird nicht durch die Warteschlange beeinflusst, sondern dient der Information und der Reaktivierung.";
                    case "ErrorAction":
                        return "1. Verhalten bei Fehlern";
                    case "DESC_ErrorAction":
                        return "Geben Sie an, wie der Prozess im Falle eines Fehlers reagieren soll.";
                    case "ErrorAddress":
                        return "2. Abweichende E-Mail Adresse";
                    case "SaveToCRM":
                        return "3. Im CRM speichern";
                    case "DESC_SaveToCRM":
                        return "Die Resultate werden direkt im CRM gespeichert. Dadurch können diese auch in Berichten verwendet, jedoch entsteht damit auch eine höhere Systemlast für das CRM. Mit dieser Option ist eine direkte Ausführung nicht mehr möglich.";
                    case "DisplayMode":
                        return "4. Ausgabemodus";
                    case "DESC_DisplayMode":
                        return "Geben Sie an, wie die Resultate ausgegeben werden sollen. Nur Fokus 1.0";
                    case "SupportExport":
                        return "5. Export im Endsystem unterstützt";
                    case "DESC_SupportExport":
                        return "Hiermit schalten Sie die Export-Funktion dieses Dienstes im Endsystem ab.";
                    case "SendAsExport":
                        return "6. Ergebnis als Export versenden";
                    case "DESC_SendAsExport":
                        return "Hiermit wird bei Ausführung des Datendienstes das Ergebnis als Excel-Export an die unter 2.2 angegebene Emailadresse versendet. Eine Speicherung im VELTEVIK oder CRM findet nicht statt. Die Abfrage wird ohne Datenabbildung ausgeführt, wodurch Platzhalter wie 'SourceId' nicht gesetzt werden.";
                    case "DefaultAdapterName":
                        return "Vorlage für Dienstadapter";
                    case "DisableLocalData":
                        return "Lokale Daten deaktivieren.";
                    default:
                        return GlobalLocalizedStrings.Localize(Key);
                }
            switch (Key)
            {
                case "CAT_Execution":
                    return "2. Execution options";
                case "Name":
                    return "1. Displayname";
                case "DESC_Name":
                    return "Used for menus and logs. Translatable in CRM with Caption family VeltevikServiceNames.";
                case "Description":
                    return "2. Description";
                case "DESC_Desc":
                    return "Used internal only.";
                case "Process":
                    return "3. Process";
                case "DESC_Process":
                    return "Select here the process that defines the source and the data groups through the existing mappings.";
                case "SupportAdHoc":
                    return "4. Direct execution supported";
                case "DESC_SupportAdHoc":
                    return "In the case of direct execution, the timing is bypassed and the results of the query are returned directly to a data map.";
                case "AlwaysAdHoc":
                    return "5. Always run service directly";
                case "DESC_AlwaysAdHoc":
                    return "With this setting, queries are always made to the end system, even if there is a caching.";
                case "Visible":
                    return "6. Visible in the end system";
                case "DESC_Visible":
                    return "This switches off the visibility of this service in the end system.";
                case "PermissionGroup":
                    return "7. Rights group";
                case "DESC_PermissionGroup":
                    return "This string must match a caption code for data service permissions to users in CRM for this service to be invoked.";
                case "ServerConstraint":
                    return "8. GarriVio restriction";
                case "DESC_ServerConstraint":
                    return "Select here a GarriVio, where this data service may only be executed. Without this restriction, the service will run on the next free server.";
                case "IsScheduled":
                    return "9. Time control has been activated";
                case "DESC_IsScheduled":
                    return "This value is set by the administrator when activating the timer. It is not affected by the queue, but is for information and reactivation.";
                case "ErrorAction":
                    return "1. Behavior in case of errors";
                case "DESC_ErrorAction":
                    return "Indicate how the process should respond in the event of a failure.";
                case "ErrorAddress":
                    return "2. Different e-mail address";
                case "SaveToCRM":
                    return "3. Save in CRM";
                case "DESC_SaveToCRM":
                    return "The results are stored directly in the CRM. As a result, they can also be used in reports, but this also results in a higher system load for CRM. With this option a direct execution is no longer possible.";
                case "DisplayMode":
                    return "4. Output mode";
                case "DESC_DisplayMode":
                    return "Indicate how the results are to be output. Only Focus 1.0";
                case "SupportExport":
                    return "5. Export supported in the end system";
                case "DESC_SupportExport":
                    return "This switches off the export function of this service in the end system.";
                case "SendAsExport":
                    return "6. Send result as export";
                case "DESC_SendAsExport":
                    return "When exporting the data service, the result is sent as an Excel export to the email address specified under 2.2. Storage in VELTEVIK or CRM does not take place. The query is executed without data mapping, which does not set wildcards such as 'SourceId'.";
                case "DefaultAdapterName":
                    return "Template of Services";
                case "DisableLocalData":
                    return "Disable local data.";
                default:
                    return GlobalLocalizedStrings.Localize(Key);
            }
        }
        #endregion
    }
}
