using VELTEVIK.Types;

namespace VELTEVIK.Types
{
/// <summary>
/// Enumerates VELTEVIK login user languages.
/// </summary>
public enum UserLanguages
{
	/// <summary>
	/// DE is 0, so an unset language defaults to German.
	/// </summary>
	[LocalizedEnumDescription("Deutsch", "German")]
	DE,
	[LocalizedEnumDescription("Englisch", "English")]
	EN
}
}
