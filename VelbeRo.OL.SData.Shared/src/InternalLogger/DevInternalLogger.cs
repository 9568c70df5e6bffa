using System.Globalization;
using Sagede.Core.Logging;

namespace VelbeRo.OL.SData.Shared.InternalLogger
{
    /// <summary>
    /// The developer logger is used to log all relevant information within the same log queue as the OL system.
    /// </summary>
    public static class DevInternalLogger
    {
        /// <summary>
        /// Writes to the "System" log with this assembly as context, so entries share the
        /// platform's log queue.
        /// </summary>
        private static readonly ILogger Logger =
            LogManager.GetLogger("System", System.Reflection.Assembly.GetExecutingAssembly().FullName);

        /// <summary>
        /// Log message with logging level CRITICAL within OL logging queue target.
        /// </summary>
        /// <param name="data">log message string</param>
        /// <param name="args">optinal arguments</param>
        public static void LogCritical( string  data, params object[] args)
        {
            Logger.Critical(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Log message with logging level ERROR.
        /// </summary>
        /// <param name="data">log message string</param>
        /// <param name="args">optinal arguments</param>
        public static void LogError(string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Log message with logging level ERROR.
        /// </summary>
        /// <param name="data">log message string</param>
        public static void LogError(string data)
        {
            // The message is passed as is, since Format with no arguments still handles braces
            // and a message with "{" or "}" that is not a valid placeholder would throw.
            Logger.Error(data);
        }
        /// <summary>
        /// Log message with Logginglevel Information.
        /// </summary>
        /// <param name="message">the message to log</param>
        /// <remarks>
        /// The message is only written to the logger if the log level has
        /// been set to "Information" or higher. This way, complex calculation
        /// of messages that can be skipped in this case may be disabled.
        /// If just the string to log is already at hand, just use LogManager to create a "direct"
        /// log call: <code>LogManager.GetLogger(Tracing.Logging).Information(&quot;Msg&quot;);</code>
        /// </remarks>
        public static void LogInformation(string message)
        {
            // The check avoids building the message when Information is off.
            if (Logger.ShouldTrace(Sagede.Core.Logging.LoggingLevel.Information))
            {
                Logger.Information(message);
            }
        }

        /// <summary>
        /// Log message for Logginglevel Information.
        /// </summary>
        /// <param name="writeMessage">Returns the message to log</param>
        public static void LogInformation(System.Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(writeMessage());
            }
        }

        /// <summary>
        /// Log message for Logginglevel Information.
        /// </summary>
        /// <param name="writeMessage">Returns the message to log</param>
        public static void LogInformation(System.Func<string> writeMessage, string context)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                Logger.Information(writeMessage(), context);
            }
        }

        /// <summary>
        /// Log message for Verbose.
        /// </summary>
        /// <param name="writeMessage">Returns the message to log</param>
        public static void LogVerbose(System.Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
            {
                Logger.Verbose(writeMessage());
            }
        }

        /// <summary>
        /// Log message with the Logginglevel Warning.
        /// </summary>
        /// <param name="data">log message string</param>
        /// <param name="args">optinal arguments</param>
        public static void LogWarning( string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture, data, args));
        }

        /// <summary>
        /// Log message for Logginglevel Information with message time metric.
        /// </summary>
        /// <param name="measurement">a certain time interval within the functions time life cycle</param>
        /// <param name="start">start time value</param>
        /// <param name="getInfo">additional information</param>
        public static void LogTime(string measurement, long start, System.Func<string> getInfo)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
            {
                // The elapsed time is the current timer value minus start, converted to
                // microseconds; start has to come from HighResolutionTimer.Now.
                Logger.Information(LogMessageBuilder.FormatTimeLogMessage(measurement, Sagede.Core.Diagnostics.HighResolutionTimer.GetMicroseconds(Sagede.Core.Diagnostics.HighResolutionTimer.Now() - start),
                getInfo()));
            }
        }

    }
}
