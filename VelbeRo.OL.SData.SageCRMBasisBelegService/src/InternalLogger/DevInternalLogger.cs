using System;
using System.Globalization;

using Sagede.Core.Diagnostics;
using Sagede.Core.Logging;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger
{
    using System;
    using System.Globalization;

    using Sagede.Core.Logging;

    /// <summary>
    /// Implements the internal logger.
    /// </summary>
    internal static class DevInternalLogger
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger("System", "SDataVelbeRoSageCrmBasisBelegService");


        /// <summary>
        /// Logs the critical.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="args">The args.</param>
        internal static void LogCritical(string data, params object[] args)
        {
            // Formatting uses the invariant culture, so numbers and dates in log text look the
            // same on every server.
            Logger.Critical(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="args">The args.</param>
        internal static void LogError(string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">The data.</param>
        /// <param name="args">The args.</param>
        internal static void LogError(string context, string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture, data, args), context);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="data">The data.</param>
        internal static void LogError(string data)
        {
            // Without arguments the text is logged as is, so literal braces need no escaping.
            Logger.Error(data);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">The data.</param>
        internal static void LogError(string context, string data)
        {
            // Literal braces in data need no escaping here either, because it is logged as is.
            Logger.Error(data, context);
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="message">The message.</param>
        internal static void LogInformation(string message)
        {
            // The level check comes first so the message is only written when Information tracing
            // is enabled.
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(message);
            }
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="writeMessage">The write message.</param>
        internal static void LogInformation(Func<string> writeMessage)
        {
            // The delegate is only invoked when Information tracing is enabled, so building an
            // expensive message costs nothing otherwise.
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(writeMessage());
            }
        }

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writeMessage">The write message.</param>
        internal static void LogInformation(string context, Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(writeMessage(), context);
            }
        }

        /// <summary>
        /// Logs the time.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="start">The start.</param>
        /// <param name="getInfo">The get info.</param>
        internal static void LogTime(string measurement, long start, Func<string> getInfo)
        {
            // start has to come from HighResolutionTimer.Now(); the difference is converted to
            // microseconds, and getInfo only runs when Information tracing is enabled.
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(
                    LogMessageBuilder.FormatTimeLogMessage(
                        measurement,
                        HighResolutionTimer.GetMicroseconds(HighResolutionTimer.Now() - start),
                        getInfo()));
            }
        }

        /// <summary>
        /// Logs the verbose.
        /// </summary>
        /// <param name="writeMessage">The write message.</param>
        internal static void LogVerbose(Func<string> writeMessage)
        {
            // The message delegate runs only when Verbose tracing is enabled.
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
            {
                Logger.Verbose(writeMessage());
            }
        }

        /// <summary>
        /// Logs the verbose.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writeMessage">The write message.</param>
        internal static void LogVerbose(string context, Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
            {
                Logger.Verbose(writeMessage(), context);
            }
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="args">The args.</param>
        internal static void LogWarning(string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">The data.</param>
        /// <param name="args">The args.</param>
        internal static void LogWarning(string context, string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture, data, args), context);
        }
    }
}
