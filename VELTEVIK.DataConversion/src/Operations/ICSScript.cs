/*
 * Contract for a script that receives named input values and then runs.
 */
using System.Collections.Generic;

namespace VELTEVIK.DataConversion.Operations
{
    public interface ICSScript
    {
        Dictionary<string, object> InputValues { get; set; }

        void Execute();
    }
}
