/*
 * Keeps the program's server-wide settings in one list of name/value parameters, saves that list
 * to config.xml under the machine-wide application data folder, and answers lookups for plugin
 * types loaded from folders next to it. Most properties are thin typed views over GetParam and
 * SetParam. A value that was never set is not stored, and its getter returns a default written in
 * the getter. LoadConfig must run before the properties reflect the file: it rebuilds the list,
 * applies the server log level to the database wrapper and makes sure a ServerGuid exists. Save
 * writes the list back with a one-step backup and applies the logging switch again. The class also
 * sends mail through the stored SMTP settings and supplies German or English labels for the
 * property grid that edits the shared Instance.
 */
using System.ComponentModel;
using System.Diagnostics;
using VELTEVIK.Types.Interfaces;
using System.Net.Mail;
using System.Windows.Forms.Design;
using VELTEVIK.Types.DataConversion;
using System.Windows.Forms;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using VELTEVIK.DataConversion;
using VELTEVIK.Types;
using VELTEVIK.DataConversion.Operations;
using System.Xml.Serialization;
using ClosedXML.Excel;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;
using VELTEVIK.Common.Controls;
using System.CodeDom;
using VELTEVIK.Types.PropertyGridEditors;

namespace VELTEVIK.Common
{
    /// <summary>
    /// Holds all server-wide settings as name/value entries in Params. Almost every property reads
    /// and writes through GetParam/SetParam and is marked XmlIgnore, so only the Params list is
    /// persisted. The paths, OperationTypes and RunOnServer are not saved at all.
    /// </summary>
    [Serializable]
    public class VeltevikGlobalConfig : IVeltevikConfigurable<VeltevikGlobalConfig>, IVeltevikDynamicParamsObject
    {
        /// <summary>
        /// Backing field of the Instance property. It starts null, is assigned only by the Instance
        /// getter and is never reset, so every later read of Instance returns the same object.
        /// </summary>
        private static VeltevikGlobalConfig instance;

        /// <summary>
        /// Cache for OperationTypes. It stays null until the getter first runs. Assigning null
        /// through the setter makes the next read build the nineteen built-in operations again.
        /// </summary>
        private List<OperationBase> _OperationTypes;
        /// <summary>
        /// Holds whatever the last read of ConnectionTypes loaded. The getter overwrites it on
        /// every read, so a list given to the setter is replaced as soon as anyone reads the
        /// property.
        /// </summary>
        private List<ConnectionBase> _ConnectionTypes;
        /// <summary>
        /// Same role for ProcessTypes. It is refreshed from the process plugin folder on each read,
        /// so it never acts as a lasting cache.
        /// </summary>
        private List<ProcessBase> _ProcessTypes;
        /// <summary>
        /// Same role for WebServiceTypes, overwritten by each read of that property.
        /// </summary>
        private List<WebServiceBase> _WebServiceTypes;
        /// <summary>
        /// Same role for DataServiceTypes, overwritten by each read of that property.
        /// </summary>
        private List<DataServiceBase> _DataServiceTypes;


        #region "Business Methods"

        #region "Single Values"

        /// <summary>
        /// All five folders sit under CommonApplicationData, which is shared by all users of the
        /// machine.
        /// </summary>
        private string _FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VELTEVIK\\config\\";
        /// <summary>
        /// Folder of the process plugins. Like the other paths it is never written to config.xml,
        /// so each new instance starts from this default.
        /// </summary>
        private string _ProcessPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VELTEVIK\\processes\\";
        /// <summary>
        /// Folder scanned for connection plugins each time ConnectionTypes is read.
        /// </summary>
        private string _ConnectionPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VELTEVIK\\connections\\";
        /// <summary>
        /// Folder scanned for web service plugins each time WebServiceTypes is read.
        /// </summary>
        private string _WebServicePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VELTEVIK\\webservices\\";
        /// <summary>
        /// Folder handed to the database wrapper as its log path whenever LogLevelServer is Debug
        /// during LoadConfig or Save.
        /// </summary>
        private string _LogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VELTEVIK\\logs\\";

        /// <summary>
        /// Shown read-only in the property grid, but the public setter still changes where
        /// LoadConfig and Save read and write, because both use the backing field directly and not
        /// this getter.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Additional")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "FilePath")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string FilePath
        {
            // Every read creates the folder if it is missing, so callers can use the path at once.
            get
            {
                // CreateDirectory also creates every missing parent folder, so on a machine
                // without any of the program's folders the first read creates the whole chain.
                if (!Directory.Exists(_FilePath))
                {
                    Directory.CreateDirectory(_FilePath);
                }
                return _FilePath;
            }
            // Setting a new path does not create it. The folder appears only on the next read of
            // the getter.
            set { _FilePath = value; }
        }


        /// <summary>
        /// Same create-on-read pattern as FilePath. GetProcessTypes reads this getter, so the
        /// plugin loader is always handed a folder that exists.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Additional")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "ProcessPath")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string ProcessPath
        {
            get
            {
                if (!Directory.Exists(_ProcessPath))
                {
                    Directory.CreateDirectory(_ProcessPath);
                }
                return _ProcessPath;
            }
            set { _ProcessPath = value; }
        }

        /// <summary>
        /// Read by GetConnectionTypes, so every read of ConnectionTypes also runs this existence
        /// check before the plugin scan.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Additional")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "ConnectionPath")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string ConnectionPath
        {
            get
            {
                if (!Directory.Exists(_ConnectionPath))
                {
                    Directory.CreateDirectory(_ConnectionPath);
                }
                return _ConnectionPath;
            }
            set { _ConnectionPath = value; }
        }

        /// <summary>
        /// Read by GetWebServiceTypes, so the folder exists after the first web service scan even
        /// when no plugin was ever installed.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Additional")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "WebServicePath")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string WebServicePath
        {
            get
            {
                if (!Directory.Exists(_WebServicePath))
                {
                    Directory.CreateDirectory(_WebServicePath);
                }
                return _WebServicePath;
            }
            set { _WebServicePath = value; }
        }

        /// <summary>
        /// LoadConfig and Save read this getter only when logging is switched on, so setting
        /// LogLevelServer to Debug creates the log folder on the next load or save.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Additional")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LogPath")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string LogPath
        {
            get
            {
                if (!Directory.Exists(_LogPath))
                {
                    Directory.CreateDirectory(_LogPath);
                }
                return _LogPath;
            }
            set { _LogPath = value; }
        }

