using System;

namespace VelbeRo.OL.SData.Shared
{
    /// <summary>
    /// Used for parameterized expression, where a property is compared
    /// with a value, ie. "lastname" == "Manuel".
    /// Will be written as "lastname" == ?pLastName. 
    /// ParameterName = "LastName", Value = "Manuel", ValueType = typeof(string)
    /// </summary>
    public class ParameterFieldValueTypeItem
    {
        /// <summary>
        /// Holds the parameter name without its SQL prefix; the prefix is added where the SQL is
        /// written.
        /// </summary>
        public string ParameterName { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Type of Value, kept separately so a null Value still has a type to bind with.
        /// </summary>
        public Type ValueType { get; set; }
    }

}
