namespace VELTEVIK.Types {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using VELTEVIK.Types.Interfaces;
    /// <summary>
    /// Represents single instance of corresponding data service that is being executed within VELTEVIK service
    /// </summary>
    [Serializable]
    public class VeltevikServiceAction : IVeltevikDynamicParamsObject {
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public VeltevikServiceAction() {
            // ID 0 marks an action that has not yet been stored.
            ID = 0;
            DataServiceId = 0;
            Status = ServiceActionStatus.Pending;
            StartType = ServiceActionStartTypes.Single;
            Params = new List<VeltevikParam>();
            CreatedDate = System.DateTime.Now;
        }

        /// <summary>
        /// Constructor that creates a copy of input service action
        /// </summary>
        /// <param name="baseServiceAction">Original service action to be copyied</param>
        public VeltevikServiceAction(VeltevikServiceAction baseServiceAction) {
            // The copy starts as a new pending run with ID 0 and a fresh CreatedDate; Params and
            // the mapping lists are not copied and stay as empty lists.
            ID = 0;
            Status = ServiceActionStatus.Pending;
            DataServiceId = baseServiceAction.DataServiceId;
            StartType = baseServiceAction.StartType;
            CreatedDate = System.DateTime.Now;
        }
        #endregion

        /// <summary>
        /// ID and DataServiceId are left out of XML serialization, so a deserialized action has
        /// both as 0 until they are set again.
        /// </summary>
        [XmlIgnore]
        public int ID { get; set; }
        [XmlIgnore]
        public int DataServiceId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ExecuteDate { get; set; }
        /// <summary>
        /// Null while the run has not finished.
        /// </summary>
        public Nullable<DateTime> FinishDate { get; set; }
        public ServiceActionStatus Status { get; set; }
        public ServiceActionStartTypes StartType { get; set; }
        /// <summary>
        /// XmlIgnore on a private field has no effect; the public property below is what gets
        /// serialized.
        /// </summary>
        [XmlIgnore]
        private List<VeltevikParam> _PlannedMappingIds = new List<VeltevikParam>();
        public List<VeltevikParam> PlannedMappingIds {
            get { return _PlannedMappingIds; }
            set { _PlannedMappingIds = value; }
        }
        [XmlIgnore]
        private List<VeltevikParam> _FailedMappingIds = new List<VeltevikParam>();
        public List<VeltevikParam> FailedMappingIds {
            get { return _FailedMappingIds; }
            set { _FailedMappingIds = value; }
        }

        /// <summary>
        /// Status of the data service for full transfer
        /// </summary>
        public VeltevikDataServiceStatus ServiceStatus {get;set;}
        /// <summary>
        /// Overrided method that converts object to string
        /// </summary>
        /// <returns>String representation of instance</returns>
        public override string ToString() {
            return "Dasq: " + ID + " Dase: " + DataServiceId + " Starttyp: " + StartType.ToString();
        }
        public void RemoveFromList(List<VeltevikParam> list, object id) {
            // Compares by string form, so an id of int 5 also removes a stored "5".
            list.RemoveAll(p=> p.Value.ToVeltevikString() == id.ToVeltevikString());
        }

        [XmlIgnore]
        public string ServiceName { get; set; }

        [XmlIgnore]
        public string StartTypeName {
            get { return StartType.GetEnumDescription(); }
        }

        [XmlIgnore]
        public string StatusName {
            get { return Status.GetEnumDescription(); }
        }
        [XmlIgnore]
        public string ServerGuid { get; set; }
        [XmlIgnore]
        public string ServerName { get; set; }

        #region Dynamic params
        /// <summary>
        /// Params may be replaced with null through the setter, so every accessor below checks for
        /// null first.
        /// </summary>
        List<VeltevikParam> _Params = new List<VeltevikParam>();
        /// <summary>
        /// List of parameters for corresponding data service and additional event parameters.
        /// </summary>
        [Browsable(false)]
        public List<VeltevikParam> Params { get { return _Params; } set { _Params = value; } }


        /// <summary>
        /// Returns VELTEVIK parameter value by input name
        /// </summary>
        /// <param name="Name">Name of the parameter</param>
        /// <returns>Value of the input param or empty string</returns>
        public string GetParam(string Name) {
            if (_Params == null) {
                return "";
            }
            // Lookup here is case sensitive, while SetParam and RemoveParam match names ignoring
            // case, so a value set as "Mode" is not found by GetParam("mode").
            var param = _Params.Find(item => item.Name == Name);
            return (param != null) ? param.Value.ToVeltevikString() : "";
        }