        /// <summary>
        /// Created lazily on first access and never replaced. The constructor is public, so other
        /// instances can exist, and none of them loads config.xml until LoadConfig is called.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public static VeltevikGlobalConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    // The parameterless constructor runs here, so the new object has an empty
                    // parameter list until someone calls LoadConfig on it.
                    instance = new VeltevikGlobalConfig();
                }
                return instance;
            }
        }

        /// <summary>
        /// DialogInfo is resolved once here, so it uses the culture current at construction time
        /// and does not follow a later culture change.
        /// </summary>
        public VeltevikGlobalConfig()
        {
            // DialogInfo is an auto-property with a public setter, so a caller can still replace
            // this text after construction.
            DialogInfo = GetLocalizedString("DialogInfo");
        }

        /// <summary>
        /// When false, Save writes no file.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool RunOnServer = true;

        /// <summary>
        /// Rebuilds the parameter list from config.xml and applies the server log level to the
        /// database wrapper. If the file is missing, it is first copied from the other
        /// CommonApplicationData config folder or written with defaults. A first load also creates
        /// and saves a ServerGuid.
        /// </summary>
        public void LoadConfig()
        {
            // The load runs in three stages, each depending on the one before: make sure the
            // config folder exists (with a one-time copy), make sure config.xml exists, then parse
            // it.
            if (!Directory.Exists(_FilePath))
            {
                Directory.CreateDirectory(_FilePath);
                // The folder check uses _FilePath directly, not the FilePath getter, so the copy
                // is tried only when the folder did not exist yet. The copy does not overwrite,
                // hence the second File.Exists.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Peltafen GmbH\\VELTEVIK\\config\\config.xml") && !File.Exists(_FilePath + "config.xml"))
                {
                    // The copied file becomes the starting config.xml. Later loads read only the
                    // local copy, so edits made to the source file after this point are not picked
                    // up.
                    File.Copy(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Peltafen GmbH\\VELTEVIK\\config\\config.xml", _FilePath + "config.xml");
                }
            }

            // This second check covers a folder that already exists but has no config.xml in it,
            // for example after the file was deleted by hand.
            if (!File.Exists(_FilePath + "config.xml"))
            {
                // The same copy source is tried first, so a missing local file is restored from it
                // before any defaults are written.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Peltafen GmbH\\VELTEVIK\\config\\config.xml") && !File.Exists(_FilePath + "config.xml"))
                {
                    // File.Copy without the overwrite flag. The target was just found missing, so
                    // the copy cannot collide with an existing file here.
                    File.Copy(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Peltafen GmbH\\VELTEVIK\\config\\config.xml", _FilePath + "config.xml");
                }
                else
                {
                    // Save writes only when RunOnServer is true. With RunOnServer false, nothing
                    // is created here, and the Load below needs the file to exist already.
                    Save();
                }
            }
            // Reading and parsing happen before _Params is cleared. A malformed file therefore
            // throws here and leaves the previously loaded parameters in place.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(_FilePath + "config.xml"));
            // Start empty so that no parameter set before the load survives it. Values not in the
            // file fall back to each getter's default.
            _Params = new List<VeltevikParam>();
            // Deserializes the whole document into a throwaway VeltevikGlobalConfig and keeps only its
            // Params. The other settings live inside Params.
            List<VeltevikParam> autoIDs = VeltevikUtils.DeserializeFromXml<VeltevikGlobalConfig>(doc.DocumentElement.OuterXml).Params;

            // If the deserialized object brings no parameter list, _Params stays empty and every
            // typed getter falls back to the default written in it.
            if (autoIDs != null)
            {
                foreach (var Param in autoIDs)
                {
                    // Names are compared ignoring case and the first entry wins. A file holding
                    // both "SmtpPort" and "smtpport" keeps only the earlier one.
                    if (_Params.Find(p => p.Name.ToLower() == Param.Name.ToLower()) == null)
                    {
                        // Entries keep the order they had in the file, and Save later writes them
                        // back in that same order.
                        _Params.Add(Param);
                    }
                }
            }

            // This must run after _Params is filled, because LogLevelServer reads from it.
            if (LogLevelServer == VELTEVIK.Types.Const.MessageLevels.Debug)
            {
                // Both settings live on VeltevikDatabaseWrapper.Instance, so they affect every
                // caller that logs through that wrapper in this process, not only this config
                // object.
                VeltevikDatabaseWrapper.Instance.WriteLog = true;
                VeltevikDatabaseWrapper.Instance.LogPath = LogPath;
            }
            else
            {
                // Only the flag is cleared. The wrapper's LogPath keeps whatever value it had
                // before.
                VeltevikDatabaseWrapper.Instance.WriteLog = false;
            }
            // The ID is generated once and persisted at once, so later loads reuse it. Save writes
            // only when RunOnServer is true.
            if (string.IsNullOrEmpty(ServerGuid))
            {
                // Guid.ToString() with no format gives the 36-character hyphenated form, which the
                // read-only Server ID row then shows.
                ServerGuid = Guid.NewGuid().ToString();
                // This Save also runs the logging switch again. With RunOnServer false the new ID
                // stays in memory only, so the next load finds no stored ID and generates another
                // one.
                Save();
            }
        }

        /// <summary>
        /// Writes the current parameters to config.xml, keeping the previous file as
        /// backup_config.xml. The logging switch is applied even when RunOnServer is false and
        /// nothing is written.
        /// </summary>
        public void Save()
        {
            // RunOnServer gates only the file work. The logging switch below runs in both cases,
            // so an instance with RunOnServer false still updates the database wrapper.
            if (RunOnServer)
            {
                // Uses the backing field rather than FilePath, like LoadConfig, so a path assigned
                // through the setter is used here as well.
                if (!Directory.Exists(_FilePath))
                {
                    Directory.CreateDirectory(_FilePath);
                }
                XmlDocument doc = new XmlDocument();
                // Serializing before touching any file means a serialization exception leaves both
                // config.xml and the backup as they were.
                doc.LoadXml(VeltevikUtils.SerializeIntoXml<VeltevikGlobalConfig>(this));
                // On the very first save there is no config.xml yet, so no backup is made. From
                // the second save on, backup_config.xml holds the version from one save back.
                if (File.Exists(_FilePath + "config.xml"))
                {
                    if (File.Exists(_FilePath + "backup_config.xml"))
                    {
                        // File.Copy without the overwrite flag throws if the target exists, so the
                        // old backup is deleted first.
                        File.Delete(_FilePath + "backup_config.xml");
                    }
                    // The backup is taken before the overwrite, so it always holds the file as it
                    // was before this Save.
                    File.Copy(_FilePath + "config.xml", _FilePath + "backup_config.xml");
                }
                // XmlDocument.Save replaces config.xml. If this write fails, the backup copied
                // just before still holds the previous settings.
                doc.Save(_FilePath + "config.xml");
            }
            // Same switch as in LoadConfig, so a LogLevelServer changed in the grid takes effect
            // when it is saved, without a reload.
            if (LogLevelServer == VELTEVIK.Types.Const.MessageLevels.Debug)
            {
                VeltevikDatabaseWrapper.Instance.WriteLog = true;
                VeltevikDatabaseWrapper.Instance.LogPath = LogPath;
            }
            else
            {
                VeltevikDatabaseWrapper.Instance.WriteLog = false;
            }
        }
        #endregion

        #region "Operation Types"

        /// <summary>
        /// Built once on first read and then cached. This is a fixed list of built-in operations,
        /// not loaded from a plugin folder. The setter replaces the whole list, and null makes the
        /// next read rebuild it.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<OperationBase> OperationTypes
        {
            get
            {
                // Built on the first read after construction, or after the setter stored null.
                if (_OperationTypes == null)
                {
                    _OperationTypes = new List<OperationBase>();
                    // The order of these nineteen adds is the order in which callers see the
                    // operations. Each entry is a single prototype instance.
                    _OperationTypes.Add(new ChangeEncodingOperation());
                    _OperationTypes.Add(new CopyOperation());
                    _OperationTypes.Add(new FieldDecisionOperation());
                    _OperationTypes.Add(new FromOADateOperation());
                    _OperationTypes.Add(new MappingOperation());
                    _OperationTypes.Add(new MergeOperation());
                    _OperationTypes.Add(new ParameterOperation());
                    _OperationTypes.Add(new ParsingOperation());
                    _OperationTypes.Add(new PatternOperation());
                    _OperationTypes.Add(new RegExOperation());
                    _OperationTypes.Add(new ReplaceOperation());
                    _OperationTypes.Add(new RtfExtractOperation());
                    _OperationTypes.Add(new SplitNameOperation());
                    _OperationTypes.Add(new SplitPhoneOperation());
                    _OperationTypes.Add(new TrimOperation());
                    _OperationTypes.Add(new UpperLowerCaseOperation());
                    _OperationTypes.Add(new GetDataOperation());
                    _OperationTypes.Add(new CaptionCodeOperation());
                    _OperationTypes.Add(new CSScriptOperation());
                }
                // The same list object is returned every time, so a caller that adds or removes
                // items changes what every later caller sees.
                return _OperationTypes;
            }
            // A list assigned here is returned as it is by later reads, and no built-in items are
            // added to it.
            set { _OperationTypes = value; }
        }

        #endregion

        #region "Connection Types"
        /// <summary>
        /// Unlike OperationTypes, this list is never cached. Each read calls the plugin loader
        /// again and returns the new list it produces.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<ConnectionBase> ConnectionTypes
        {
            // Every read reloads the plugins from ConnectionPath, so callers looping over it
            // rescan the folder each time.
            get
            {
                _ConnectionTypes = GetConnectionTypes();

                return _ConnectionTypes;
            }
            // The value set here is lost on the next read, because the getter overwrites the field
            // before returning it.
            set { _ConnectionTypes = value; }
        }


        /// <summary>
        /// Each call produces a new list from the loader. The ConnectionPath getter creates the
        /// folder first if it does not exist.
        /// </summary>
        public List<ConnectionBase> GetConnectionTypes()
        {
            return VeltevikPluginLoader<ConnectionBase>.LoadPlugins(ConnectionPath);
        }

        /// <summary>
        /// The list entries serve only as prototypes. A fresh instance of the matched type is
        /// returned, created through its parameterless constructor. InternalName must match
        /// exactly, and null is returned if nothing matches.
        /// </summary>
        public ConnectionBase GetConnectionByInternalName(string Name)
        {
            // foreach evaluates ConnectionTypes once, so one lookup costs one folder scan, however
            // many entries the list has.
            foreach (ConnectionBase connection in ConnectionTypes)
            {
                if (connection.InternalName == Name)
                {
                    // Activator.CreateInstance needs a public parameterless constructor. A plugin
                    // type without one makes this call throw instead of returning null.
                    return (ConnectionBase)Activator.CreateInstance(connection.GetType());
                }
            }
            // Also reached when the folder holds no connection plugins, since the loop then does
            // not run at all.
            return null;
        }

        /// <summary>
        /// Compares the full type name, including the namespace, ignoring case. typeName must not
        /// be null, because ToLower is called on it.
        /// </summary>
        public ConnectionBase GetConnectionByType(string typeName)
        {
            foreach (ConnectionBase connection in ConnectionTypes)
            {
                // Example: typeName "my.app.fileconnection" matches a type named
                // My.App.FileConnection, but a bare class name without its namespace matches
                // nothing.
                if (connection.GetType().ToString().ToLower() == typeName.ToLower())
                {
                    return (ConnectionBase)Activator.CreateInstance(connection.GetType());
                }
            }
            return null;
        }
        #endregion

        #region "Process Types"
        /// <summary>
        /// Rebuilt from the process plugin folder on every read, the same way as ConnectionTypes.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<ProcessBase> ProcessTypes
        {
            // Reloads the plugins from ProcessPath on every read.
            get
            {
                _ProcessTypes = GetProcessTypes();

                return _ProcessTypes;
            }
            // Like the other plugin lists, a value set here lasts only until the next read.
            set { _ProcessTypes = value; }
        }


        /// <summary>
        /// Returns a new list from the loader on each call. The ProcessPath getter creates the
        /// folder first.
        /// </summary>
        public List<ProcessBase> GetProcessTypes()
        {
            return VeltevikPluginLoader<ProcessBase>.LoadPlugins(ProcessPath);
        }

        /// <summary>
        /// Returns a new instance of the first type whose InternalName matches exactly, or null.
        /// </summary>
        public ProcessBase GetProcessByInternalName(string Name)
        {
            // One folder scan per lookup, because foreach reads ProcessTypes once.
            foreach (ProcessBase process in ProcessTypes)
            {
                if (process.InternalName == Name)
                {
                    // A new object is returned each time, so callers never share the prototype
                    // held in the scanned list.
                    return (ProcessBase)Activator.CreateInstance(process.GetType());
                }
            }
            return null;
        }

        /// <summary>
        /// Full type name compared ignoring case. typeName must not be null.
        /// </summary>
        public ProcessBase GetProcessByType(string typeName)
        {
            foreach (ProcessBase process in ProcessTypes)
            {
                // Example: "a.b.myprocess" finds a type named A.B.MyProcess, but "MyProcess" alone
                // finds nothing.
                if (process.GetType().ToString().ToLower() == typeName.ToLower())
                {
                    return (ProcessBase)Activator.CreateInstance(process.GetType());
                }
            }
            return null;
        }
        #endregion

        #region "Webservice Types"
        /// <summary>
        /// For web service plugins only the list is offered. There are no lookup methods by name or
        /// type for them.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<WebServiceBase> WebServiceTypes
        {
            // Reloads the plugins from WebServicePath on every read.
            get
            {
                _WebServiceTypes = GetWebServiceTypes();

                return _WebServiceTypes;
            }
            set { _WebServiceTypes = value; }
        }


        /// <summary>
        /// Each call builds a new list from the web service plugin folder, which the getter creates
        /// if it is missing.
        /// </summary>
        public List<WebServiceBase> GetWebServiceTypes()
        {
            return VeltevikPluginLoader<WebServiceBase>.LoadPlugins(WebServicePath);
        }
        #endregion

        #region "Dataservice Types"
        /// <summary>
        /// Same refresh-on-read behaviour as the other plugin lists. A value given to the setter is
        /// replaced on the next read.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public List<DataServiceBase> DataServiceTypes
        {
            // Reloads the plugins on every read, like the other plugin lists.
            get
            {
                _DataServiceTypes = GetDataServiceTypes();

                return _DataServiceTypes;
            }
            set { _DataServiceTypes = value; }
        }


        /// <summary>
        /// Each call returns a fresh list from the plugin loader, typed as DataServiceBase.
        /// </summary>
        public List<DataServiceBase> GetDataServiceTypes()
        {
            return VeltevikPluginLoader<DataServiceBase>.LoadPlugins(ProcessPath);
        }

        /// <summary>
        /// Returns a new instance of the first type whose InternalName matches exactly, or null.
        /// </summary>
        public DataServiceBase GetDataServiceByInternalName(string Name)
        {
            // One plugin scan per lookup. When two plugins share an InternalName, the first one in
            // the loaded list wins.
            foreach (DataServiceBase process in DataServiceTypes)
            {
                if (process.InternalName == Name)
                {
                    // Needs a public parameterless constructor on the plugin type, otherwise this
                    // call throws.
                    return (DataServiceBase)Activator.CreateInstance(process.GetType());
                }
            }
            return null;
        }

        /// <summary>
        /// Full type name compared ignoring case. typeName must not be null.
        /// </summary>
        public DataServiceBase GetDataServiceByType(string typeName)
        {
            foreach (DataServiceBase process in DataServiceTypes)
            {
                // Same full-name, case-insensitive comparison as the connection and process
                // lookups.
                if (process.GetType().ToString().ToLower() == typeName.ToLower())
                {
                    return (DataServiceBase)Activator.CreateInstance(process.GetType());
                }
            }
            return null;
        }
        #endregion
        #endregion

        #region "Internal Parameter"
        /// <summary>
        /// Hidden from the grid but still saved, because it is stored in Params like the visible
        /// settings.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string RegisterLicence
        {
            get { return GetParam<string>("RegisterLicence", ""); }
            set { SetParam("RegisterLicence", value); }
        }
        /// <summary>
        /// Gates the licence rows. While this is false, LicencedConnections and LicenceType return
        /// an empty string instead of querying the licence component.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool FirstInitDone
        {
            get { return GetParam<bool>("FirstInitDone", false); }
            set { SetParam("FirstInitDone", value); }
        }
        /// <summary>
        /// The stored version string, saved in Params. It is separate from CurrentVersion, which is
        /// computed and never saved.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string Version
        {
            get { return GetParam<string>("Version", ""); }
            set { SetParam("Version", value); }
        }
        /// <summary>
        /// Read-only and computed on every read, so it is neither stored in Params nor written to
        /// config.xml.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string CurrentVersion
        {
            get
            {
                // This is the version of the assembly containing this class, not of the host
                // executable.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        /// <summary>
        /// Stored string with an empty default. Nothing in this class reads or writes it apart from
        /// these accessors.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string NewestVersionNotified
        {
            get { return GetParam<string>("NewestVersionNotified", ""); }
            set { SetParam("NewestVersionNotified", value); }
        }
        #endregion

        #region "Configurable Parameter"
        /// <summary>
        /// A fixed, non-localized category. Its "1." prefix sorts it before the localized
        /// categories that start at "2.".
        /// </summary>
        [Category("1. Administration")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "AdministratorUser")]
        [XmlIgnore]
        public string AdministratorUser
        {
            // Defaults such as "admin" are returned but not stored. A parameter enters Params, and
            // so config.xml, only after its setter has run.
            get { return GetParam<string>("AdministratorUser", "admin"); }
            set { SetParam("AdministratorUser", value); }
        }
        [Category("1. Administration")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "AdministratorPassword")]
        [PasswordPropertyText(true)]
        [XmlIgnore]
        public string AdministratorPassword
        {
            // PasswordPropertyText only masks the value in the property grid. The default is an
            // empty string.
            get { return GetParam<string>("AdministratorPassword", ""); }
            set { SetParam("AdministratorPassword", value); }
        }
        [Category("1. Administration")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "AdministratorEmailAddress")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_AdministratorEmailAddress")]
        [XmlIgnore]
        public string AdministratorEmailAddress
        {
            // The default is null, not an empty string. The value may hold several addresses
            // separated by semicolons, which SendMail splits, and it is the fallback for the three
            // MailAddress settings.
            get { return GetParam<string>("AdministratorEmailAddress", null); }
            set { SetParam("AdministratorEmailAddress", value); }
        }

        #region "Database"

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Database")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "DatabaseServer")]
        [XmlIgnore]
        public string DatabaseServer
        {
            // Returns the local loopback address when no entry is stored.
            get { return GetParam<string>("DatabaseServer", "127.0.0.1"); }
            set { SetParam("DatabaseServer", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Database")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "Database")]
        [XmlIgnore]
        public string Database
        {
            // Name of the database, returned as the default when the file has no Database entry.
            get { return GetParam<string>("Database", "VeltevikDataBase"); }
            set { SetParam("Database", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Database")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "DatabaseUser")]
        [XmlIgnore]
        public string DatabaseUser
        {
            get { return GetParam<string>("DatabaseUser", "sa"); }
            set { SetParam("DatabaseUser", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Database")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "DatabasePassword")]
        [PasswordPropertyText(true)]
        [XmlIgnore]
        public string DatabasePassword
        {
            // Masked in the grid only, with an empty string as default.
            get { return GetParam<string>("DatabasePassword", ""); }
            set { SetParam("DatabasePassword", value); }
        }
        /// <summary>
        /// The kind of database server that holds the server's database (MS_SQL_SERVER).
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string DatabaseTypeName
        {
            // Hidden from the grid, so it can only change through code or by editing config.xml.
            get { return GetParam<string>("DatabaseTypeName", "MS_SQL_SERVER"); }
            set { SetParam("DatabaseTypeName", value); }
        }

        #endregion

        #region "Email"

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpServer")]
        [XmlIgnore]
        public string SmtpServer
        {
            // SendMail does nothing when this is empty. The default "localhost" is not empty, so
            // only an explicitly stored empty string turns sending off through this setting.
            get { return GetParam<string>("SmtpServer", "localhost"); }
            set { SetParam("SmtpServer", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpPort")]
        [XmlIgnore]
        public int SmtpPort
        {
            // Passed to SmtpClient together with SmtpServer. A stored non-numeric string makes
            // this getter throw the wrapped conversion error from GetParam.
            get { return GetParam<int>("SmtpPort", 25); }
            set { SetParam("SmtpPort", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpUser")]
        [XmlIgnore]
        public string SmtpUser
        {
            // When this is empty, SendMail connects without credentials.
            get { return GetParam<string>("SmtpUser", ""); }
            set { SetParam("SmtpUser", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpPassword")]
        [PasswordPropertyText(true)]
        [XmlIgnore]
        public string SmtpPassword
        {
            // Trimmed before use in SendMail, so leading or trailing spaces stored here are not
            // sent to the server.
            get { return GetParam<string>("SmtpPassword", ""); }
            set { SetParam("SmtpPassword", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpSsl")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool SmtpSsl
        {
            // Copied to SmtpClient.EnableSsl on each send.
            get { return GetParam<bool>("SmtpSsl", false); }
            set { SetParam("SmtpSsl", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpSender")]
        [XmlIgnore]
        public string SmtpSender
        {
            // Empty by default, and SendMail sends nothing while it is empty, so mail stays off
            // until a sender address is set.
            get { return GetParam<string>("SmtpSender", ""); }
            set { SetParam("SmtpSender", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Email")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "SmtpSenderName")]
        [XmlIgnore]
        public string SmtpSenderName
        {
            // Display name that SendMail pairs with SmtpSender in the From address.
            get { return GetParam<string>("SmtpSenderName", "VELTEVIK"); }
            set { SetParam("SmtpSenderName", value); }
        }

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_EmailOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "MailAddressErrors")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_AdministratorEmailAddress")]
        [XmlIgnore]
        public string MailAddressErrors
        {
            // The administrator address is used only while no MailAddressErrors entry exists. Once
            // an entry is stored, even an empty string, that value is returned instead.
            get { return GetParam<string>("MailAddressErrors", AdministratorEmailAddress); }
            set { SetParam("MailAddressErrors", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_EmailOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "MailAddressWarnings")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_AdministratorEmailAddress")]
        [XmlIgnore]
        public string MailAddressWarnings
        {
            // The administrator address applies only while no entry is stored. A stored empty
            // string stays empty.
            get { return GetParam<string>("MailAddressWarnings", AdministratorEmailAddress); }
            set { SetParam("MailAddressWarnings", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_EmailOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "MailAddressStatusReports")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_AdministratorEmailAddress")]
        [XmlIgnore]
        public string MailAddressStatusReports
        {
            // The administrator address applies only while no entry is stored. A stored empty
            // string stays empty.
            get { return GetParam<string>("MailAddressStatusReports", AdministratorEmailAddress); }
            set { SetParam("MailAddressStatusReports", value); }
        }

        #endregion

        #region "Logs"

        /// <summary>
        /// Unlike most settings here, the three log levels carry no XmlIgnore, so they are also
        /// serialized as their own elements next to Params.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LogLevelServer")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_LogLevelServer")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public VELTEVIK.Types.Const.MessageLevels LogLevelServer
        {
            // Shown through a TypeConverter in the grid. The value Debug turns the database
            // wrapper's logging on during LoadConfig and Save, and any other value turns it off.
            get { return GetParam<VELTEVIK.Types.Const.MessageLevels>("LogLevelServer", VELTEVIK.Types.Const.MessageLevels.Feedback); }
            set { SetParam("LogLevelServer", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LogLevelProcesses")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_LogLevelProcesses")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public VELTEVIK.Types.Const.MessageLevels LogLevelProcesses
        {
            // Stored like the server level. Nothing in this class reads it apart from these
            // accessors.
            get { return GetParam<VELTEVIK.Types.Const.MessageLevels>("LogLevelProcesses", VELTEVIK.Types.Const.MessageLevels.Feedback); }
            set { SetParam("LogLevelProcesses", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LogLevelDataServices")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_LogLevelDataServices")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public VELTEVIK.Types.Const.MessageLevels LogLevelDataServices
        {
            // Stored like the other two levels, with Feedback as default.
            get { return GetParam<VELTEVIK.Types.Const.MessageLevels>("LogLevelDataServices", VELTEVIK.Types.Const.MessageLevels.Feedback); }
            set { SetParam("LogLevelDataServices", value); }
        }

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LogSupressLogFiles")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool LogSupressLogFiles
        {
            // Stored flag with false as default.
            get { return GetParam<bool>("LogSupressLogFiles", false); }
            set { SetParam("LogSupressLogFiles", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "StoreIntData")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_StoreIntData")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool StoreIntData
        {
            // Defaults to true, so it reads as on until an explicit false is stored.
            get { return GetParam<bool>("StoreIntData", true); }
            set { SetParam("StoreIntData", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Logs")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "StoreLogWithRecord")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_StoreLogWithRecord")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool StoreLogWithRecord
        {
            // Also defaults to true while no entry exists.
            get { return GetParam<bool>("StoreLogWithRecord", true); }
            set { SetParam("StoreLogWithRecord", value); }
        }

        #endregion

        #region "Server"
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "GarriVioPort")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_GarriVioPort")]
        [XmlIgnore]
        public int GarriVioPort
        {
            // Default 3000. The grid description states that a change needs a restart of the
            // integration service.
            get { return GetParam<int>("GarriVioPort", 3000); }
            set { SetParam("GarriVioPort", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "AutostartJobExecution")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool AutostartJobExecution
        {
            get { return GetParam<bool>("AutostartJobExecution", false); }
            set { SetParam("AutostartJobExecution", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "MaxConcurrentProcesses")]
        [XmlIgnore]
        public int MaxConcurrentProcesses
        {
            // Default 256 when no entry is stored. No bounds are applied, unlike the two timer
            // intervals below.
            get { return GetParam<int>("MaxConcurrentProcesses", 256); }
            set { SetParam("MaxConcurrentProcesses", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "AutostartServiceExecution")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool AutostartServiceExecution
        {
            get { return GetParam<bool>("AutostartServiceExecution", false); }
            set { SetParam("AutostartServiceExecution", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "MaxConcurrentDataServices")]
        [XmlIgnore]
        public int MaxConcurrentDataServices
        {
            // Also defaults to 256 and is stored without a range check.
            get { return GetParam<int>("MaxConcurrentDataServices", 256); }
            set { SetParam("MaxConcurrentDataServices", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "ReactivateSchedulingEnabled")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_ReactivateSchedulingEnabled")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool ReactivateSchedulingEnabled
        {
            get { return GetParam<bool>("ReactivateSchedulingEnabled", false); }
            set { SetParam("ReactivateSchedulingEnabled", value); }
        }
        /// <summary>
        /// The fixed "7." prefix places this row between the localized items numbered 6 and 8 in
        /// the sorted grid. The value is set by LoadConfig when it is empty.
        /// </summary>
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [DisplayName("7. Server ID")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_ServerGuid")]
        [XmlIgnore]
        [ReadOnly(true)]
        public string ServerGuid
        {
            // Empty by default. An empty value on load makes LoadConfig create a new ID and save
            // it.
            get { return GetParam<string>("ServerGuid", ""); }
            set { SetParam("ServerGuid", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "JobTimerInterval")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_JobTimerInterval")]
        [XmlIgnore]
        public int JobTimerInterval
        {
            // Stored values of zero or less, for example from a hand-edited file, are read as 5.
            get
            {
                // Example: no entry gives 5, a stored 10 gives 10, and a stored 0 or -2 gives 5.
                // The grid descriptions give the unit as seconds.
                int JobIntertval = GetParam<int>("JobTimerInterval", 5);
                if (JobIntertval <= 0)
                {
                    JobIntertval = 5;
                }
                return JobIntertval;
            }
            set
            {
                // Zero or negative input is stored as 5, so setting -3 saves 5.
                if (value > 0)
                {
                    SetParam("JobTimerInterval", value);
                }
                else
                {
                    SetParam("JobTimerInterval", 5);
                }
            }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_ServerOptions")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "DataServiceTimerInterval")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_DataServiceTimerInterval")]
        [XmlIgnore]
        public int DataServiceTimerInterval
        {
            // Stored values of zero or less are read as 5.
            get
            {
                // Same rules as JobTimerInterval: a missing, zero or negative value reads as 5.
                int DataServiceIntertval = GetParam<int>("DataServiceTimerInterval", 5);
                if (DataServiceIntertval <= 0)
                {
                    DataServiceIntertval = 5;
                }
                return DataServiceIntertval;
            }
            set
            {
                // Zero or negative input is stored as 5.
                if (value > 0)
                {
                    SetParam("DataServiceTimerInterval", value);
                }
                else
                {
                    SetParam("DataServiceTimerInterval", 5);
                }
            }
        }

        #endregion

        #region "Licence"

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "Licence")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_Licence")]
        [XmlIgnore]
        public string Licence
        {
            // Stored string with an empty default.
            get { return GetParam<string>("Licence", ""); }
            set { SetParam("Licence", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "OnlineLicence")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_OnlineLicence")]
        [XmlIgnore]
        public string OnlineLicence
        {
            // Stored like Licence. The grid text describes it as the online activation number.
            get { return GetParam<string>("OnlineLicence", ""); }
            set { SetParam("OnlineLicence", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LicencedConnections")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_LicencedConnections")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string LicencedConnections
        {
            // Before first initialisation this returns "" without contacting the licence
            // component. After that, every read runs QueryLicenceState.
            get
            {
                if (!FirstInitDone)
                {
                    return "";
                }
                // Passes false to QueryLicenceState on every read, so each time the settings grid
                // reads this row the query runs again.
                VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                return VeltevikLicenceInfo.Instance.LicencedConnections.ToVeltevikString();
            }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "Serial")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_Serial")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string Serial
        {
            // Unlike the neighbouring licence rows, there is no FirstInitDone check here.
            get { return VeltevikLicenceInfo.Instance.Serial; }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LicenceType")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_LicenceType")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string LicenceType
        {
            // Returns "" until FirstInitDone, so the licence component is not queried before
            // setup.
            get
            {
                if (!FirstInitDone)
                {
                    return "";
                }
                return VeltevikUtils.GetEnumDescription(VeltevikLicenceInfo.Instance.LicenceType);
            }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "MaxVersion")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_MaxVersion")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string MaxVersion
        {
            // Read-only in the grid but with a public setter, so code can update it, and it is
            // saved like any other parameter.
            get { return GetParam<string>("MaxVersion", ""); }
            set { SetParam("MaxVersion", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Licence")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "NewestVersion")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_NewestVersion")]
        [ReadOnly(true)]
        [XmlIgnore]
        public string NewestVersion
        {
            // Same as MaxVersion: read-only in the grid, written by code and saved in Params.
            get { return GetParam<string>("NewestVersion", ""); }
            set { SetParam("NewestVersion", value); }
        }

        #endregion

        #region "Proxy"

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Proxy")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "Proxy")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_Proxy")]
        [XmlIgnore]
        public string Proxy
        {
            // Empty by default. The grid text says a proxy must be entered here for the licence
            // check when internet access goes through one.
            get { return GetParam<string>("Proxy", ""); }
            set { SetParam("Proxy", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Proxy")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "ProxyUser")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_ProxyUser")]
        [XmlIgnore]
        public string ProxyUser
        {
            get { return GetParam<string>("ProxyUser", ""); }
            set { SetParam("ProxyUser", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Proxy")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "ProxyPassword")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_ProxyPassword")]
        [XmlIgnore]
        [PasswordPropertyText(true)]
        public string ProxyPassword
        {
            // Masked in the grid only.
            get { return GetParam<string>("ProxyPassword", ""); }
            set { SetParam("ProxyPassword", value); }
        }

        #endregion

        #region "Service"

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_VeltevikService")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "VeltevikServiceEnable")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_VeltevikServiceEnable")]
        [XmlIgnore]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool VeltevikServiceEnable
        {
            // Off by default. The grid text notes that a change needs a restart of the integration
            // service.
            get { return GetParam<bool>("VeltevikServiceEnable", false); }
            set { SetParam("VeltevikServiceEnable", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_VeltevikService")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "VeltevikServicePort")]
        [LocalizedDescription(typeof(VeltevikGlobalConfig), "DESC_VeltevikServicePort")]
        [XmlIgnore]
        public int VeltevikServicePort
        {
            // Default port 3030. No range check is applied to the stored value.
            get { return GetParam<int>("VeltevikServicePort", 3030); }
            set { SetParam("VeltevikServicePort", value); }
        }
        #endregion


        #region "Reports"

        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Reports")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "LAST_STATUS_EMAIL_DATE")]
        [ReadOnly(true)]
        [XmlIgnore]
        public DateTime? LAST_STATUS_EMAIL_DATE
        {
            // A missing entry returns null. A stored DateTime passes the nullable type check in
            // GetParam and is returned directly. A stored string is converted with
            // Convert.ChangeType, which parses it by the current culture.
            get { return GetParam<DateTime?>("LAST_STATUS_EMAIL_DATE", null); }
            set { SetParam("LAST_STATUS_EMAIL_DATE", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Reports")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "NEXT_EMAIL_SENDDATE")]
        [ReadOnly(true)]
        [XmlIgnore]
        public DateTime? NEXT_EMAIL_SENDDATE
        {
            // Same nullable handling as LAST_STATUS_EMAIL_DATE. It is read-only in the grid and
            // set through code.
            get { return GetParam<DateTime?>("NEXT_EMAIL_SENDDATE", null); }
            set { SetParam("NEXT_EMAIL_SENDDATE", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Reports")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "NEXT_REACTIVATE_PROCESS")]
        [ReadOnly(true)]
        [XmlIgnore]
        public DateTime? NEXT_REACTIVATE_PROCESS
        {
            get { return GetParam<DateTime?>("NEXT_REACTIVATE_PROCESS", null); }
            set { SetParam("NEXT_REACTIVATE_PROCESS", value); }
        }
        [LocalizedCategory(typeof(VeltevikGlobalConfig), "CAT_Reports")]
        [LocalizedDisplayName(typeof(VeltevikGlobalConfig), "NEXT_REACTIVATE_SERVICE")]
        [ReadOnly(true)]
        [XmlIgnore]
        public DateTime? NEXT_REACTIVATE_SERVICE
        {
            get { return GetParam<DateTime?>("NEXT_REACTIVATE_SERVICE", null); }
            // Storing null keeps the entry with a null value, and the getter then returns null
            // again.
            set { SetParam("NEXT_REACTIVATE_SERVICE", value); }
        }

        /// <summary>
        /// Sends nothing and raises no error when SmtpServer or SmtpSender is empty, or when no
        /// recipient remains after splitting. An invalid address in Receipient makes the
        /// MailAddress constructor throw.
        /// </summary>
        public void SendMail(string Receipient, string Subject, string Body, bool HttpFormat = true, Stream AttachmentStream = null, string AttachmentName = null)
        {
            // Both values are read through GetParam on each call, so settings stored since the
            // last send take effect at once.
            if (!string.IsNullOrEmpty(SmtpServer) && !string.IsNullOrEmpty(SmtpSender))
            {
                // This callback is process-wide. Assigning it here replaces any callback set
                // elsewhere, for every TLS connection in the process and not only SMTP. It accepts
                // a certificate only when there are no policy errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

                MailMessage mail = new MailMessage();
                // HttpFormat defaults to true, so the body is sent as HTML unless the caller
                // passes false.
                mail.IsBodyHtml = HttpFormat;
                mail.Body = Body;
                mail.Subject = Subject;
                // An empty or null recipient leaves the To list empty, so the send step further
                // down is skipped.
                if (!string.IsNullOrEmpty(Receipient))
                {
                    // Several recipients are separated by ';', and empty entries such as in
                    // "a@x;;b@x" are skipped.
                    foreach (var item in Receipient.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Each entry is passed as it is. MailAddress throws FormatException when
                        // it cannot parse the text, and then nothing is sent.
                        System.Net.Mail.MailAddress MailAddress = new System.Net.Mail.MailAddress(item);
                        mail.To.Add(MailAddress);
                    }
                }
                // The attachment is added even when no recipient exists, but in that case the
                // message is never sent.
                if (AttachmentStream != null)
                {
                    if (AttachmentName == null)
                    {
                        // The attachment name is used only when a stream is passed.
                        AttachmentName = "StatusReport.xlsx";
                    }
                    // This method does not dispose the message, so the stream is still open after
                    // Send and stays the caller's to close.
                    var Att = new System.Net.Mail.Attachment(AttachmentStream, AttachmentName);
                    mail.Attachments.Add(Att);
                }
                // Sender, client and credentials are set up only when at least one recipient
                // exists.
                if (mail.To.Count > 0)
                {
                    // From is built only here, after the recipient check. An invalid SmtpSender
                    // makes this line throw.
                    mail.From = new System.Net.Mail.MailAddress(SmtpSender, SmtpSenderName);
                    // A new client is created for every call, using the host and port stored at
                    // that moment.
                    SmtpClient smtp = new SmtpClient(SmtpServer, SmtpPort);
                    smtp.EnableSsl = SmtpSsl;
                    // Credentials are sent only when a user name is set. User name and password
                    // are trimmed to drop stray spaces from the settings grid.
                    if (!string.IsNullOrEmpty(SmtpUser))
                    {
                        smtp.Credentials = new System.Net.NetworkCredential(SmtpUser.Trim(), SmtpPassword.Trim());
                    }
                    // Send blocks until the server answers and throws SmtpException on failure.
                    // The exception reaches the caller unchanged.
                    smtp.Send(mail);
                }
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Returns the localized label, so any list that shows this object displays "Global
        /// Settings" or its German text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region "IVeltevikWorkbenchable"
        /// <summary>
        /// Always 0, and assignments are ignored.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public int ID
        {
            get { return 0; }
            set { }
        }
        [XmlIgnore]
        [Browsable(false)]
        public string Name
        {
            // Name and AdapterName are both the localized "GlobalConfig" label, and setters ignore
            // the value.
            get { return GetLocalizedString("GlobalConfig"); }
            // The setter discards the value, so assigning a name has no effect.
            set { }
        }
        [XmlIgnore]
        [Browsable(false)]
        public string AdapterName
        {
            get { return GetLocalizedString("GlobalConfig"); }
            set { }
        }
        /// <summary>
        /// Only a plain flag. Nothing in this class sets or reads it.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool HasChanged { get; set; }

        /// <summary>
        /// Set once in the constructor from the localized DialogInfo text.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string DialogInfo { get; set; }

        #endregion

        #region "IVeltevikSelectorItem"


        /// <summary>
        /// Returns the shared Instance itself, not a new object, so changes made through the result
        /// apply to the shared settings.
        /// </summary>
        public VeltevikGlobalConfig Copy()
        {
            return Instance;
        }

        #endregion

        #region "IVeltevikSelectableConfig"
        /// <summary>
        /// The control edits the shared Instance, whichever object this is called on.
        /// </summary>
        public List<IVeltevikConfigControl<VeltevikGlobalConfig>> GetAllConfigControls()
        {
            // Returns a single control: a default property grid bound to Instance.
            return new List<IVeltevikConfigControl<VeltevikGlobalConfig>> { new DefaultPropertyControl<VeltevikGlobalConfig>(Instance) };
        }
        #endregion

        #region "IVeltevikDynamicParamsObject"
        /// <summary>
        /// Getter and setter work directly on the backing list. Setting null is allowed, because
        /// the GetParam and SetParam methods treat a null list as empty and recreate it on write.
        /// </summary>
        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        /// <summary>
        /// Starts as an empty list, so a new instance answers every getter with its default until
        /// LoadConfig or a setter fills it.
        /// </summary>
        private List<VeltevikParam> _Params = new List<VeltevikParam>();

        /// <summary>
        /// Returns the stored value as a string, or "" when the list is null or the name is not
        /// found. The name match is case-sensitive.
        /// </summary>
        public string GetParam(string Name)
        {

            if (_Params == null)
            {
                return "";
            }
            // Exact match. After SetParam("smtpport", ...) has created a new entry,
            // GetParam("SmtpPort") does not find it.
            VeltevikParam searchParam = _Params.Find(item => item.Name == Name);
            if (searchParam != null)
            {
                return searchParam.Value.ToVeltevikString();
            }
            return "";
        }

        /// <summary>
        /// Name matching here is exact and case-sensitive. A missing entry or a null value returns
        /// defaultValue.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            // The list is null only after Params was set to null. Every typed getter then returns
            // its default.
            if (_Params == null)
            {
                return defaultValue;
            }
            // Same exact, case-sensitive match as the string overload, so the name must be spelled
            // as it was first stored.
            VeltevikParam searchParam = _Params.Find(item => item.Name == Name);
            // A stored null counts as missing. SetParam<DateTime?>(name, null) followed by a read
            // returns the default passed here.
            if (searchParam != null && searchParam.Value != null)
            {
                // When the stored type already matches T, or the underlying type of a nullable T,
                // the value is cast directly. Otherwise Convert.ChangeType converts it to that type,
                // so a string "25" read as int gives 25.
                if (searchParam.Value.GetType() == typeof(T) || searchParam.Value.GetType() == Nullable.GetUnderlyingType(typeof(T)))
                {
                    // Example: an int stored by SetParam<int> and read as int? matches the
                    // underlying type int, so it is unboxed without any conversion.
                    return (T)searchParam.Value;
                }
                try
                {
                    // For a nullable T the conversion targets the underlying type, so the string
                    // "587" read as int? gives 587. Convert.ChangeType uses the current culture,
                    // so number and date text is parsed by that culture's rules.
                    return (T)Convert.ChangeType(searchParam.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                }
                catch (Exception ex)
                {
                    // Wraps a failed conversion with the value, its runtime type and the target
                    // type. The original exception is kept as InnerException.
                    throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"), searchParam.Value, searchParam.Value.GetType(), typeof(T)), ex);
                }
            }
            else
            {
                return defaultValue;
            }

        }

        /// <summary>
        /// Stores the string as given. Names match ignoring case, so "smtpport" updates an existing
        /// "SmtpPort" entry and keeps the entry's original spelling.
        /// </summary>
        public void SetParam(string Name, string Value)
        {
            // A null list is replaced with a new one here, which is why a Params value of null
            // does not break later writes.
            if (_Params == null)
            {
                _Params = new List<VeltevikParam>();
            }
            // An existing entry is updated in place rather than replaced, so its position in the
            // list and its spelling of the name stay the same.
            VeltevikParam searchParam = _Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (searchParam == null)
            {
                // A new entry keeps the spelling of Name as passed, and later exact lookups in
                // GetParam must use that spelling.
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                // This can replace a typed value with text. After SetParam<int>("SmtpPort", 25), a
                // call with "587" stores the string, and GetParam<int> then converts it back to
                // 587.
                searchParam.Value = Value;
            }
        }

        /// <summary>
        /// Same rules as the string overload, but it stores the typed value. A later
        /// GetParam&lt;T&gt; with the same T then needs no conversion.
        /// </summary>
        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null)
            {
                _Params = new List<VeltevikParam>();
            }
            // Case-insensitive like the string overload, so the entry keeps its first spelling
            // even when the case passed here differs.
            VeltevikParam searchParam = _Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (searchParam == null)
            {
                // The value is stored with its runtime type, so a later GetParam<T> with the same
                // T takes the direct-cast path.
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                // Updating an existing entry can change its stored type, for example from string
                // to int.
                searchParam.Value = Value;
            }
        }

        /// <summary>
        /// Converts the string to T and stores the result. If conversion fails, defaultValue is
        /// stored instead. If that also throws, the raw string is kept.
        /// SetParam&lt;int&gt;("SmtpPort", "587", 25) stores 587, and "abc" stores 25.
        /// </summary>
        public void SetParam<T>(string Name, string Value, T defaultValue = default(T))
        {
            try
            {
                // Converts to typeof(T) directly, using the current culture for number and date
                // text. "587" as int stores 587.
                SetParam<T>(Name, (T)Convert.ChangeType(Value, typeof(T)));
            }
            catch
            {
                try
                {
                    // Reached when the conversion throws, for example "abc" for an int. The
                    // supplied default is then stored under the same name.
                    SetParam<T>(Name, defaultValue);
                }
                catch
                {
                    // Last fallback: the text is stored unconverted, so a later typed read goes
                    // through Convert.ChangeType again.
                    SetParam(Name, Value);
                }
            }
        }

        /// <summary>
        /// The name match ignores case, and only the first match is removed. A missing name or a
        /// null list does nothing.
        /// </summary>
        public void RemoveParam(string Name)
        {
            if (_Params != null)
            {
                VeltevikParam searchParam = _Params.Find(item => item.Name.ToLower() == Name.ToLower());
                if (searchParam != null)
                {
                    // After removal the property getter for that name returns its built-in default
                    // again.
                    _Params.Remove(searchParam);
                }
            }
        }

        /// <summary>
        /// The enum member's name serves as the parameter key, so these overloads follow exactly
        /// the matching rules of the string-named methods they call.
        /// </summary>
        public string GetParam(DefaultParamNames ParamName)
        {
            return GetParam(ParamName.ToString());
        }

        /// <summary>
        /// Forwards with the enum name as key, so the exact-match read rules apply.
        /// </summary>
        public T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T))
        {
            return GetParam<T>(ParamName.ToString(), defaultValue);
        }

        /// <summary>
        /// Forwards to the string overload, so the case-insensitive write rules apply.
        /// </summary>
        public void SetParam(DefaultParamNames ParamName, string Value)
        {
            SetParam(ParamName.ToString(), Value);
        }

        /// <summary>
        /// Forwards with the enum name as key and stores the typed value.
        /// </summary>
        public void SetParam<T>(DefaultParamNames ParamName, T Value)
        {
            SetParam<T>(ParamName.ToString(), Value);
        }

        /// <summary>
        /// Forwards with the enum name as key, keeping the convert-then-default fallback chain.
        /// </summary>
        public void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T))
        {
            SetParam<T>(ParamName.ToString(), Value, defaultValue);
        }

        /// <summary>
        /// Forwards with the enum name as key and removes the first case-insensitive match.
        /// </summary>
        public void RemoveParam(DefaultParamNames ParamName)
        {
            RemoveParam(ParamName.ToString());
        }
        #endregion "IVeltevikDynamicParamsObject"

        #region "Resources of Localized Properties"

        /// <summary>
        /// Label lookup for the settings grid. German texts are used when the current culture name
        /// starts with "de", for example de, de-DE or de-AT, and English texts otherwise. Keys not
        /// listed in the chosen switch fall through to GlobalLocalizedStrings.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            // This key always comes from GlobalLocalizedStrings, whatever the culture.
            if (Key == "CAT_Additional")
            {
                return GlobalLocalizedStrings.Localize("CAT_Additional");

            }
            // The test uses CurrentCulture, the thread's formatting culture, not CurrentUICulture.
            // The invariant culture has an empty name and therefore gets the English texts.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                // The "1.", "2." prefixes exist because the property grid sorts categories and
                // rows alphabetically. They keep the intended order. "Berichte"/"Reports" carry no
                // number and so sort after the numbered categories.
                switch (Key)
                {
                    // Category labels start at "2." because the administration category uses the
                    // fixed name "1. Administration" on its attribute.
                    case "CAT_Database":
                        return "2. Datenbank";
                    case "CAT_Email":
                        return "3. E-Mailversand";
                    case "CAT_EmailOptions":
                        return "4. E-Mailversand Optionen";
                    case "CAT_Logs":
                        return "5. Protokollierung";
                    case "CAT_ServerOptions":
                        return "6. Server Optionen";
                    case "CAT_Licence":
                        return "7. Server Lizenz";
                    case "CAT_Proxy":
                        return "8. Proxy Server";
                    case "CAT_VeltevikService":
                        return "9. VELTEVIK Webservice";
                    case "CAT_Reports":
                        return "Berichte";
                    // Shown through the DialogInfo property, which reads this key once in the
                    // constructor.
                    case "DialogInfo":
                        return "Achten Sie auf die Autostart-Einstellung der Prozessverarbeitung. Das Schließen des Dialogs mit OK löst eine Online-Prüfung der Lizenz aus.";
                    // The five path labels have no number prefix. They belong to the additional
                    // category, whose name comes from GlobalLocalizedStrings.
                    case "FilePath":
                        return "Pfad für Konfigurationsdatei";
                    case "ProcessPath":
                        return "Pfad für Prozessplugins";
                    case "ConnectionPath":
                        return "Pfad für Verbindungsplugins";
                    case "WebServicePath":
                        return "Pfad für Webservice-Plugins";
                    case "LogPath":
                        return "Pfad für Protokolle";
                    // Returned by Name and AdapterName, and through Name also by ToString.
                    case "GlobalConfig":
                        return "Globale Einstellungen";
                    // Row numbers restart at 1 inside each category, because the grid sorts rows
                    // by these prefixes within their category.
                    case "AdministratorUser":
                        return "1. Administrator Benutzername";
                    case "AdministratorPassword":
                        return "2. Administrator Passwort";
                    case "AdministratorEmailAddress":
                        return "3. Administrator E-Mailadressen";
                    case "DESC_AdministratorEmailAddress":
                        return "Verwenden Sie ein Semikolon für Aufzählungen.";
                    case "DatabaseServer":
                        return "1. Datenbank Server";
                    case "Database":
                        return "2. Datenbank Name";
                    case "DatabaseUser":
                        return "3. Datenbank Benutzer";
                    case "DatabasePassword":
                        return "4. Datenbank Passwort";
                    case "SmtpServer":
                        return "1. SMTP Server";
                    case "SmtpPort":
                        return "2. SMTP Port";
                    case "SmtpUser":
                        return "3. SMTP Benutzername";
                    case "SmtpPassword":
                        return "4. SMTP Passwort";
                    case "SmtpSsl":
                        return "5. SSL Verschlüsselung";
                    case "SmtpSender":
                        return "6. SMTP Absenderadresse";
                    case "SmtpSenderName":
                        return "7. SMTP Absendername";
                    case "MailAddressErrors":
                        return "1. Abweichende E-Mailadressen für Fehlermeldungen";
                    case "MailAddressWarnings":
                        return "2. Abweichende E-Mailadressen für Warnungen";
                    case "MailAddressStatusReports":
                        return "3. Abweichende E-Mailadressen für Statusberichte";
                    case "LogLevelServer":
                        return "1. Protokollierungsstufe für Serverereignisse";
                    case "DESC_LogLevelServer":
                        return "Dies regelt die maximale Protokollierung für Serverereignisse.";
                    case "LogLevelProcesses":
                        return "2. Protokollierungsstufe für Prozessereignisse";
                    case "DESC_LogLevelProcesses":
                        return "Dies regelt die maximale Protokollierung für Prozessereignisse.";
                    case "LogLevelDataServices":
                        return "3. Protokollierungsstufe für Datendienstereignisse";
                    case "DESC_LogLevelDataServices":
                        return "Dies regelt die maximale Protokollierung für Datendienstereignisse.";
                    case "LogSupressLogFiles":
                        return  "4. Keine Logdateien schreiben";
                    case "StoreIntData":
                        return "5. Sicherungsspeicher verwenden";
                    case "DESC_StoreIntData":
                        return "Der Sicherungsspeicher enthält wiederherstellbare Sicherungskopien von jeder übertragenen Änderung. Diese sind wertvoll aber auch speicherintensiv.";
                    case "StoreLogWithRecord":
                        return "6. Datensatzkopie in Protokollen speichern";
                    case "DESC_StoreLogWithRecord":
                        return "Protokolle zur Synchronisation können Kopien der Quelldaten speichern. Diese sind wertvoll aber auch speicherintensiv.";
                    case "GarriVioPort":
                        return "1. GarriVio Port";
                    case "DESC_GarriVioPort":
                        return "Bei einer Änderung muss der Integrationsdienst neu gestartet werden.";
                    case "AutostartJobExecution":
                        return "2. Automatisch Job-Verarbeitung beim Start des Dienstes starten";
                    case "MaxConcurrentProcesses":
                        return "3. Maximale Anzahl von parallelen Prozessen auf diesem Server";
                    case "AutostartServiceExecution":
                        return "4. Automatisch Datendienst-Verarbeitung beim Start des Dienstes starten";
                    case "MaxConcurrentDataServices":
                        return "5. Maximale Anzahl von parallelen Datendiensten auf diesem Server";
                    case "ReactivateSchedulingEnabled":
                        return "6. Automatisches Reaktivieren von Prozessen und Datendiensten";
                    case "DESC_ReactivateSchedulingEnabled":
                        return "Prozesse und Datendienste haben eine Eigenschaft, die durch das Aktivieren der Zeitsteuerung gesetzt wird. Sollten für diese kein EIntrag in der Warteschlange vorhanden sein, wird er täglich neu angelegt.";
                    // There is no label key for the Server ID row, because its display name is the
                    // fixed "7. Server ID" on the property. Only its description is localized.
                    case "DESC_ServerGuid":
                        return "Eindeutige Kennung im Server-Framework";
                    // Numbered 8, and the data service interval 9, so the two interval rows follow
                    // the fixed Server ID row.
                    case "JobTimerInterval":
                        return "8. Prüfintervall der Warteschlange für Prozesse";
                    case "DESC_JobTimerInterval":
                        return "Der Wert wird in Sekunden festgelegt. Werte unter 5 Sekunden können die Last auf dem Datenbanksystem erhöhen.";
                    case "DataServiceTimerInterval":
                        return "9. Prüfintervall der Warteschlange für Datendienste";
                    case "DESC_DataServiceTimerInterval":
                        return "Der Wert wird in Sekunden festgelegt. Werte unter 5 Sekunden können die Last auf dem Datenbanksystem erhöhen.";
                    // The licence rows are numbered 1 to 7 in the order of the licence properties.
                    case "Licence":
                        return "1. Lizenz";
                    case "DESC_Licence":
                        return "Ihre VELTEVIK Software-Lizenz.";
                    case "OnlineLicence":
                         return "2. Online-Aktivierung";
                    case "DESC_OnlineLicence":
                         return "Für die Lizenzaktivierung benötigen Sie eine Online-Aktivierungsnummer.";
                    case "LicencedConnections":
                         return "3. Lizenzierte Verbindungen";
                    case "DESC_LicencedConnections":
                         return "Anzahl der durch die VELTEVIK Software-Lizenz freigegebenen Verbindungen.";
                    case "Serial":
                         return "4. Seriennummer";
                    case "DESC_Serial":
                         return "Seriennummer des aktuellen Servers";                        
                    case "LicenceType":
                         return "5. Lizenztyp";
                    case "DESC_LicenceType":
                         return "Der Typ entscheidet über den Funktionsumfang.";                        
                    case "MaxVersion":
                         return "6. Maximal zulässige Version";
                    case "DESC_MaxVersion":
                         return "Sobald die Wartung für den VELTEVIK erlischt, sind keine weiteren Updates möglich. Dies gibt Ihnen die maximal zulässige Version an.";  
                    case "NewestVersion":
                         return "7. Neueste Version";
                    case "DESC_NewestVersion":
                         return "Dies ist die neueste zur Zeit verfügbare Version des Produktes.";
                    case "Proxy":
                         return "1. Proxy";
                    case "DESC_Proxy":
                        return "Falls ein Proxy für den Internetzugriff erforderlich ist, muss dieser für die Lizenzprüfung hier hinterlegt werden.";
                    case "ProxyUser":
                         return "2. Proxy Benutzername";
                    case "DESC_ProxyUser":
                        return "Benutzername für Proxyanmeldung.";
                    case "ProxyPassword":
                        return "3. Proxy Passwort";
                    case "DESC_ProxyPassword":
                        return "Passwort für die Proxyanmeldung.";
                    case "VeltevikServiceEnable":
                        return "1. VELTEVIK Webservice aktivieren";
                    case "DESC_VeltevikServiceEnable":
                        return "Der VELTEVIK Webservice bietet die Möglichekit per HTTP-Request auf Daten und Funktion des VELTEVIK zuzugreifen. Bei einer Änderung muss der Integrationsdienst neu gestartet werden.";
                    case "VeltevikServicePort":
                        return "2. VELTEVIK Webservice Port";
                    case "DESC_VeltevikServicePort":
                        return "Bei einer Änderung muss der Integrationsdienst neu gestartet werden.";
                    // These rows are numbered even though their category label carries no number.
                    case "LAST_STATUS_EMAIL_DATE":
                        return "1. Letztes Sendedatum der Statusemail";
                    case "NEXT_EMAIL_SENDDATE":
                        return "2. Nächstes Sendedatum";
                    case "NEXT_REACTIVATE_PROCESS":
                        return "3. Nächstes Reaktivierungsdatum für Prozesse";
                    case "NEXT_REACTIVATE_SERVICE":
                        return "4. Nächstes Reaktivierungsdatum für Datendienste";
                }
            }
            else
            {
                // The English switch lists the same keys as the German one, in the same order. A
                // key added to only one of them falls through to GlobalLocalizedStrings for the
                // other language.
                switch (Key)
                {
                    case "CAT_Database":
                        return "2. Database";
                    case "CAT_Email":
                        return "3. E-mails";
                    case "CAT_EmailOptions":
                        return "4. E-mail options";
                    case "CAT_Logs":
                        return "5. Logging";
                    case "CAT_ServerOptions":
                        return "6. Server options";
                    case "CAT_Licence":
                        return "7. Server license";
                    case "CAT_Proxy":
                        return "8. Proxy server";
                    case "CAT_VeltevikService":
                        return "9. VELTEVIK web service";
                    case "CAT_Reports":
                        return "Reports";
                    case "DialogInfo":
                        // Same dialog text as in the German branch, read once by the constructor.
                        return "Pay attention to the autostart setting of the process processing. Closing the dialog with OK triggers an online check of the license.";
                    case "FilePath":
                        return "Path for configuration file";
                    case "ProcessPath":
                        return "Path for process plugins";
                    case "ConnectionPath":
                        return "Path for connection plugins";
                    case "WebServicePath":
                        return "Path for web service plugins";
                    case "LogPath":
                        return "Path for logs";
                    case "GlobalConfig":
                        return "Global Settings";
                    case "AdministratorUser":
                        return "1. Administrator username";
                    case "AdministratorPassword":
                        return "2. Administrator password";
                    case "AdministratorEmailAddress":
                        return "3. Administrator Email address";
                    case "DESC_AdministratorEmailAddress":
                        return "Use a semicolon for enumerations.";
                    case "DatabaseServer":
                        return "1. Database server";
                    case "Database":
                        return "2. Database name";
                    case "DatabaseUser":
                        return "3. Database username";
                    case "DatabasePassword":
                        return "4. Database password";
                    case "SmtpServer":
                        return "1. SMTP server";
                    case "SmtpPort":
                        return "2. SMTP port";
                    case "SmtpUser":
                        return "3. SMTP username";
                    case "SmtpPassword":
                        return "4. SMTP password";
                    case "SmtpSsl":
                        return "5. SSL encryption";
                    case "SmtpSender":
                        return "6. SMTP sender address";
                    case "SmtpSenderName":
                        return "7. SMTP sender name";
                    case "MailAddressErrors":
                        return "1. Different e-mail addresses for error messages";
                    case "MailAddressWarnings":
                        return "2. Different e-mail addresses for warnings";
                    case "MailAddressStatusReports":
                        return "3. Different e-mail addresses for status reports";
                    case "LogLevelServer":
                        return "1. Logging level for server events";
                    case "DESC_LogLevelServer":
                        return "This controls the maximum logging for server events.";
                    case "LogLevelProcesses":
                        return "2. Logging level for process events";
                    case "DESC_LogLevelProcesses":
                        return "This controls the maximum logging for process events.";
                    case "LogLevelDataServices":
                        return "3. Logging level for data service events";
                    case "DESC_LogLevelDataServices":
                        return "This controls the maximum logging for data service events.";
                    case "LogSupressLogFiles":
                        return "4. Do not write log files";
                    case "StoreIntData":
                        return "5. Use backup storage";
                    case "DESC_StoreIntData":
                        return "The backup store contains recoverable backup copies of each transferred change. These are valuable but also memory intensive.";
                    case "StoreLogWithRecord":
                        return "6. Save a record copy in logs";
                    case "DESC_StoreLogWithRecord":
                        return "Synchronization logs can store copies of the source data. These are valuable but also memory intensive.";
                    case "GarriVioPort":
                        return "1. GarriVio port";
                    case "DESC_GarriVioPort":
                        return "If changed, the integration service must be restarted.";
                    case "AutostartJobExecution":
                        return "2. Automatically start job processing when the service starts";
                    case "MaxConcurrentProcesses":
                        return "3. Maximum number of parallel processes on this server";
                    case "AutostartServiceExecution":
                        return "4. Automatically start data service processing when the service starts";
                    case "MaxConcurrentDataServices":
                        return "5. Maximum number of parallel data services on this server";
                    case "ReactivateSchedulingEnabled":
                        return "6. Automatic reactivation of processes and data services";
                    case "DESC_ReactivateSchedulingEnabled":
                        return "Processes and data services have a property that is set by enabling timing. If there is no entry in the queue for this, it will be created daily.";
                    // As in the German branch, only the description of the Server ID row is
                    // localized here.
                    case "DESC_ServerGuid":
                        return "Unique identifier in the server framework";
                    case "JobTimerInterval":
                        return "8. Check interval of the queue for processes";
                    case "DESC_JobTimerInterval":
                        return "The value is set in seconds. Values \u200B\u200Bunder 5 seconds can increase the load on the database system.";
                    case "DataServiceTimerInterval":
                        return "9. Check interval of the queue for data services";
                    case "DESC_DataServiceTimerInterval":
                        return "The value is set in seconds. Values \u200B\u200Bunder 5 seconds can increase the load on the database system.";
                    case "Licence":
                        return "1. License";
                    case "DESC_Licence":
                        return "Your VELTEVIK software license.";
                    case "OnlineLicence":
                        return "2. Online Activation";
                    case "DESC_OnlineLicence":
                        return "To activate the license, you need an online activation number.";
                    case "LicencedConnections":
                        return "3. Licensed connections";
                    case "DESC_LicencedConnections":
                        return "Number of connections released by the VELTEVIK software license.";
                    case "Serial":
                        return "4. Serial";
                    case "DESC_Serial":
                        return "Serial number of the current server";
                    case "LicenceType":
                        return "5. License type";
                    case "DESC_LicenceType":
                        return "The type decides on the scope of functions.";
                    case "MaxVersion":
                        return "6. Maximum permitted version";
                    case "DESC_MaxVersion":
                        return "As soon as the maintenance for the VELTEVIK expires, no further updates are possible. This will give you the maximum allowed version.";
                    case "NewestVersion":
                        return "7. Latest version";
                    case "DESC_NewestVersion":
                        return "This is the latest version of the product currently available.";
                    case "Proxy":
                        return "1. Proxy";
                    case "DESC_Proxy":
                        return "If a proxy for Internet access is required, it must be stored here for the license check.";
                    case "ProxyUser":
                        return "2. Proxy username";
                    case "DESC_ProxyUser":
                        return "Username for proxy logon.";
                    case "ProxyPassword":
                        return "3. Proxy password";
                    case "DESC_ProxyPassword":
                        return "Password for proxy logon.";
                    case "VeltevikServiceEnable":
                        return "1. Activate VELTEVIK web service";
                    case "DESC_VeltevikServiceEnable":
                        return "The VELTEVIK web service offers the possibility to access data and function of the VELTEVIK via HTTP request. If changed, the integration service must be restarted.";
                    case "VeltevikServicePort":
                        return "2. VELTEVIK web service port";
                    case "DESC_VeltevikServicePort":
                        return "If changed, the integration service must be restarted.";
                    case "LAST_STATUS_EMAIL_DATE":
                        return "1. Last send date of the status email";
                    case "NEXT_EMAIL_SENDDATE":
                        return "2. Next send date";
                    case "NEXT_REACTIVATE_PROCESS":
                        return "3. Next reactivation date for processes";
                    case "NEXT_REACTIVATE_SERVICE":
                        return "4. Next reactivation date for data services";
                }
            }
            // Reached for any key that the chosen switch does not handle. The lookup is then left
            // to GlobalLocalizedStrings.
            return GlobalLocalizedStrings.Localize(Key);
        }

        #endregion
    }
}
