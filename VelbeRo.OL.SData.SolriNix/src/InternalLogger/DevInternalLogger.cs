/*
 * Static facade over one shared ILogger used for diagnostics by the resource handlers. Format
 * overloads build messages with invariant culture. Delegate overloads check the level first, so
 * the message text is only built when Information or Verbose output is enabled.
 */
using System;
using System.Runtime.CompilerServices;
using Sagede.Core.Diagnostics;
using Sagede.Core.Logging;
using System.Globalization;

namespace VelbeRo.OL.SData.SolriNix.InternalLogger {
	/// <summary>
	/// Writes to the system log under the category "SDataGarviTra".
	/// </summary>
	internal static class DevInternalLogger {
		private static readonly ILogger Logger = LogManager.GetLogger("System","SDataGarviTra");
		/// <summary>
		/// Formats regardless of log level; a data string whose braces do not match args makes
		/// String.Format throw FormatException.
		/// </summary>
		internal static void LogCritical(string data, params object[] args) {
			Logger.Critical(String.Format(CultureInfo.InvariantCulture, data, args));
		}
		internal static void LogError(string data, params object[] args) {
			Logger.Error(String.Format(CultureInfo.InvariantCulture, data, args));
		}
		/// <summary>
		/// Logs the text as given without formatting, so braces inside exception text need no
		/// escaping.
		/// </summary>
		internal static void LogError(string data) {
			Logger.Error(data);
		}
		internal static void LogInformation(string message) {
			if(Logger.ShouldTrace(LoggingLevel.Information)) {
				Logger.Information(message);
			}
		}
		internal static void LogInformation(Func<string> writeMessage) {
			if(Logger.ShouldTrace(LoggingLevel.Information)) {
				Logger.Information(writeMessage());
			}
		}
		internal static void LogInformation(Func<string> writeMessage, string context) {
			if(Logger.ShouldTrace(LoggingLevel.Information)) {
				Logger.Information(writeMessage(), context);
			}
		}
		/// <summary>
		/// start is a HighResolutionTimer.Now() reading taken by the caller. The elapsed ticks are
		/// converted to microseconds and passed, with getInfo's text, to the time message builder.
		/// </summary>
		internal static void LogTime(string measurement, long start, Func<string> getInfo) {
			if(Logger.ShouldTrace(LoggingLevel.Information)) {
				long duration = HighResolutionTimer.GetMicroseconds(HighResolutionTimer.Now() - start);
				Logger.Information(LogMessageBuilder.FormatTimeLogMessage(measurement, duration, getInfo()));
			}
		}
		internal static void LogVerbose(Func<string> writeMessage) {
			if(Logger.ShouldTrace(LoggingLevel.Verbose)) {
				Logger.Verbose(writeMessage());
			}
		}
		internal static void LogWarning(string data, params object[] args) {
			Logger.Warning(String.Format(CultureInfo.InvariantCulture, data, args));
		}
	}
}
