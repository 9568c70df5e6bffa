/*
 * Base type for connections to external systems. It holds identity and display properties for a
 * property grid, a list of named parameters, and virtual data-access members that derived
 * connections override. Labels and messages come from GetLocalizedString, which picks German or
 * English text by the current culture and otherwise defers to GlobalLocalizedStrings. A host
 * attaches LogMethod and GetCancellationPending, which OnMessage and CancellationPending then use;
 * both are inert while unset. Copy clones through an XML round trip, and parameters are read,
 * written and removed through GetParam, SetParam and RemoveParam overloads, some keyed by
 * DefaultParamNames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Types.PropertyGridEditors;
using System.Globalization;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Most virtual members throw NotImplementedException here, so a derived connection must
    /// override each one its callers use.
    /// </summary>
    [Serializable()]
    public class ConnectionBase : IVeltevikDynamicParamsObject, IVeltevikConfigurable<ConnectionBase> 
    {
        /// <summary>
        /// Logging callback set by the host. XmlIgnore keeps it out of the XML and Browsable(false)
        /// keeps it out of the grid. OnMessage is its only caller here and passes null as the third
        /// argument.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Delegates.VoidDelegate<Const.MessageLevels, string, VeltevikObject> LogMethod;
        /// <summary>
        /// Host-supplied cancellation poll, read through CancellationPending, which reports false
        /// while this is unset.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Delegates.ReturnValueDelegate<bool> GetCancellationPending;

        /// <summary>
        /// Resolves a label or message by key. ID and AdapterName get the same label in every
        /// culture. Other keys get German text when the current culture name starts with "de" (for
        /// example "de-DE" or "de-CH") and English text otherwise. Numeric prefixes such as "1."
        /// and "2." keep the labels in this order when a property grid sorts them alphabetically.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            switch (Key)
            {
                case "ID":
                    return "3. ID";

                case "AdapterName":
                    return "4. Adaptername";
            }

            if (CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                switch (Key)
                {
                    case "Name":
                        return "1. Anzeigename";

                    case "DESC_Name":
                        return "Verwenden Sie diesen Namen zur Anzeige in Menüs, Protokollen und Endsystemen.";

                    case "Description":
                        return "2. Beschreibung";

                    case "DESC_Desc":
                        return "Verwenden Sie diesen Namen für eine interne Beschreibung des Prozesses.";

                    case "DialogInfo":
                        return "Schema-Änderungen im Endsystem sind erst nach einer Aktualisierung des Schemas im VELTEVIK verfügbar.";

                    case "DefaultAdapterName":
                        return "Vorlage für Connections";

                    case "ErrorName":
                        return "Der Name fehlt.";

                    // ReadProgress takes two format arguments and ErrorLength takes four, while
                    // NotNillable and Readonly take one, so callers using string.Format must pass
                    // matching counts.
                    case "ReadProgress":
                        return "{0} von {1} Datensätzen gelesen";

                    case "NoChanges":
                        return "Das Schreiben wird übersprungen, da keine Änderungen vorhanden sind.";

                    case "NotNillable":
                        return "Feld {0} darf nicht leer sein.";

                    case "ErrorLength":
                        return "Feld {0} hat eine Längenbeschränkung von {1} Zeichen. Übergeben wurden {2} Zeichen ({3}).";

                    case "Readonly":
                        return "Feld {0} ist schreibgeschützt.";
                }
            }
            else
            {
                switch (Key)
                {
                    case "Name":
                        return "1. Displayname";

                    case "DESC_Name":
                        return "Used for menus and logs.";

                    case "Description":
                        return "2. Description";

                    case "DESC_Desc":
                        return "Used internal only.";

                    case "DialogInfo":
                        return "Schema changes in the end system are only available after the schema has been updated in VELTEVIK.";

                    case "DefaultAdapterName":
                        return "Template of Connections";

                    case "ErrorName":
                        return "Name is missing.";

                    case "ReadProgress":
                        return "{0} of {1} records loaded";

                    case "NoChanges":
                        return "No changes found. Skip writing.";

                    case "NotNillable":
                        return "Field {0} is required.";

                    case "ErrorLength":
                        return "Field {0} is limited to {1} characters. Current value has {2} characters ({3}).";

                    case "Readonly":
                        return "Field {0} is readonly.";
                }
            }

            // Keys not matched above, for example CAT_Common, reach this fallback.
            return GlobalLocalizedStrings.Localize(Key);
        }

        /// <summary>
        /// Backing store for Params. The setter accepts null, so each parameter method checks for
        /// null before using it.
        /// </summary>
        private List<VeltevikParam> _Params = new List<VeltevikParam>();

        /// <summary>
        /// Starts with empty Params and SchemaObjects, ConnectionTypes.NONE and an empty
        /// InternalName, so ToString returns Name alone. DialogInfo is localized with the culture
        /// current at construction. SupportedVersionList stays null.
        /// </summary>
        public ConnectionBase()
        {
            this.HasChanged = false;
            this.Params = new List<VeltevikParam>();
            this.SchemaObjects = new List<VeltevikSchemaObject>();
            this.ConnectionType = ConnectionTypes.NONE;
            this.InternalName = "";
            this.DialogInfo = GetLocalizedString("DialogInfo");
        }

        /// <summary>
        /// Copies ID, Name, InternalName and ConnectionType only. Params starts as the empty list
        /// from its field initializer, while SchemaObjects, DialogInfo and both callbacks stay
        /// null. Copy duplicates every serialized member instead.
        /// </summary>
        public ConnectionBase(ConnectionBase Connection)
        {
            this.ID = Connection.ID;
            this.Name = Connection.Name;
            this.InternalName = Connection.InternalName;
            this.ConnectionType = Connection.ConnectionType;
        }

        /// <summary>
        /// Runtime type of the instance, so a derived connection reports its own class.
        /// </summary>
        [Browsable(false)]
        public Type Type { get { return GetType(); } }

        [LocalizedDisplayName(typeof(ConnectionBase), "ID")]
        [LocalizedCategory(typeof(ConnectionBase), "CAT_Common")]
        [ReadOnly(true)]
        public int ID { get; set; }

        /// <summary>
        /// Change flag. The default constructor clears it, and XmlIgnore keeps it out of XML
        /// serialization.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool HasChanged { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public bool ForceSchemaRefresh { get; set; }

        [Browsable(false)]
        public ConnectionTypes ConnectionType { get; set; }

        [Browsable(false)]
        public List<VeltevikSchemaObject> SchemaObjects { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public List<string> SupportedVersionList { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public string DialogInfo { get; set; }

        /// <summary>
        /// Same text as ToString: "Sales (prod)", or just "Sales" when InternalName is empty.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string DisplayName { get { return ToString(); } }
        [LocalizedDisplayName(typeof(ConnectionBase), "Name")]
        [LocalizedCategory(typeof(ConnectionBase), "CAT_Common")]
        [LocalizedDescription(typeof(ConnectionBase), "DESC_Name")]
        public string Name { get; set; }

        [LocalizedDisplayName(typeof(ConnectionBase), "Description")]
        [LocalizedCategory(typeof(ConnectionBase), "CAT_Common")]
        [LocalizedDescription(typeof(ConnectionBase), "DESC_Desc")]
        public string InternalName { get; set; }

        /// <summary>
        /// The two version queries default to empty strings. Close does nothing. Every member from
        /// GetConnectionSchema through GetConfigControl throws NotImplementedException.
        /// </summary>
        public virtual string GetVersion() { return ""; }
        public virtual string GetSystemVersion() { return ""; }
        public virtual void Close() { }
        public virtual Dictionary<string, string> GetConnectionSchema() { throw new NotImplementedException(); }
        public virtual VeltevikQueryResult GetQuerySchema(VeltevikQuery Query) { throw new NotImplementedException(); }
        public virtual VeltevikQueryResult GetQueryData(VeltevikQuery Query, VeltevikDataMapping DataMapping) { throw new NotImplementedException(); }
        public virtual List<VeltevikObject> GetData(VeltevikSchemaObject SchemaObject, List<VeltevikParam> GetParams) { throw new NotImplementedException(); }
        public virtual VeltevikObject SetData(VeltevikObject SetObject, VeltevikSchemaObject SchemaObject, out Exception InnerException) { throw new NotImplementedException(); }
        public virtual List<VeltevikObject> SetData(VeltevikObject SetObject, VeltevikSchemaObject SchemaObject, List<VeltevikParam> SetParams) { throw new NotImplementedException(); }
        public virtual Exception Validate() { throw new NotImplementedException(); }
        public virtual IVeltevikConfigControl<ConnectionBase> GetConfigControl() { throw new NotImplementedException(); }

        /// <summary>
        /// Deep copy made by serializing to XML and deserializing back. The runtime type is passed
        /// as the extra type list for both steps so the members of a derived connection are
        /// handled. Members marked XmlIgnore, such as LogMethod, GetCancellationPending and
        /// HasChanged, are left out of the XML.
        /// </summary>
        public ConnectionBase Copy()
        {
            try
            {
                return VeltevikUtils.DeserializeFromXml<ConnectionBase>(VeltevikUtils.SerializeIntoXml<ConnectionBase>(this, new Type[] { GetType() }), new Type[] { GetType() });
            }
            catch (Exception e)
            {
                // Any failure is rethrown wrapped, with the connection's ToString text in the
                // message.
                throw new Exception("Copy connection: " + this.ToString(), e);
            }
        }

        /// <summary>
        /// Name "CRM" with InternalName "test" gives "CRM (test)". With InternalName null or empty
        /// the result is Name itself, which may be null.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(InternalName))
            {
                return this.Name + " (" + this.InternalName + ")";
            }
            else
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Forwards a message to LogMethod with no object attached. It does nothing while no logger
        /// is set.
        /// </summary>
        public void OnMessage(Const.MessageLevels level, string message)
        {
            if (LogMethod != null) LogMethod(level, message, null);
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool CancellationPending
        {
            // The delegate is called again on every read, so the value can change during a long
            // operation.
            get { return GetCancellationPending != null ? GetCancellationPending() : false; }
        }

        #region IdentifiableObject Members

        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        /// <summary>
        /// Returns the value of the first param whose Name matches exactly and case-sensitively,
        /// rendered with ToVeltevikString. A null list or an unknown name gives "". SetParam and
        /// RemoveParam match names ignoring case instead.
        /// </summary>
        public string GetParam(string Name)
        {
            if (_Params == null) return "";
            VeltevikParam p = _Params.Find(item => item.Name == Name);
            if (p != null)
            {
                return p.Value.ToVeltevikString();
            }
            return "";
        }

        /// <summary>
        /// Typed lookup with the same case-sensitive match. A null list, an unknown name or a null
        /// value returns defaultValue.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (_Params == null) return defaultValue;
            VeltevikParam p = _Params.Find(item => item.Name == Name);
            if (p != null && p.Value != null)
            {
                // Values already of type T are cast directly. For a nullable T a value of the
                // underlying type is cast directly; other values are converted to the underlying type.
                if (p.Value.GetType() == typeof(T) || p.Value.GetType() == Nullable.GetUnderlyingType(typeof(T))) return (T)p.Value;
                try
                {
                    // For example, a stored string "42" with T int? is converted to int 42 and
                    // cast to int?. A stored "abc" with T int fails, and the error is wrapped with
                    // the ERR_GetParam text, the value, its type and T.
                    return (T)Convert.ChangeType(p.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"), p.Value, p.Value.GetType(), typeof(T)), e);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Adds a param, or overwrites the value of the first one whose name matches ignoring case.
        /// The stored name keeps its casing, so SetParam("timeout", ...) on an existing "Timeout"
        /// updates that entry.
        /// </summary>
        public void SetParam(string Name, string Value)
        {
            if (_Params == null)
                _Params = new List<VeltevikParam>();
            VeltevikParam p = _Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (p == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
                return;
            }
            p.Value = Value;
        }

        /// <summary>
        /// Same add-or-update as the string overload, but it stores Value as T without conversion.
        /// </summary>
        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null)
                _Params = new List<VeltevikParam>();
            VeltevikParam p = _Params.Find(item => item.Name.ToLower() == Name.ToLower());
            if (p == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
                return;
            }
            p.Value = Value;
        }

        /// <summary>
        /// Parses Value into T with Convert.ChangeType and stores the typed result. If conversion
        /// throws, for example "abc" for int or any nullable T, which Convert.ChangeType rejects,
        /// defaultValue is stored instead. If that also throws, the raw string is stored.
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
        /// Removes only the first param that matches Name ignoring case. It does nothing when the
        /// list is null or no param matches.
        /// </summary>
        public void RemoveParam(string Name)
        {
            if (_Params != null)
            {
                VeltevikParam p = _Params.Find(item => item.Name.ToLower() == Name.ToLower());
                if (p != null)
                {
                    _Params.Remove(p);
                }
            }
        }

        /// <summary>
        /// The enum overloads use the member name as the param name, so they share entries with
        /// string-keyed calls that use the same name.
        /// </summary>
        public string GetParam(DefaultParamNames ParamName) { return GetParam(ParamName.ToString()); }

        public T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T)) { return GetParam<T>(ParamName.ToString(), defaultValue); }
        public void SetParam(DefaultParamNames ParamName, string Value) { SetParam(ParamName.ToString(), Value); }
        public void SetParam<T>(DefaultParamNames ParamName, T Value) { SetParam(ParamName.ToString(), Value); }
        public void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T)) { SetParam(ParamName.ToString(), Value, defaultValue); }
        public void RemoveParam(DefaultParamNames ParamName) { RemoveParam(ParamName.ToString()); }
        #endregion

        /// <summary>
        /// Virtual, so a derived connection may replace the template label shown in the grid.
        /// </summary>
        [LocalizedDisplayName(typeof(ConnectionBase), "AdapterName")]
        [LocalizedCategory(typeof(ConnectionBase), "CAT_Common")]
        public virtual string AdapterName { get { return GetLocalizedString("DefaultAdapterName"); } }
        /// <summary>
        /// Wraps GetConfigControl in a one-element list, so on the base type it throws
        /// NotImplementedException unless GetConfigControl is overridden.
        /// </summary>
        public virtual List<IVeltevikConfigControl<ConnectionBase>> GetAllConfigControls()
        {
            return new List<IVeltevikConfigControl<ConnectionBase>> {
                GetConfigControl()
            };
        }
    }
}
