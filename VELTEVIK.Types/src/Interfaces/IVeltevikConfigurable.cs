namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides general requirements for configurable objects.
/// </summary>
public interface IVeltevikConfigurable<T> where T:class,IVeltevikConfigurable<T>
{
	/// <summary>
	/// Provides the slot name under which this type is meant to be loaded.
	/// </summary>
	string AdapterName { get; }
	/// <summary>
	/// Denotes the object ID.
	/// </summary>
	int ID { get; set; }
	/// <summary>
	/// Denotes the common name of the configurable object.
	/// </summary>
	string Name { get; set; }
	/// <summary>
	/// Can be used to store additional info about this object.
	/// </summary>
	string DialogInfo { get; set; }
	/// <summary>
	/// Indicates if changes were made.
	/// </summary>
	bool HasChanged { get; set; }
	/// <summary>
	/// Provides all controls required to configure an object.
	/// </summary>
	/// <returns>A list of VeltevikConfigControls.</returns>
	System.Collections.Generic.List<IVeltevikConfigControl<T>> GetAllConfigControls();
	/// <summary>
	/// Returns a copy of this configurable object.
	/// </summary>
	/// <returns></returns>
	T Copy();
}
}
