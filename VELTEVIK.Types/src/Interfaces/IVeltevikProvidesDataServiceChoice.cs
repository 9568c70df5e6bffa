using System.Collections.Generic;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides access to available data services.
/// </summary>
public interface IVeltevikProvidesDataServiceChoice
{
	/// <summary>
	/// Provides a list of all annex1 data services.
	/// </summary>
	List<DataServiceBase> AvailableDataServices { get; set; }
	/// <summary>
	/// Provides access to the flagged as drill data service (has a drill down action)
	/// </summary>
	PropertyGridEditors.DataServiceChoice DrillService { get; set; }
}
}
