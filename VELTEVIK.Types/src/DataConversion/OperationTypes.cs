using System;
using System.Windows.Forms;
using VELTEVIK.Types;

namespace VELTEVIK.Types.DataConversion
{
/// <summary>
/// Denotes available operation types.
/// </summary>
public enum OperationTypes
{
	/// <summary>
	/// Upper/Lower case converter.
	/// </summary>
	UpperLowerCase,
	/// <summary>
	/// Trim converter. Removes leading and trailing whitespaces.
	/// </summary>
	Trim,
	/// <summary>
	/// Regular expression converter.
	/// </summary>
	RegEx,
	/// <summary>
	/// Phone number splitter.
	/// </summary>
	SplitPhone,
	/// <summary>
	/// Character encoding conversion.
	/// </summary>
	ChangeEncoding,
	/// <summary>
	/// Mergers.
	/// </summary>
	Merge,
	/// <summary>
	/// Replace converter.
	/// </summary>
	Replace,
	/// <summary>
	/// Mapping tables.
	/// </summary>
	ValueMapping,
	/// <summary>
	/// Reads data from data bases.
	/// </summary>
	PatternMatching,
	/// <summary>
	/// Extracts text from RTF.
	/// </summary>
	RtfExtract,
	/// <summary>
	/// Converts strings to .NET-types.
	/// </summary>
	TypeParsing,
	/// <summary>
	/// Converts OADate to a date value.
	/// </summary>
	FromOADate,
	/// <summary>
	/// Reads entries from the parameter container.
	/// </summary>
	Parameter,
	/// <summary>
	/// Copies field contents.
	/// </summary>
	Copy,
	/// <summary>
	/// Evaluates field contents.
	/// </summary>
	FieldDecision,
	/// <summary>
	/// Splits name fields.
	/// </summary>
	SplitName,
	/// <summary>
	/// Obsolete.
	/// </summary>
	GetData,
	/// <summary>
	/// Requests machine tag data.
	/// </summary>
	CaptionCode,
	/// <summary>
	/// Executes scripts.
	/// </summary>
	CSScript
}
}
