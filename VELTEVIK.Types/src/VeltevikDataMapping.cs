/*
 * Pairs a source record id with a target record id for one process, with the last sync date, a
 * deleted flag, the synced data object and a list of named parameters. The parameter list is
 * reachable as both LastSynchInfo and Params; both read and write the same _Params field, and
 * since Params is XmlIgnore the list appears in XML only under LastSynchInfo. What the GetParam,
 * SetParam and RemoveParam methods store is therefore what gets serialized as the last sync
 * information.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types
{
    // Used to map synchronized records between the source and target database
    [Serializable]
    public class VeltevikDataMapping : IVeltevikDynamicParamsObject
    {
        private List<VeltevikParam> _Params = new List<VeltevikParam>();
        /// <summary>
        /// A new mapping has ID 0 and is not marked deleted; LastSyncDate stays DateTime.MinValue
        /// and both record ids stay null until assigned.
        /// </summary>
        public VeltevikDataMapping()
        {
            ID = 0;
            TargetIsDeleted = false;
        }

        public int ID { get; set; }

        public int ProcessId { get; set; }

        public string Description { get; set; }

        public string SourceRecordId { get; set; }

        public string TargetRecordId { get; set; }

        public DateTime LastSyncDate { get; set; }

        public bool TargetIsDeleted { get; set; }

        /// <summary>
        /// Assigning here also replaces the list seen by Params and by every parameter method.
        /// </summary>
        public List<VeltevikParam> LastSynchInfo
        {
            get { return _Params; }
            set { _Params = value; }
        }

        public VeltevikObject DataObject { get; set; }

        [XmlIgnore]
        public string ProcessName { get; set; }
        
        [XmlIgnore]
        public string TargetIsDeletedName
        {
            get
            {
                // Display text for the flag, localized through the "Yes" and "No" keys.
                if (TargetIsDeleted) { return GlobalLocalizedStrings.Localize("Yes"); } else { return GlobalLocalizedStrings.Localize("No"); }
            }
        }

        #region [ Dynamic Params ]

        [Browsable(false)]
        [XmlIgnore]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        public string GetParam(string Name)
        {
            // A null list, or no entry with exactly this name, gives an empty string.
            if (_Params == null) return "";
            // Case-sensitive match, whereas SetParam and RemoveParam ignore case.
            VeltevikParam MappingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (MappingParam != null)
            {
                return MappingParam.Value.ToVeltevikString();
            }
            return "";
        }

        /// <summary>
        /// If T is nullable, its underlying type is the conversion target. Convert.ChangeType is used, and
        /// a failure is rethrown with the value and the types. If the parameter is missing or null,
        /// defaultValue is returned.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (_Params == null) return defaultValue;
            VeltevikParam mappingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (mappingParam != null && mappingParam.Value != null)
            {
                Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                // For T int?, a stored boxed int matches targetType and is unboxed without
                // Convert; the typeof(T) test covers a non-nullable T.
                if (mappingParam.Value.GetType() == typeof(T) || mappingParam.Value.GetType() == targetType)
                {
                    return (T)mappingParam.Value;
                }
                try
                {
                    return (T)Convert.ChangeType(mappingParam.Value, targetType);
                }
                catch (Exception e)
                {
                    throw new Exception(
                        string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"),
                           mappingParam.Value, mappingParam.Value.GetType(), typeof(T)), e);
                }
            }
            return defaultValue;
        }

        public void SetParam(string Name, string Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            // Add-or-overwrite by name ignoring case; an overwrite keeps the spelling already
            // stored.
            VeltevikParam MappingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (MappingParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                MappingParam.Value = Value;
            }
        }

        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            VeltevikParam MappingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (MappingParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                MappingParam.Value = Value;
            }
        }

        /// <summary>
        /// Tries the converted string first, then defaultValue, and keeps the raw string only if
        /// storing the default also throws. With T bool, "true" stores true and "yes" stores false.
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
                // The first case-insensitive match is removed; a null list or no match does
                // nothing.
                VeltevikParam MappingParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
                if (MappingParam != null) _Params.Remove(MappingParam);
            }
        }

        /// <summary>
        /// Enum overloads use the member name from ToString as the key.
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
