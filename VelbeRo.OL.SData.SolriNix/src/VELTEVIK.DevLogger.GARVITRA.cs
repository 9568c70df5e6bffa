/*
 * Sends messages at several severities to one shared logger. The critical, error and warning
 * helpers format their text with the invariant culture and always write it. The information, time
 * and verbose helpers first ask the logger whether that level is traced. Their delegate overloads
 * call the delegate only then, so callers pay for building a message only when it will be logged.
 */
using System;
using System.Globalization;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Core.Diagnostics;
using Sagede.Core.Logging;

namespace VelbeRo.OL.SData.SolriNix
{
    static class DevInternalLogger
    {
        /// <summary>
        /// Created once when the class is first used, and shared by every helper.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger("System", "SDataGarviTra");

        internal static void LogCritical(string data, params object[] args)
        {
            // If the braces in data do not match args, string.Format throws a FormatException
            // before anything is logged.
            Logger.Critical(
                string.Format(CultureInfo.InvariantCulture, data, args));
        }

        internal static void LogError(string data, params object[] args)
        {
            Logger.Error(
            string.Format(CultureInfo.InvariantCulture, data, args));
        }


        internal static void LogError(string data)
        {
            // With no arguments the text is logged as is, so literal braces
            // in the message (such as exception text) are kept.
            Logger.Error(data);
        }


        internal static void LogInformation(string message)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(message);
            }
        }

        internal static void LogInformation(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(writeMessage());
            }
        }

        internal static void LogInformation(Func<string> writeMessage, string context)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(writeMessage(), context);
            }
        }


        internal static void LogTime(string measurement, long start, Func<string> getInfo)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                // The start value must come from HighResolutionTimer.Now(), because the elapsed
                // ticks are turned into microseconds. getInfo runs only when Information is
                // traced.
                Logger.Information(LogMessageBuilder.FormatTimeLogMessage(measurement, HighResolutionTimer.GetMicroseconds(HighResolutionTimer.Now() - start), getInfo()));
            }
        }

        internal static void LogVerbose(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
            {
                // The message lambda runs only here, so building the text costs nothing when
                // Verbose is off.
                Logger.Verbose(writeMessage());
            }
        }

        internal static void LogWarning(string data, params object[] args)
        {
            Logger.Warning(
                string.Format(CultureInfo.InvariantCulture, data, args));

        }
    }
}
