/*
 * Carries the state and counters of one process run, serializable to XML, and renders them as a
 * single localized summary line.
 */
using System;
using System.Xml.Serialization;

namespace VELTEVIK.Types
{
    [Serializable()]
    public class VeltevikProcessStatus
    {
        public VeltevikProcessStatus() { }

        public ProcessStatusTypes Status { get; set; }
        public int ProcessId { get; set; }
        public int CountTotal { get; set; }
        public int CountSuccessful { get; set; }
        public int CountFailed { get; set; }
        public int CountDone { get; set; }
        public int CountRemaining { get; set; }
        public int CountRepeat { get; set; }

        /// <summary>
        /// Derived from Status and read-only, so XML serialization skips it and it is recomputed
        /// after reading.
        /// </summary>
        [XmlIgnore()]
        public string StatusName
        {
            get
            {
                return Status.GetEnumDescription();
            }
        }

        /// <summary>
        /// Gives the upper-cased status name followed by localized labels for the total,
        /// successful, failed, remaining and repeat counts; ProcessId and CountDone are not shown.
        /// </summary>
        public override string ToString()
        {
            return Status.ToString().ToUpper() +
                    string.Format(GlobalLocalizedStrings.Localize("COL_Total") + ": {0}, " +
                                    GlobalLocalizedStrings.Localize("COL_Successful") + ": {1}, " +
                                    GlobalLocalizedStrings.Localize("COL_Failed") + ": {2}, " +
                                    GlobalLocalizedStrings.Localize("COL_Remaining") + " {3}, " +
                                    GlobalLocalizedStrings.Localize("COL_Repeat") + " {4}", CountTotal, CountSuccessful, CountFailed, CountRemaining, CountRepeat);
        }
    }
}
