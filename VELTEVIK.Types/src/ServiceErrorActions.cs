using VELTEVIK.Types;

namespace VELTEVIK.Types
{
/// <summary>
/// Denotes the different error actions when a VELTEVIK service aborts with an error.
/// </summary>
public enum ServiceErrorActions
{
	/// <summary>
	/// Values 0 to 3 are explicit. REPEAT_ALL is 0, so an unset field repeats the whole execution.
	/// </summary>
	[LocalizedEnumDescription("Ausführung sofort einmal komplett wiederholen", "Immediately repeat execution once")]
	REPEAT_ALL = 0,
	[LocalizedEnumDescription("Ausführung sofort einmal differenziell wiederholen", "Immediately repeat execution once differentially")]
	REPEAT_DIFFERENCES = 1,
	[LocalizedEnumDescription("Fehler ignorieren", "Ignore errors")]
	IGNORE = 2,
	[LocalizedEnumDescription("Ausführung nicht erneut einreihen", "Do not reschedule execution")]
	STOP = 3
}
}
