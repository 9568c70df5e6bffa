/*
 * Abstract base that adds two version numbers: a nullable synchronization version kept in the
 * inherited parameter store, and a plain current-version counter, both left out of XML
 * serialization.
 */
using System;
using VELTEVIK.Types;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SF_OL_Processes
{
    [Serializable]
    [DefaultProperty("Name")]
    public abstract class OL_SF : OLSF
    {
        [Category("Zusätzliche Informationen")]
        [DisplayName("Letzte Datensatzversion")]
        [XmlIgnore]
        public int? LAST_SYNCH_VERSION_PROCESS
        {
            get
            {
                // The getter and setter use the same parameter key, so what the setter stores is
                // read back through the inherited store.
                return GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, null);
            }
            set
            {
                SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, value);
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public int CURRENT_OL_VERSION { get; set; } 

        protected OL_SF()
        {
        }
    }
}
