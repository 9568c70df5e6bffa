/*
 * Holds one log entry: creation time, level, optional process, action and service ids, the record
 * concerned, a message and the object being processed. GroupName and the level's description text
 * are kept out of XML.
 */
using System;
using System.Xml.Serialization;
using VELTEVIK.Types.Const;

namespace VELTEVIK.Types
{
    [Serializable]
    public class VeltevikLog
    {
        /// <summary>
        /// Every constructor stamps CreatedDate with local time; none sets Level, which keeps the
        /// enum default.
        /// </summary>
        public VeltevikLog()
        {
            CreatedDate = DateTime.Now;
        }

        public VeltevikLog(VeltevikObject operationObject, string Message)
        {
            LogMessage = Message;
            OperationObject = operationObject;
            CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// Only exception.Message is kept; the stack trace and inner exceptions are not stored, and
        /// a null exception throws here.
        /// </summary>
        public VeltevikLog(VeltevikObject operationObject, Exception exception)
        {
            LogMessage = exception.Message;
            OperationObject = operationObject;
            CreatedDate = DateTime.Now;
        }
        public DateTime CreatedDate { get; set; }

        public int ID { get; set; }

        public MessageLevels Level { get; set; }

        public int? ProcessId { get; set; }

        public int? ActionId { get; set; }

        public int? ServiceId { get; set; }

        public int? ServiceActionId { get; set; }

        public string RecordType { get; set; }

        public string RecordId { get; set; }

        public string LogMessage { get; set; }

        public VeltevikObject OperationObject { get; set; }

        [XmlIgnore]
        public string GroupName { get; set; }

        [XmlIgnore]
        public string LevelName
        {
            get { return VeltevikUtils.GetEnumDescription(Level); }
        }
    }
}
