using System.Collections.Generic;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides access to available annex1 servers.
/// </summary>
public interface IVeltevikProvidesServerChoice
{
	/// <summary>
	/// Provides a list of all available annex1 servers.
	/// </summary>
	List<GarriVioInfo> AvailableServers { get; set; }
}
}
