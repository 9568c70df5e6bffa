/*
 * Sends all of this service's logging through one logger, fetched once for the fixed pair "System"
 * and "SDataGarviTra". Overloads that take a format and arguments build the text with
 * string.Format under the invariant culture before logging. Overloads that take a Func call it
 * only after ShouldTrace confirms the level is on, so callers can defer costly message building.
 * Overloads that take a context pass it to the logger as the second argument.
 */
using System;
using System.Globalization;

using Sagede.Core.Diagnostics;
using Sagede.Core.Logging;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService
{
    internal static class DevInternalLogger
    {
        private static readonly ILogger Logger = LogManager.GetLogger("System", "SDataGarviTra");

        #region Internal

        /// <summary>
        /// data is a composite format string, so literal braces must be doubled, and a placeholder
        /// index beyond args throws FormatException; formatting runs with no level check.
        /// </summary>
        internal static void LogCritical(string data, params object[] args)
        {
            Logger.Critical(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        internal static void LogError(string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        internal static void LogError(string context, string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture, data, args), context);
        }

        /// <summary>
        /// data is logged as is, so literal braces in it, for example inside exception text, need no escaping.
        /// </summary>
        internal static void LogError(string data)
        {
            Logger.Error(data);
        }

        /// <summary>
        /// A two-string call such as LogError("{0}", someString) binds here rather than to a params
        /// overload, because C# prefers the non-expanded form, so "{0}" becomes the context and
        /// someString the message.
        /// </summary>
        internal static void LogError(string context, string data)
        {
            Logger.Error(data, context);
        }

        internal static void LogInformation(string message)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(message);
        }

        internal static void LogInformation(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(writeMessage());
        }

        internal static void LogInformation(string context, Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(writeMessage(), context);
        }

        /// <summary>
        /// start must be a HighResolutionTimer.Now() reading; the elapsed ticks are converted to
        /// microseconds and combined with measurement and getInfo's text.
        /// </summary>
        internal static void LogTime(string measurement, long start, Func<string> getInfo)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(LogMessageBuilder.FormatTimeLogMessage(measurement,
                                   HighResolutionTimer.GetMicroseconds(HighResolutionTimer.Now() - start), getInfo()));
        }

        internal static void LogVerbose(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
                Logger.Verbose(writeMessage());
        }

        internal static void LogVerbose(string context, Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
                Logger.Verbose(writeMessage(), context);
        }

        internal static void LogWarning(string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        internal static void LogWarning(string context, string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture, data, args), context);
        }

        #endregion
    }
}
