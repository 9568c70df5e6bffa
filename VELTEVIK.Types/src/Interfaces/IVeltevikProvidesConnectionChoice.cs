using System.Collections.Generic;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides access to available source connections.
/// </summary>
public interface IVeltevikProvidesConnectionChoice
{
	/// <summary>
	/// Provides all available source annex1 connections.
	/// </summary>
	List<ConnectionBase> AvailableSourceConnections { get; set; }
	/// <summary>
	/// Provides all available target annex1 connections.
	/// </summary>
	List<ConnectionBase> AvailableTargetConnections { get; set; }
}
}
