namespace VELTEVIK.Types
{
/// <summary>
/// Provides general resource file type.
/// </summary>
public enum ResourceFileTypes
{
	/// <summary>
	/// Denotes a process resource file.
	/// </summary>
	[LocalizedEnumDescription("Prozessvorlage", "Process template")]
	ProcessTemplate,
	/// <summary>
	/// Denotes a service resource file.
	/// </summary>
	[LocalizedEnumDescription("Datendienstvorlage", "Dataservice template")]
	ServiceTemplate,
	/// <summary>
	/// Denotes a CRM component resource file.
	/// </summary>
	[LocalizedEnumDescription("CRM Komponente", "CRM component")]
	CrmComponent,
	/// <summary>
	/// Denotes any other resource file.
	/// </summary>
	[LocalizedEnumDescription("Sonstiges", "Others")]
	Others
}
}
