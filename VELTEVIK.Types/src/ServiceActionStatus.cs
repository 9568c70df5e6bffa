/*
 * Lists service action states, with German and English labels. Canceled has no explicit value, so
 * it takes 4, one past Failed at 3.
 */
using VELTEVIK.Types;

namespace VELTEVIK.Types
{
/// <summary>
/// Enumerates VELTEVIK service action statuses.
/// </summary>
public enum ServiceActionStatus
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
	Canceled
}
}
