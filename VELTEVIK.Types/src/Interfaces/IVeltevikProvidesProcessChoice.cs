using System.Collections.Generic;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides access to available processes.
/// </summary>
public interface IVeltevikProvidesProcessChoice
{
	/// <summary>
	/// Provides a list of all annex1 processes.
	/// </summary>
	List<ProcessBase> AvailableProcesses { get; set; }
}
}
