/*
 * Carries one message with a level, text, sender, process, action and service ids, an optional
 * referenced VeltevikObject and a creation time, and renders it as one log line. The level
 * subclasses add no state. Their string constructors only fix Level and then pass through the base
 * chain. That chain ends in the parameterless constructor, which stamps CreatedDate.
 */
using System;
using VELTEVIK.Types.Const;

namespace VELTEVIK.Types
{
    /// <summary>
    /// A message of a process, data service or the server, sent to clients and written to the
    /// log files and the log table.
    /// </summary>
    [Serializable]
    public class VeltevikMessage
    {
        /// <summary>
        /// All other constructors chain down to this one, so CreatedDate is the local clock time at
        /// construction.
        /// </summary>
        public VeltevikMessage()
        {
            CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// Defaults the level to Message and goes through the two-argument constructor, so the time
        /// is stamped as well.
        /// </summary>
        public VeltevikMessage(string msg) : this(MessageLevels.Message, msg) { }

        public VeltevikMessage(MessageLevels level, string msg) : this()
        {
            Level = level;
            Message = msg;
        }

        /// <summary>
        /// Reference is set after level and text. ToString appends its name and id columns only
        /// when it is not null.
        /// </summary>
        public VeltevikMessage(MessageLevels level, string msg, VeltevikObject reference) : this(level, msg)
        {
            Reference = reference;
        }

        public MessageLevels Level { get; set; }
        public string Message { get; set; }
        public string Sender { get; set; }
        public int ProcessId { get; set; }
        public int ActionId { get; set; }
        public int ServiceId { get; set; }
        public int ServiceActionId { get; set; }
        public VeltevikObject Reference { get; set; }
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// One log line: "dd.MM.yyyy HH:mm:ss [Level] Sender: Message" and the referenced record.
        /// </summary>
        public override string ToString()
        {
            // Level prints as its enum member name. The date text comes from
            // VeltevikUtils.DateTimeToString and the sender text from the ToVeltevikString
            // extension.
            string line = VeltevikUtils.DateTimeToString(CreatedDate) + " [" + Level + "] " + Sender.ToVeltevikString() + ": " + Message;
            if (Reference != null)
                line += " (" + Reference.Name + " " + VeltevikUtils.ColumnListToString(Reference.IdColumns) + ")";
            return line;
        }
    }

    [Serializable]
    public class VeltevikMessageFeedback : VeltevikMessage
    {
        /// <summary>
        /// The parameterless constructor sets only CreatedDate, so Level keeps the default value of
        /// MessageLevels, not Feedback. The same holds for the parameterless constructors of the
        /// other subclasses.
        /// </summary>
        public VeltevikMessageFeedback() { }
        public VeltevikMessageFeedback(string msg) : base(MessageLevels.Feedback, msg) { }
        public VeltevikMessageFeedback(string msg, VeltevikObject reference) : base(MessageLevels.Feedback, msg, reference) { }
    }

    [Serializable]
    public class VeltevikMessageWarning : VeltevikMessage
    {
        public VeltevikMessageWarning() { }
        public VeltevikMessageWarning(string msg) : base(MessageLevels.Warning, msg) { }
        public VeltevikMessageWarning(string msg, VeltevikObject reference) : base(MessageLevels.Warning, msg, reference) { }
    }

    [Serializable]
    public class VeltevikMessageMessage : VeltevikMessage
    {
        public VeltevikMessageMessage() { }
        public VeltevikMessageMessage(string msg) : base(MessageLevels.Message, msg) { }
        public VeltevikMessageMessage(string msg, VeltevikObject reference) : base(MessageLevels.Message, msg, reference) { }
    }

    [Serializable]
    public class VeltevikMessageDebugInfo : VeltevikMessage
    {
        public VeltevikMessageDebugInfo() { }
        public VeltevikMessageDebugInfo(string msg) : base(MessageLevels.DebugInfo, msg) { }
        public VeltevikMessageDebugInfo(string msg, VeltevikObject reference) : base(MessageLevels.DebugInfo, msg, reference) { }
    }

    [Serializable]
    public class VeltevikMessageError : VeltevikMessage
    {
        public VeltevikMessageError() { }
        public VeltevikMessageError(string msg) : base(MessageLevels.Error, msg) { }
        public VeltevikMessageError(string msg, VeltevikObject reference) : base(MessageLevels.Error, msg, reference) { }
    }
}
