using System.Windows.Forms;
using Hik.Communication.Scs.Communication.EndPoints;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides general VELTEVIK configuration control interface.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IVeltevikConfigControl<T> where T : class,IVeltevikConfigurable<T>
{
	/// <summary>
	/// Denotes the explicit name of the control.
	/// </summary>
	string DisplayName { get; }
	/// <summary>
	/// Provides the currently selected object.
	/// </summary>
	T SelectedObject { get; set; }
	/// <summary>
	/// Provides the service client for interacting with the service.
	/// </summary>
	IScsServiceClient<IGarriVio> ServiceClient { get; set; }
	/// <summary>
	/// A delegate which gets invoked before the configuration is supposed to be opened.
	/// </summary>
	Delegates.VoidDelegate BeforeOpen { get; set; }
	/// <summary>
	/// A delegate which gets invoked before the configuration is saved.
	/// </summary>
	Delegates.VoidDelegate BeforeSave { get; set; }
	/// <summary>
	/// Is called when a parameter has changed.
	/// </summary>
	event Delegates.VoidDelegate<string,object> ValueChanged;
	/// <summary>
	/// Is called when a configuration has changed.
	/// </summary>
	event Delegates.VoidDelegate<bool,string> StatusChanged;
}
}
