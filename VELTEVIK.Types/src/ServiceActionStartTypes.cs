/*
 * Lists how a service action was started, with German and English labels; Single carries the label
 * Manual and AdHoc the label Single transfer.
 */
using System;
using VELTEVIK.Types;

namespace VELTEVIK.Types
{
/// <summary>
/// Enumerates VELTEVIK service action start types.
/// </summary>
public enum ServiceActionStartTypes
{
	[LocalizedEnumDescription("Manuell", "Manual")]
	Single,
	[LocalizedEnumDescription("Einzelübertragung", "Single transfer")]
	AdHoc,
	[LocalizedEnumDescription("Wiederholung", "Repeat")]
	FailRepeat,
	[LocalizedEnumDescription("Geplant", "Planned")]
	Scheduled
}
}
