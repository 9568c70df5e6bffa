namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid error actions when process errors occur in startup event job
    /// </summary>
    public enum EventErrorActions
    {
        /// <summary>
        /// A narrower set of error actions for the startup event job; its numbers do not match
        /// ErrorActions.
        /// </summary>
        [LocalizedEnumDescription("Ausführung sofort einmal komplett wiederholen", "Immediately repeat execution once")]
        REPEAT_ALL,
        [LocalizedEnumDescription("Fehler ignorieren", "Ignore errors")]
        IGNORE,
        [LocalizedEnumDescription("Ausführung nicht erneut einreihen", "Do not reschedule execution")]
        STOP
    }
}
