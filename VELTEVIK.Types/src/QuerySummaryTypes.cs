/*
 * Lists the summary functions of a query, with German and English labels. NONE is 5, not 0, so
 * default(QuerySummaryTypes) is COUNT rather than NONE.
 */
namespace VELTEVIK.Types
{
/// <summary>
/// Defines summary types of VELTEVIK queries.
/// </summary>
public enum QuerySummaryTypes
{
	[LocalizedEnumDescription("Anzahl", "Count")]
	COUNT = 0,
	[LocalizedEnumDescription("Summe", "Sum")]
	SUM = 1,
	[LocalizedEnumDescription("Maximum", "Max")]
	MAX = 2,
	[LocalizedEnumDescription("Minimum", "Min")]
	MIN = 3,
	[LocalizedEnumDescription("Durchschnitt", "Average")]
	AVG = 4,
	[LocalizedEnumDescription("Keine", "None")]
	NONE = 5
}
}
