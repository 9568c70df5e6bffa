/*
 * Holds the status and progress counters of one data service run, identified by ServiceId.
 * StatusName derives a display text from Status on each read. ToString joins the upper-cased
 * status with localized counter labels into one line.
 */
using System;
using System.Xml.Serialization;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Progress counters of one data service run (mappings), as VeltevikProcessStatus for processes.
    /// </summary>
    [Serializable()]
    public class VeltevikDataServiceStatus
    {
        public VeltevikDataServiceStatus() { }

        public DataServiceStatusTypes Status { get; set; }
        public int ServiceId { get; set; }
        public int CountTotal { get; set; }
        public int CountSuccessful { get; set; }
        public int CountFailed { get; set; }
        public int CountDone { get; set; }
        public int CountRemaining { get; set; }

        /// <summary>
        /// The value is computed from Status on every read, so it is left out of XML serialization
        /// and only Status itself is stored.
        /// </summary>
        [XmlIgnore()]
        public string StatusName
        {
            get { return Status.GetEnumDescription(); }
        }

        public override string ToString()
        {
            // The upper-cased status is placed directly before the first label, and CountDone is
            // not included. With counts 10, 7, 2 and 1, the text reads: status, then the Total
            // label ": 10, ", the Successful label ": 7, ", the Failed label ": 2, ", then the
            // Remaining label " 1".
            return Status.ToString().ToUpper() +
                    string.Format(GlobalLocalizedStrings.Localize("COL_Total") + ": {0}, " +
                                    GlobalLocalizedStrings.Localize("COL_Successful") + ": {1}, " +
                                    GlobalLocalizedStrings.Localize("COL_Failed") + ": {2}, " +
                                    GlobalLocalizedStrings.Localize("COL_Remaining") + " {3}", CountTotal, CountSuccessful, CountFailed, CountRemaining);
        }
    }
}
