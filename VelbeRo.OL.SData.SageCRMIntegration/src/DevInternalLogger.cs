/*
 * Routes all logging from this assembly through one static logger, created when the class is first
 * used. The Critical, Error and Warning methods format through string.Format with the invariant
 * culture, so numbers and dates look the same on every machine. The Information, time and Verbose
 * methods first ask ShouldTrace and only then build the message, so a Func argument is never
 * invoked while that level is switched off.
 */
using Sagede.Core.Diagnostics;
using Sagede.Core.Logging;
using System;
using System.Globalization;

namespace VelbeRo.OL.SData.SageCRMIntegration
{
    /// <summary>
    /// Thin wrapper over one shared logger so every class in this assembly writes under the same
    /// "System" / "SDataVelbeRoSageCrmIntegration" source.
    /// </summary>
    internal static class DevInternalLogger
    {
        private static readonly ILogger Logger = LogManager.GetLogger("System", "SDataVelbeRoSageCrmIntegration");

        /// <summary>
        /// Any literal brace in data must be doubled, because string.Format treats single braces as
        /// placeholders and throws FormatException on malformed ones.
        /// </summary>
        internal static void LogCritical(string data, params object[] args)
        {
            Logger.Critical(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        internal static void LogError(string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Not routed through string.Format, so a message containing literal braces is written
        /// as it is.
        /// </summary>
        internal static void LogError(string data)
        {
            Logger.Error(data);
        }

        internal static void LogInformation(string message)
        {
            if (Logger.ShouldTrace(LoggingLevel.Detail))
            {
                Logger.Information(message);
            }
        }

        internal static void LogInformation(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Detail))
            {
                Logger.Information(writeMessage());
            }
        }

        internal static void LogInformation(Func<string> writeMessage, string context)
        {
            if (Logger.ShouldTrace(LoggingLevel.Detail))
            {
                Logger.Information(writeMessage(), context);
            }
        }

        /// <summary>
        /// start is a HighResolutionTimer.Now() reading taken before the measured work. The
        /// difference to the current reading is converted to microseconds and handed to
        /// LogMessageBuilder together with the measurement name and the text from getInfo.
        /// </summary>
        internal static void LogTime(string measurement, long start, Func<string> getInfo)
        {
            if (Logger.ShouldTrace(LoggingLevel.Detail))
            {
                Logger.Information(LogMessageBuilder.FormatTimeLogMessage(measurement, HighResolutionTimer.GetMicroseconds(HighResolutionTimer.Now() - start), getInfo()));
            }
        }

        /// <summary>
        /// Gated on the Verbose level, which is a separate check from the Detail level used by the
        /// Information methods.
        /// </summary>
        internal static void LogVerbose(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
            {
                Logger.Verbose(writeMessage());
            }
        }

        internal static void LogWarning(string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture, data, args));
        }
    }
}
