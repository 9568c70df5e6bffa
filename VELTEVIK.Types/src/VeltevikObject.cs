using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types
{
    /// <summary>
    /// A record with columns, id columns and groups. Record equality is decided by the id values
    /// alone.
    /// </summary>
    [Serializable]
    public class VeltevikObject : IVeltevikDynamicParamsObject, IEquatable<VeltevikObject>
    {
        private List<VeltevikParam> _Params = new List<VeltevikParam>();
        /// <summary>
        /// Initializes a new instance of the Object class.
        /// </summary>
        public VeltevikObject()
        {
            Name = "";
            Columns = new List<VeltevikColumn>();
            IdColumns = new List<VeltevikColumn>();
            ObjectGroups = new List<VeltevikObjectGroup>();
        }

        /// <summary>
        /// Initializes a new instance of the Object class.
        /// </summary>
        public VeltevikObject(string _Name)
            : this()
        {
            Name = _Name;
        }


        /// <summary>
        /// Gets or sets the name of Table or Entity.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Link Type property.
        /// </summary>
        public string LinkType { get; set; }


        /// <summary>
        /// Gets or sets the Columns property.
        /// </summary>
        public List<VeltevikColumn> Columns { get; set; }


        /// <summary>
        /// Gets or sets the IdColumns property.
        /// </summary>
        public List<VeltevikColumn> IdColumns { get; set; }


        /// <summary>
        /// Gets or sets the UpdatedDateColumn property.
        /// </summary>
        public VeltevikColumn UpdatedDateColumn { get; set; }


        /// <summary>
        /// Gets or sets the ObjectGroups property.
        /// </summary>
        public List<VeltevikObjectGroup> ObjectGroups { get; set; }


        /// <summary>
        /// Gets a bool value that show if the seleceted object was added or edited.
        /// </summary>
        public bool IsNewObject
        {
            // A record counts as new when none of its id columns has a value. An empty IdColumns
            // list also counts as new.
            get
            {
                if (IdColumns.Find(item => (item.HasValue)) != null) return false;
                return true;
            }
        }

        /// <summary>
        /// Gets a bool value that show if the seleceted object has any information.
        /// </summary>
        public bool HasValue
        {
            get
            {
                if (Columns.Find(item => (item.HasValue)) != null) return true;
                return false;
            }
        }

        /// <summary>
        /// Gets a bool value that show if the seleceted object or it's groups was updated.
        /// </summary>
        public bool IsUpdated
        {
            // This includes changes in the object groups, while IsObjectUpdated checks only the
            // object's own columns.
            get
            {
                if ((Columns.Find(item => (item.IsUpdated()))) != null
                    || (ObjectGroups.Find(item => (item.IsUpdated))) != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a bool value that show if the seleceted object was updated.
        /// </summary>
        public bool IsObjectUpdated
        {
            get
            {
                if ((Columns.Find(item => (item.IsUpdated()))) != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the column at the given position.
        /// </summary>
        public VeltevikColumn this[int Index]
        {
            // An index outside the range returns null instead of throwing, and the setter ignores
            // it.
            get
            {
                if (Columns != null && Columns.Count > Index && Index >= 0)
                {
                    return Columns[Index];
                }
                else { return null; }
            }
            set
            {
                if (Columns != null && Columns.Count > Index && Index >= 0)
                {
                    Columns[Index] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the column with the given name.
        /// </summary>
        public VeltevikColumn this[string Name]
        {
            get
            {
                return Columns.Find(item => (item.Name.ToLower() == Name.ToLower()));
            }
            // When no column has the name, the value is appended. Names are matched ignoring case,
            // and the appended value is not checked against the key.
            set
            {
                int Index = Columns.FindIndex(item => (item.Name.ToLower() == Name.ToLower()));

                if (Index > -1)
                {
                    Columns[Index] = value;
                }
                else
                {
                    Columns.Add(value);
                }
            }
        }


        /// <summary>
        /// Gets the name of Table or Entity.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Copies all information in Object, ObjectGroups and Columns.
        /// </summary>
        public VeltevikObject Copy()
        {
            // A deep copy made by an XML round trip. XmlIgnore members and non-public state are
            // not kept.
            try { return VeltevikUtils.DeserializeFromXml<VeltevikObject>(VeltevikUtils.SerializeIntoXml<VeltevikObject>(this)); }
            catch (Exception ex) { throw new Exception("Copy Object: " + ToString(), ex); }
        }


        /// <summary>
        /// Returns the information of Object, ObjectGroups and Columns as XML string.
        /// </summary>
        public string ToXmlString()
        {
            try { return VeltevikUtils.SerializeIntoXml<VeltevikObject>(this); }
            catch (Exception ex) { throw new Exception("ToXmlString: " + ToString(), ex); }
        }

        #region [ Dynamic Params ]

        [Browsable(false)]
        public List<VeltevikParam> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }

        /// <summary>
        /// The lookup here is case-sensitive, while SetParam and RemoveParam ignore case. Returns
        /// "" when the parameter is missing.
        /// </summary>
        public string GetParam(string Name)
        {
            if (_Params == null) return "";
            VeltevikParam ObjectParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (ObjectParam != null)
            {
                return ObjectParam.Value.ToVeltevikString();
            }
            return "";
        }

        /// <summary>
        /// If the value already has the type of T or of its underlying type, it is cast directly. Otherwise Convert.ChangeType is used, and
        /// a failure is rethrown with the value and the types. If the parameter is missing or null,
        /// defaultValue is returned.
        /// </summary>
        public T GetParam<T>(string Name, T defaultValue = default(T))
        {
            if (_Params == null) return defaultValue;
            VeltevikParam objectParam = _Params.Find(delegate(VeltevikParam item) { return item.Name == Name; });
            if (objectParam != null && objectParam.Value != null)
            {
                Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (objectParam.Value.GetType() == typeof(T) || objectParam.Value.GetType() == targetType)
                {
                    return (T)objectParam.Value;
                }
                try
                {
                    return (T)Convert.ChangeType(objectParam.Value, targetType);
                }
                catch (Exception e)
                {
                    throw new Exception(
                        string.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"),
                           objectParam.Value, objectParam.Value.GetType(), typeof(T)), e);
                }
            }
            return defaultValue;
        }

        public void SetParam(string Name, string Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            // Names are matched without regard to case, so a differently cased name overwrites the
            // existing entry.
            VeltevikParam ObjectParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (ObjectParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                ObjectParam.Value = Value;
            }
        }

        public void SetParam<T>(string Name, T Value)
        {
            if (_Params == null) _Params = new List<VeltevikParam>();
            VeltevikParam ObjectParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
            if (ObjectParam == null)
            {
                _Params.Add(new VeltevikParam(Name, Value));
            }
            else
            {
                ObjectParam.Value = Value;
            }
        }

        /// <summary>
        /// Stores the converted value, otherwise defaultValue, otherwise the raw string.
        /// </summary>
        public void SetParam<T>(string Name, string Value, T defaultValue = default(T))
        {
            try
            {
                SetParam(Name, (T)Convert.ChangeType(Value, typeof(T)));
            }
            catch (Exception)
            {
                try
                {
                    SetParam(Name, defaultValue);
                }
                catch (Exception)
                {
                    SetParam(Name, Value);
                }
            }
        }

        public void RemoveParam(string Name)
        {
            if (_Params != null)
            {
                VeltevikParam ObjectParam = _Params.Find(delegate(VeltevikParam item) { return item.Name.ToLower() == Name.ToLower(); });
                if (ObjectParam != null) _Params.Remove(ObjectParam);
            }
        }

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

        /// <summary>
        /// Two objects are equal when their id column lists give the same text, ignoring case in
        /// the current culture. The name and the other columns do not count. Two new objects with
        /// no id values compare as equal.
        /// </summary>
        public bool Equals(VeltevikObject Other)
        {
            // If parameter is null return false.
            if (Other == null)
                return false;

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, Other))
                return true;

            // The text for both sides comes from VeltevikUtils.ColumnListToString, so the order of the
            // id columns matters.
            string IdValueText = VeltevikUtils.ColumnListToString(Other.IdColumns);
            string CurrentIdValueText = VeltevikUtils.ColumnListToString(this.IdColumns);

            // Return true if the fields match.
            return string.Equals(IdValueText, CurrentIdValueText, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The hash is taken from the same id text, ignoring case in the current culture as
        /// Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            string IdValueText = VeltevikUtils.ColumnListToString(this.IdColumns);
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(IdValueText);
        }
        #endregion [ Dynamic Params ]
    }
}
