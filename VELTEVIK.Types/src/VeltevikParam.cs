/*
 * Pairs a name with a value of any type and compares pairs by their ToVeltevikString forms,
 * ignoring case.
 */
using System;

namespace VELTEVIK.Types
{
    [Serializable()]
    public class VeltevikParam : IEquatable<VeltevikParam>
    {
        public VeltevikParam() { }
        public VeltevikParam(string _Name, object _Value) : this()
        {
            this.Name = _Name;
            this.Value = _Value;
        }

        public VeltevikParam(DefaultParamNames ParamName, object _Value) : this()
        {
            this.Name = ParamName.ToString();
            this.Value = _Value;
        }

        #region Properties
        public string Name { get; set; }
        public object Value { get; set; }

        #endregion

        public override string ToString()
        {
            // Name and Value go through ToVeltevikString, so this formats a parameter whose name or
            // value is null as well.
            return Name.ToVeltevikString() + " : " + Value.ToVeltevikString();
        }

        /// <summary>
        /// The same reference counts as equal. Otherwise names and values are compared as
        /// lower-cased string forms, so values of different types match when their string forms do.
        /// </summary>
        public bool Equals(VeltevikParam Other)
        {
            if (Other == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, Other))
            {
                return true;
            }
            return Name.ToVeltevikString().ToLower() == Other.Name.ToVeltevikString().ToLower() && Value.ToVeltevikString().ToLower() == Other.Value.ToVeltevikString().ToLower();
        }

        /// <summary>
        /// Built only from the lengths of the two string forms, so it ignores case as Equals does,
        /// and many unequal parameters share a value.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.ToVeltevikString().Length + Value.ToVeltevikString().Length;
        }
    }
}
