/*
 * Lists the comparison operators a query filter can use, each tagged with a German and an English
 * label through LocalizedEnumDescription. Every value is set explicitly, so each member keeps its
 * integer even if the members are reordered.
 */
namespace VELTEVIK.Types
{
/// <summary>
/// Defines filter types of VELTEVIK queries.
/// </summary>
public enum QueryFilterOperatorTypes
{
	/// <summary>
	/// NONE is 0, so an unset field of this type holds NONE.
	/// </summary>
	[LocalizedEnumDescription("Keine", "None")]
	NONE = 0,
	[LocalizedEnumDescription("ist gleich", "equal")]
	EQUAL = 1,
	[LocalizedEnumDescription("größer als", "greater than")]
	GREATER = 2,
	[LocalizedEnumDescription("kleiner als", "lower than")]
	LOWER = 3,
	[LocalizedEnumDescription("enthält", "contains")]
	CONTAINS = 4,
	[LocalizedEnumDescription("enthält nicht", "not contains")]
	NOTCONTAINS = 5,
	[LocalizedEnumDescription("beginnt mit", "starts with")]
	STARTSWITH = 6,
	[LocalizedEnumDescription("endet mit", "ends with")]
	ENDSWITH = 7,
	[LocalizedEnumDescription("ungleich", "not equal")]
	NOTEQUAL = 8,
	/// <summary>
	/// GREATEROREQUAL and LOWEROREQUAL sit at 9 and 10, after NOTEQUAL, not next to GREATER and
	/// LOWER.
	/// </summary>
	[LocalizedEnumDescription("größer als oder gleich", "greater or equal")]
	GREATEROREQUAL = 9,
	[LocalizedEnumDescription("kleiner als oder gleich", "lower or equal")]
	LOWEROREQUAL = 10,
	[LocalizedEnumDescription("ist Null", "is null")]
	ISNULL = 11,
	[LocalizedEnumDescription("ist nicht Null", "is not null")]
	ISNOTNULL = 12
}
}
