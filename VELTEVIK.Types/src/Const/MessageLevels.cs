namespace VELTEVIK.Types.Const
{
    /// <summary>
    /// Message and log levels; lower means more severe (callers keep messages with Level &lt;= the
    /// configured level). Stored by name (config.xml) and as number (log table).
    /// </summary>
    public enum MessageLevels
    {
        Critical = 0,
        Error = 1,
        Warning = 2,
        Message = 3,
        Feedback = 4,
        Debug = 5,
        DebugInfo = 6
    }
}
