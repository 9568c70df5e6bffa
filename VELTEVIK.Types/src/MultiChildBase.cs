using System;
using System.Collections.Generic;
using System.ComponentModel;
using VELTEVIK.Types.DataConversion;

namespace VELTEVIK.Types
{
    /// <summary>
    /// A process that writes child records besides its main object; the child records have their
    /// own mappings and conversion steps (edited in ChildMappingControl / ChildConversionControl).
    /// </summary>
    [Serializable]
    public class MultiChildBase : ProcessBase
    {
        public MultiChildBase()
        {
            ChildMappings = new List<VeltevikMapping>();
        }

        [Browsable(false)]
        public List<VeltevikMapping> ChildMappings { get; set; }

        [Browsable(false)]
        public List<OperationBase> ChildConversionSteps { get; set; }
    }
}
