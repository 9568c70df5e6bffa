using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Hik.Communication.Scs.Communication.EndPoints;
using VELTEVIK.ClientServer.Interfaces;

namespace VELTEVIK.Types.Interfaces
{
/// <summary>
/// Provides configuration control management for configurable VELTEVIK objects.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IVeltevikConfigControlContainer<T>
		where T : class, IVeltevikConfigurable<T>
{
	/// <summary>
	/// Provides the original configuration object.
	/// </summary>
	T OriginalObject { get; set; }
	/// <summary>
	/// Provides the working copy of the original object.
	/// </summary>
	T WorkingObject { get; set; }
	/// <summary>
	/// Indicates if changes where applied to the original object.
	/// </summary>
	bool HasChanges { get; set; }
	/// <summary>
	/// Provides all available source annex1 connections.
	/// </summary>
	List<ConnectionBase> AvailableSourceConnections { get; }
	/// <summary>
	/// Provides all available target annex1 connections.
	/// </summary>
	List<ConnectionBase> AvailableTargetConnections { get; }
	/// <summary>
	/// Provides all annex1 processes.
	/// </summary>
	List<ProcessBase> AvailableProcesses { get; }
	/// <summary>
	/// A delegate that is called when changes shall be applied.
	/// </summary>
	Delegates.ReturnValueDelegateWithProgress<int, T> SaveMethod { get; set; }
	/// <summary>
	/// A delegate that is called to validate changes.
	/// </summary>
	Delegates.ReturnValueDelegate<Exception, T> ValidateMethod { get; set; }
	/// <summary>
	/// Invokes error output.
	/// </summary>
	/// <param name="Exp">Defines the exception parameter.</param>
	void OnError(Exception Exp);
	/// <summary>
	/// Invokes message output.
	/// </summary>
	/// <param name="level">Defines the message level.</param>
	/// <param name="message">Defines the message.</param>
	void OnMessage(Types.Const.MessageLevels level, string message);
	/// <summary>
	/// Invokes action output.
	/// </summary>
	/// <param name="message"></param>
	void OnAction(string message);
	/// <summary>
	/// Invokes the changes event.
	/// </summary>
	/// <param name="changes"></param>
	void OnChanges(bool changes);
}
}
