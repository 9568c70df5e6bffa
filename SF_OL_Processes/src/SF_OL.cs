/*
 * Abstract serializable base over OLSF that keeps the last synchronization date in the inherited
 * parameter store and the current one in a plain property.
 */
namespace SF_OL_Processes
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using VELTEVIK.Types;

    [DefaultProperty("Name")]
    [Serializable]
    public abstract class SF_OL : OLSF
    {
        [DisplayName("Letztes Synchronisierungsdatum")]
        [XmlIgnore]
        [Category("Zusätzliche Informationen")]
        public DateTime? LAST_SYNCH_DATE_PROCESS
        {
            // Null is passed as the fallback value for an unset parameter.
            get { return base.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, null); }
            set { base.SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, value); }
        }

        /// <summary>
        /// Unlike the date above, this one has no parameter-store backing and is excluded from XML.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DateTime? CURRENT_SYNCH_DATE { get; set; }

        protected SF_OL()
        {
        }
    }
}
