/*
 * Carries the outcome of one job run: a result value, a list of messages, an optional exception, a
 * task number, the source object and named dynamic parameters. Messages has only a getter over a
 * list created with the instance, so callers add to that list rather than replace it. SetParam
 * fills the parameter list by case-insensitive name, GetParam reads it by exact name with optional
 * conversion, and RemoveParam drops entries; the DefaultParamNames overloads feed the enum member
 * name into the same methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikJobResult : IVeltevikDynamicParamsObject
    {
        /// <summary>
        /// No constructor sets this, so Result holds the enum's default value until assigned.
        /// </summary>
        private VeltevikJobResultTypes _Result;
        private List<VeltevikMessage> _Messages = new List<VeltevikMessage>();
        private List<VeltevikParam> _Params = new List<VeltevikParam>();

        public VeltevikJobResultTypes Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        public List<VeltevikMessage> Messages
        {
            get { return _Messages; }
        }

        public Exception Error { get; set; }

        public int TaskNumber { get; set; }

        public VeltevikObject SourceObject { get; set; }

        #region [ Dynamic Params ]

        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        public string GetParam(string Name)
        {
            // A null list or no exact-name match gives an empty string.
            if (_Params == null) return "";
            VeltevikParam JobParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (JobParam != null)
            {
                return JobParam.Value.ToVeltevikString();
            }
            return "";
        }

        /// <summary>
        /// A value already of type T is cast without conversion. Otherwise Convert.ChangeType is
        /// used (to the underlying type when T is nullable), and a failed conversion is rethrown
        /// with the value and the types. If the parameter
        /// is missing or null, defaultValue is returned.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (_Params == null) return defaultValue;
            VeltevikParam jobParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (jobParam != null && jobParam.Value != null)
            {
                // The is test also accepts subclasses, interfaces and a boxed int for T int?, so
                // for T object any stored value comes back unchanged.
                if (jobParam.Value.GetType() == typeof(T) || jobParam.Value is T)
                {
                    return (T)jobParam.Value;
                }
                try
                {
                    // Only values of another type reach this point. A stored string "12" read as
                    // long becomes 12, while "x" raises a FormatException that is wrapped below.
                    return (T)Convert.ChangeType(jobParam.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                }
                catch (Exception e)
                {
                    throw new Exception(
                        string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"),
                           jobParam.Value, jobParam.Value.GetType(), typeof(T)), e);
                }
            }
            return defaultValue;
        }

        public void SetParam(string Name, string Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            // Names are matched ignoring case, so differently cased names share one entry.
            VeltevikParam JobParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (JobParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                JobParam.Value = Value;
            }
        }

        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            VeltevikParam JobParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (JobParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                JobParam.Value = Value;
            }
        }

        /// <summary>
        /// When conversion to T throws, falls back to defaultValue and finally to the raw string.
        /// With T int, "7" stores 7 and "seven" stores 0 unless another default is passed.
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

        public void RemoveParam(string Name)
        {
            if (_Params != null)
            {
                // Removes the first entry whose name matches ignoring case; a null list or no
                // match does nothing.
                VeltevikParam JobParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
                if (JobParam != null) _Params.Remove(JobParam);
            }
        }

        /// <summary>
        /// Enum overloads pass ParamName.ToString() as the key.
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
