using System.Collections.Generic;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides general access to additional object parameters.
/// </summary>
public interface IVeltevikDynamicParamsObject
{
	/// <summary>
	/// Provides a list of parameters.
	/// </summary>
	List<VeltevikParam> Params { get; set; }

	/// <summary>
	/// Returns a parameter if it exists.
	/// </summary>
	/// <param name="Name">The slot name of the parameter.</param>
	/// <returns>The parameter value or null if it does not exist.</returns>
	string GetParam(string Name);
	
	/// <summary>
	/// Returns a parameter if it exists.
	/// </summary>
	/// <param name="ParamName">The <see cref="DefaultParamNames">type</see> of the parameter.</param>
	/// <returns>The parameter value or null if it does not exist.</returns>
	string GetParam(DefaultParamNames ParamName);

	/// <summary>
	/// Sets a parameter value and creates the parameter if it does not exist.
	/// </summary>
	/// <param name="Name">The slot name of the parameter.</param>
	/// <param name="Value">The parameter value.</param>
	void SetParam(string Name, string Value);

	/// <summary>
	/// Sets a parameter value and creates the parameter if it does not exist.
	/// </summary>
	/// <param name="ParamName">The <see cref="DefaultParamNames">type</see> of the parameter.</param>
	/// <param name="Value">The parameter value.</param>
	void SetParam(DefaultParamNames ParamName, string Value);

	/// <summary>
	/// Removes a parameter from the object.
	/// </summary>
	/// <param name="Name">The slot name of the parameter.</param>
	void RemoveParam(string Name);

	/// <summary>
	/// Removes a parameter from the object.
	/// </summary>
	/// <param name="ParamName">The <see cref="DefaultParamNames">type</see> of the parameter.</param>
	void RemoveParam(DefaultParamNames ParamName);

	/// <summary>
	/// Returns a parameter of generic type.
	/// </summary>
	/// <typeparam name="T">The generic type.</typeparam>
	/// <param name="Name">The slot name of the parameter.</param>
	/// <param name="defaultValue">A default value to take in case the parameter value could not be parsed.</param>
	/// <returns>The parameter value or a default value.</returns>
	T GetParam<T>(string Name, T defaultValue = default(T));

	/// <summary>
	/// Returns a parameter of generic type.
	/// </summary>
	/// <typeparam name="T">The generic type.</typeparam>
	/// <param name="ParamName">The <see cref="DefaultParamNames">type</see> of the parameter.</param>
	/// <param name="defaultValue">A default value to take in case the parameter value could not be parsed.</param>
	/// <returns>The parameter value or a default value.</returns>
	T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T));

	/// <summary>
	/// Sets a parameter of generic type.
	/// </summary>
	/// <typeparam name="T">The generic type.</typeparam>
	/// <param name="Name">The slot name of the parameter.</param>
	/// <param name="Value">The parameter value.</param>
	void SetParam<T>(string Name, T Value);

	/// <summary>
	/// Sets a parameter of generic type.
	/// </summary>
	/// <typeparam name="T">The generic type.</typeparam>
	/// <param name="ParamName">The <see cref="DefaultParamNames">type</see> of the parameter.</param>
	/// <param name="Value">The parameter value.</param>
	void SetParam< T>(DefaultParamNames ParamName, T Value);

	/// <summary>
	/// Sets a parameter with given of generic default type.
	/// </summary>
	/// <typeparam name="T">The generic type.</typeparam>
	/// <param name="Name">The slot name of the parameter.</param>
	/// <param name="Value">The parameter value.</param>
	/// <param name="defaultValue">The default value to take in case the parameter value could not be parsed.</param>
	void SetParam<T>(string Name, string Value, T defaultValue = default(T));

	/// <summary>
	/// Sets a parameter with given of generic default type.
	/// </summary>
	/// <typeparam name="T">The generic type.</typeparam>
	/// <param name="ParamName">The <see cref="DefaultParamNames">type</see> of the parameter.</param>
	/// <param name="Value">The parameter value.</param>
	/// <param name="defaultValue">The default value to take in case the parameter value could not be parsed.</param>
	void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T));
}
}
