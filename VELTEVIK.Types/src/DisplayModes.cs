using System.Collections.Generic;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid display modes
    /// </summary>
    public enum DisplayModes
    {
        /// <summary>
        /// LIST is the default display mode.
        /// </summary>
        [LocalizedEnumDescription("Liste", "List")]
        LIST,
        [LocalizedEnumDescription("Detail", "Details")]
        DETAIL
    }
}
