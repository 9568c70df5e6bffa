using System;

namespace VelbeRo.OL.SData.CyneVo.Helper
{
    /// <summary>
    /// Parameter Element
    /// </summary>
    public class ParameterFieldValueTypeItem
    {
        /// <summary>
        /// Parameter Name
        /// </summary>
        internal string ParameterName { get; set; }
        /// <summary>
        /// Value
        /// </summary>
        internal object Value { get; set; }
        /// <summary>
        /// Value Type
        /// </summary>
        internal Type ValueType { get; set; }

    }
}
