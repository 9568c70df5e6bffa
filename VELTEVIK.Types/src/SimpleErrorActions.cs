using VELTEVIK.Types;

namespace VELTEVIK.Types
{
/// <summary>
/// Denotes the different error actions when a VELTEVIK service aborts with an error.
/// </summary>
public enum SimpleErrorActions
{
	/// <summary>
	/// IGNORE is 2 here and in ServiceErrorActions. The repeat members differ in meaning between
	/// the two.
	/// </summary>
	[LocalizedEnumDescription("Ausführung einmal wiederholen", "Repeat execution once")]
	REPEAT_ONCE = 0,

	[LocalizedEnumDescription("Ausführung fortlaufend wiederholen", "Repeat execution continuously")]
	REPEAT = 1,

	[LocalizedEnumDescription("Fehler ignorieren", "Ignore errors")]
	IGNORE = 2

}
}
