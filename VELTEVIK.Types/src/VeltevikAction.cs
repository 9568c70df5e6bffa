/*
 * Holds one action of a process: its ids, dates, status, start type, six record-id lists sorted by
 * outcome, and a list of named dynamic parameters. ID, ProcessId, ProcessName, the server fields
 * and the two display names carry XmlIgnore, so only the dates, status, start type, record-id
 * lists, ProcessStatus and Params reach XML. SetParam adds or overwrites by case-insensitive name,
 * GetParam reads by exact name, and the DefaultParamNames overloads pass the enum member's name as
 * the key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikAction : IVeltevikDynamicParamsObject
    {
        /// <summary>
        /// Each record-id list starts empty and is exposed by a public property with a setter, so
        /// that property is what gets serialized and an assigned list replaces the field's list.
        /// </summary>
        [XmlIgnore] private List<VeltevikParam> _PlannedRecordIds = new List<VeltevikParam>();
        [XmlIgnore] private List<VeltevikParam> _SuccessfullRecordIds = new List<VeltevikParam>();
        [XmlIgnore] private List<VeltevikParam> _SkippedRecordIds = new List<VeltevikParam>();
        [XmlIgnore] private List<VeltevikParam> _WarnedRecordIds = new List<VeltevikParam>();
        [XmlIgnore] private List<VeltevikParam> _FailedRecordIds = new List<VeltevikParam>();
        [XmlIgnore] private List<VeltevikParam> _RepeatRecordIds = new List<VeltevikParam>();
        private List<VeltevikParam> _Params = new List<VeltevikParam>();

        /// <summary>
        /// A new action is pending, starts single and has zero ids; ExecuteDate stays
        /// DateTime.MinValue and FinishDate null until assigned.
        /// </summary>
        public VeltevikAction()
        {
            ID = 0;
            ProcessId = 0;
            Status = ActionStatus.Pending;
            StartType = ActionStartTypes.Single;
            Params = new List<VeltevikParam>();
            CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// Only ProcessId and StartType are taken from baseAction; the copy gets ID 0, pending
        /// status and its own local creation time, while Params and every record-id list stay new
        /// and empty. A null baseAction throws at the ProcessId read.
        /// </summary>
        public VeltevikAction(VeltevikAction baseAction)
        {
            ID = 0;
            Status = ActionStatus.Pending;
            ProcessId = baseAction.ProcessId;
            StartType = baseAction.StartType;
            CreatedDate = DateTime.Now;
        }

        [XmlIgnore]
        public int ID { get; set; }

        [XmlIgnore]
        public int ProcessId { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ExecuteDate { get; set; }

        public DateTime? FinishDate { get; set; }

        public ActionStatus Status { get; set; }

        public ActionStartTypes StartType { get; set; }

        public List<VeltevikParam> PlannedRecordIds
        {
            get { return _PlannedRecordIds; }
            set { _PlannedRecordIds = value; }
        }

        public List<VeltevikParam> SuccessfullRecordIds
        {
            get { return _SuccessfullRecordIds; }
            set { _SuccessfullRecordIds = value; }
        }

        public List<VeltevikParam> SkippedRecordIds
        {
            get { return _SkippedRecordIds; }
            set { _SkippedRecordIds = value; }
        }

        public List<VeltevikParam> WarnedRecordIds
        {
            get { return _WarnedRecordIds; }
            set { _WarnedRecordIds = value; }
        }

        public List<VeltevikParam> FailedRecordIds
        {
            get { return _FailedRecordIds; }
            set { _FailedRecordIds = value; }
        }

        public List<VeltevikParam> RepeatRecordIds
        {
            get { return _RepeatRecordIds; }
            set { _RepeatRecordIds = value; }
        }

        public VeltevikProcessStatus ProcessStatus { get; set; }

        [XmlIgnore]
        public string ProcessName { get; set; }

        [XmlIgnore]
        public string StartTypeName
        {
            get { return VeltevikUtils.GetEnumDescription(StartType); }
        }

        [XmlIgnore]
        public string StatusName
        {
            get { return VeltevikUtils.GetEnumDescription(Status); }
        }

        [XmlIgnore]
        public string ServerGuid { get; set; }

        [XmlIgnore]
        public string ServerName { get; set; }

        public override string ToString()
        {
            // Example: ID 5, ProcessId 3 and start type Single give "Act: 5 Proc: 3 Starttyp:
            // Single", using the enum member name rather than its description.
            return "Act: " + ID + " Proc: " + ProcessId + " Starttyp: " + StartType;
        }

        #region [ Dynamic Params ]

        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        public string GetParam(string Name)
        {
            // A null list can come from the Params setter; every name then reads as an empty
            // string, the same as a missing parameter.
            if (_Params == null) return "";
            // The match is exact and case-sensitive, unlike SetParam and RemoveParam, so a value
            // stored as "Mode" is not found by "mode" here.
            VeltevikParam ServiceParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (ServiceParam != null)
            {
                return ServiceParam.Value.ToVeltevikString();
            }
            return "";
        }

        /// <summary>
        /// If T is nullable, the stored value is converted to its underlying type. Otherwise
        /// Convert.ChangeType is used, e.g. a stored string "5" read as int gives 5. A failed
        /// conversion is rethrown with the value and both types in the message.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (_Params == null) return defaultValue;
            VeltevikParam actionParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (actionParam != null && actionParam.Value != null)
            {
                // A stored boxed int read as int? matches the underlying type and is unboxed here
                // without Convert.
                if (actionParam.Value.GetType() == (Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)))
                {
                    return (T)actionParam.Value;
                }
                try
                {
                    return (T)Convert.ChangeType(actionParam.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                }
                catch (Exception e)
                {
                    throw new Exception(
                        string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"),
                           actionParam.Value, actionParam.Value.GetType(), typeof(T)), e);
                }
            }
            // A missing parameter, or one whose Value is null, yields defaultValue, which is
            // default(T) when omitted.
            return defaultValue;
        }

        public void SetParam(string Name, string Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            // Because the search ignores case, setting "mode" after "Mode" overwrites that entry
            // and keeps the first-stored spelling of the name.
            VeltevikParam ServiceParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (ServiceParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                ServiceParam.Value = Value;
            }
        }

        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            // Same add-or-overwrite rule, but the value keeps its own type, so GetParam<T> of that
            // type later returns it by direct cast.
            VeltevikParam ServiceParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (ServiceParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                ServiceParam.Value = Value;
            }
        }

        /// <summary>
        /// Stores the string converted to T; if Convert.ChangeType throws, defaultValue is stored,
        /// and the raw string only if that store also throws. With T int, "5" stores 5 and "abc"
        /// stores 0.
        /// </summary>
        public void SetParam<T>(string Name, string Value, T defaultValue = default(T))
        {
            try
            {
                SetParam(Name, (T)Convert.ChangeType(Value, typeof(T)));
            }
            catch
            {
                try
                {
                    SetParam(Name, defaultValue);
                }
                catch
                {
                    SetParam(Name, Value);
                }
            }
        }

        /// <summary>
        /// Removes the first entry whose name matches ignoring case; a null list or no match leaves
        /// everything unchanged.
        /// </summary>
        public void RemoveParam(string Name)
        {
            if (_Params != null)
            {
                VeltevikParam ServiceParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
                if (ServiceParam != null) _Params.Remove(ServiceParam);
            }
        }

        /// <summary>
        /// The enum overloads use ParamName.ToString() as the key, so they share entries with
        /// string calls using that exact member name.
        /// </summary>
        public string GetParam(DefaultParamNames ParamName)
        {
            return GetParam(ParamName.ToString());
        }

        public T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T))
        {
            return GetParam(ParamName.ToString(), defaultValue);
        }

        public void SetParam(DefaultParamNames ParamName, string Value)
        {
            SetParam(ParamName.ToString(), Value);
        }

        public void SetParam<T>(DefaultParamNames ParamName, T Value)
        {
            SetParam(ParamName.ToString(), Value);
        }

        public void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T))
        {
            SetParam(ParamName.ToString(), Value, defaultValue);
        }

        public void RemoveParam(DefaultParamNames ParamName)
        {
            RemoveParam(ParamName.ToString());
        }

        #endregion [ Dynamic Params ]
    }
}
