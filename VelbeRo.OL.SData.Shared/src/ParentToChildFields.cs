using System.Collections.Generic;

namespace VelbeRo.OL.SData.Shared
{
    /// <summary>
    /// Container class used to store parent to child key field association.
    /// </summary>
    public class ParentToChildFields : List<string>
    {
    }
}
