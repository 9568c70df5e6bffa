using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VELTEVIK.Types
{
    /// <summary>Short description of a data service for lists and query results.</summary>
    [Serializable]
    public class VeltevikDataServiceInfo
    {
        public VeltevikDataServiceInfo() { }

        public VeltevikDataServiceInfo(DataServiceBase DataService)
        {
            ID = DataService.ID;
            Name = DataService.Name;
            SupportExport = DataService.SupportExport;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public bool SupportExport { get; set; }
    }

    /// <summary>The key data of a stored process (its row in Processes).</summary>
    [Serializable]
    public class VeltevikProcessInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int ClientNumber { get; set; }
        public int? SourceConnectionId { get; set; }
        public int? TargetConnectionId { get; set; }
        public string SourceObject { get; set; }
        public string TargetObject { get; set; }

        /// <summary>"ClientNumber - Name", as ProcessBase.ToString without an internal name.</summary>
        public string DisplayName
        {
            get { return ClientNumber.ToVeltevikString() + " - " + Name.ToVeltevikString(); }
        }
    }

    /// <summary>The actions of a process that the Administrator shows with it.</summary>
    [Serializable]
    public class VeltevikProcessExecutionInfo
    {
        public VeltevikProcessExecutionInfo()
        {
            AllActions = new List<VeltevikAction>();
        }

        public List<VeltevikAction> AllActions { get; set; }

        /// <summary>The scheduled action among AllActions that completed last (null if none).</summary>
        [XmlIgnore]
        public VeltevikAction LatestFinishedScheduledAction
        {
            get
            {
                return AllActions == null ? null : AllActions.Where(a => a.StartType == ActionStartTypes.Scheduled && a.Status == ActionStatus.Complete)
                    .OrderByDescending(a => a.ExecuteDate).FirstOrDefault();
            }
        }
    }
}
