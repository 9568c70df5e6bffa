using System;
using System.Xml.Serialization;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types
{
    /// <summary>
    /// A named, typed field value that remembers whether it was changed after it was set.
    /// </summary>
    [Serializable]
    public class VeltevikColumn
    {
        private object _Value;
        private bool _IsUpdated;


        /// <summary>
        /// Initializes a new instance of the Column class.
        /// </summary>
        public VeltevikColumn()
        {
            Name = "";
        }


        /// <summary>
        /// Initializes a new instance of the Column class.
        /// </summary>
        public VeltevikColumn(string _Name, ColumnTypes _Type)
            : this()
        {
            Name = _Name;
            ColumnType = _Type;
        }


        /// <summary>
        /// Initializes a new instance of the Column class.
        /// </summary>
        public VeltevikColumn(string _Name, ColumnTypes _Type, object Val)
            : this(_Name, _Type)
        {
            // Setting the backing field directly here means construction never marks the column as
            // updated.
            _Value = Val;
        }


        /// <summary>
        /// Initializes a new instance of the Column class.
        /// </summary>
        public VeltevikColumn(string _Name, ColumnTypes _Type, object Val, bool __IsUpdated)
            : this(_Name, _Type, Val)
        {
            _IsUpdated = __IsUpdated;
        }

        /// <summary>
        /// Gets or sets the Name property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Type property.
        /// </summary>
        public ColumnTypes ColumnType { get; set; }

        /// <summary>
        /// Gets or sets the Value property.
        /// </summary>
        public object Value
        {
            get { return _Value; }
            // A column is marked updated only when the new value differs from the old one, and the
            // flag is never cleared here. The getter of Value is ToVeltevikString-compared, and _Value
            // is read before the assignment.
            set
            {
                // Boolean values are compared by group, not by text. "true", "-1" and "2" count as
                // one group, "false", "0" and "1" as the other. Only a move out of the group the
                // old value belongs to sets the flag, so "true" to "-1" does not, but "true" to
                // "0" does.
                if (ColumnType == ColumnTypes.Boolean)
                {
                    if ((_Value.ToVeltevikString().ToLower() == "true"
                        || _Value.ToVeltevikString().ToLower() == "-1"
                        || _Value.ToVeltevikString().ToLower() == "2") &&
                        (value.ToVeltevikString().ToLower() != "true"
                        && value.ToVeltevikString().ToLower() != "-1"
                        && value.ToVeltevikString().ToLower() != "2")
                        ||
                        (_Value.ToVeltevikString().ToLower() == "false"
                        || _Value.ToVeltevikString().ToLower() == "0"
                        || _Value.ToVeltevikString().ToLower() == "1")
                        && (value.ToVeltevikString().ToLower() != "false"
                        && value.ToVeltevikString().ToLower() != "0"
                        && value.ToVeltevikString().ToLower() != "1"))
                    {
                        _IsUpdated = true;
                    }
                }
                else if (!(_Value.ToVeltevikString().Equals(value.ToVeltevikString())))
                {
                    _IsUpdated = true;
                }
                _Value = value;
            }
        }


        /// <summary>
        /// Gets the HasValue property.
        /// </summary>
        public bool HasValue
        {
            get
            {
                if (Value != null) return true;
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the Order property.
        /// </summary>
        public int Order { get; set; }

        public override string ToString()
        {
            if (Value != null)
            {
                return Name + ": " + Value.ToVeltevikString();
            }
            return Name;
        }

        public bool IsUpdated()
        {
            return _IsUpdated;
        }

        public void SetIsUpdated(bool Value = true)
        {
            _IsUpdated = Value;
        }

        /// <summary>
        /// This sets the value without touching the updated flag, unlike the Value setter.
        /// </summary>
        public void SetValue(object Input)
        {
            _Value = Input;
        }

        /// <summary>
        /// A deep copy made by an XML round trip. Its _IsUpdated is not public, so the copy may not
        /// keep the updated flag.
        /// </summary>
        public VeltevikColumn Copy()
        {
            try { return VeltevikUtils.DeserializeFromXml<VeltevikColumn>(VeltevikUtils.SerializeIntoXml<VeltevikColumn>(this)); }
            catch (Exception ex) { throw new Exception("Copy VeltevikColumn: " + ToString(), ex); }
        }


        /// <summary>
        /// Equality compares only the name, ignoring case, and the column type. The value is not
        /// part of it.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null or types are not equally then return false
            if (obj == null || obj.GetType() != typeof(VeltevikColumn)) return false;
            //cast objects
            VeltevikColumn C = (VeltevikColumn)obj;
            // Return true if the fields match:
            return C.Name.ToLower() == this.Name.ToLower()
                && C.ColumnType == this.ColumnType;
        }

        /// <summary>
        /// The hash is built from the same lowercased name and type as Equals, so the two stay
        /// consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name.ToLower() + ColumnType).GetHashCode();
        }
    }
}