        /// <summary>
        /// Returns VELTEVIK parameter value by input name and converts it into type
        /// </summary>
        /// <typeparam name="T">Type which value should be converted into</typeparam>
        /// <param name="Name">Name of the parameter</param>
        /// <param name="defaultValue">If parameter value cannot be converted, this value will be returned</param>
        /// <returns></returns>
        public T GetParam<T>(string Name, T defaultValue = default(T))  {
            if (_Params == null) {
                return defaultValue;
            }
            var param = _Params.Find(item => item.Name == Name);
            T retVal;
            if ((param != null) && (param.Value != null)) {
                // A stored value of type T, or of the underlying type when T is nullable, is
                // cast directly; other values go through the conversion below.
                if ((param.Value.GetType() == typeof(T)) || (Nullable.GetUnderlyingType(typeof(T)) == param.Value.GetType())) {
                    return (T)param.Value;
                }
                try {
                    // Convert.ChangeType needs IConvertible, so for example a stored string "42"
                    // read as int gives 42, but a string read as a custom class throws.
                    retVal = (T)Convert.ChangeType(param.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                } catch (Exception ex) {
                    // Failed conversions are not swallowed; defaultValue is only used when the
                    // parameter is missing or its value is null.
                    throw new Exception(string.Format(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_GetParam")
                        , param.Value
                        , param.Value.GetType()
                        , typeof(T)), ex);
                }
            } else {
                return defaultValue;
            }
            return retVal;
        }

        /// <summary>
        /// Set VELTEVIK parameter in params collection
        /// </summary>
        /// <param name="Name">Name of VELTEVIK parameter</param>
        /// <param name="Value">Value of VELTEVIK parameter</param>
        public void SetParam(string Name, string Value){
            if (_Params == null) {
                _Params = new List<VeltevikParam>();
            }
            var paramName = Name.ToLower();
            // Names are matched ignoring case, so setting "Mode" after "mode" overwrites the
            // existing entry and keeps the original spelling of its name.
            var param = _Params.Find(item => item.Name.ToLower() == paramName);
            if (param == null) {
                _Params.Add(new VeltevikParam(Name, Value));
            } else {
                param.Value = Value;
            }

        }

        /// <summary>
        /// Set VELTEVIK parameter in params collection with input type
        /// </summary>
        /// <typeparam name="T">Type of the parameter</typeparam>
        /// <param name="Name">Name of VELTEVIK parameter</param>
        /// <param name="Value">Value of VELTEVIK parameter</param>
        public void SetParam<T>(string Name, T Value) {
            if (_Params == null) {
                _Params = new List<VeltevikParam>();
            }
            var paramName = Name.ToLower();
            var param = _Params.Find(item => item.Name.ToLower() == paramName);
            if (param == null) {
                _Params.Add(new VeltevikParam(Name, Value));
            } else {
                param.Value = Value;
            }
        }

        /// <summary>
        /// Set VELTEVIK parameter in params collection and tries set type for it
        /// </summary>
        /// <typeparam name="T">Type of the parameter</typeparam>
        /// <param name="Name">Name of VELTEVIK parameter</param>
        /// <param name="Value">Value of VELTEVIK parameter</param>
        /// <param name="defaultValue">Default value which will be used if input value cannot be converted</param>
        public void SetParam<T>(string Name, string Value, T defaultValue = default(T)) {
            try{
                // Conversion uses the current culture, so "1,5" read as double depends on the
                // thread culture.
                this.SetParam<T>(Name, (T)Convert.ChangeType(Value, typeof(T)));
            } catch (Exception) {
                try {
                    // The fallback is stored with type T; if that also fails, the raw string is
                    // kept so the value is never lost.
                    this.SetParam<T>(Name, defaultValue);
                } catch (Exception) {
                    this.SetParam(Name, Value);
                }
            }
        }

        /// <summary>
        /// Removes input parameter from params collection
        /// </summary>
        /// <param name="Name">Name of the parameter</param>
        public void RemoveParam(string Name) {
            if(_Params != null){
              var nameLow = Name.ToLower();
              var param = _Params.Find(item => item.Name.ToLower() == nameLow);
              if(param != null){
                _Params.Remove(param);
              }
            }
        }

        /// <summary>
        /// These overloads use the enum member name as the parameter name, so renaming a
        /// DefaultParamNames member breaks lookups of values stored under the old name.
        /// </summary>
        public string GetParam(DefaultParamNames ParamName) {
            return this.GetParam((ParamName.ToString()));
        }
        public T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T)) {
            return GetParam((ParamName.ToString()), defaultValue);
        }
        public void SetParam(DefaultParamNames ParamName, string Value) {
            SetParam((ParamName.ToString()), Value);
        }

        public void SetParam<T>(DefaultParamNames ParamName, T Value) {
            SetParam((ParamName.ToString()), Value);
        }

        public void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T)) {
            SetParam<T>((ParamName.ToString()), Value, defaultValue);
        }

        public void RemoveParam(DefaultParamNames ParamName) {
            this.RemoveParam((ParamName.ToString()));
        }

        #endregion

    }

 
}
