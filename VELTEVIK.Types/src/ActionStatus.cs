/*
 * Tracks how far an action has got in its processing, with German and English labels; Pending is
 * 0, so a default ActionStatus value reads as Pending.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines the processing status of an action
    /// </summary>
    public enum ActionStatus
    {
        [LocalizedEnumDescription("Zu bearbeiten", "Pending")]
        Pending = 0,
        [LocalizedEnumDescription("In Bearbeitung", "In progress")]
        InProgress = 1,
        [LocalizedEnumDescription("Abgeschlossen", "Completed")]
        Complete = 2,
        [LocalizedEnumDescription("Fehler", "Failed")]
        Failed = 3,
        [LocalizedEnumDescription("Abgebrochen", "Canceled")]
        Canceled = 4
    }
}
