namespace VelbeRo.OL.SData.CyneVo
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using Sagede.Core;
    using Sagede.Core.Diagnostics;
    using Sagede.Core.Logging;
    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Engine;
    using Sagede.OfficeLine.Engine.Services;

    /// <summary>
    /// Wraps one shared logger so all entries from this module go under the same names.
    /// </summary>
    internal static class DevInternalLogger
    {
        /// <summary>
        ///   Logs the critical.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <param name="args"> The args. </param>
        internal static void LogCritical(string data, params object[] args)
        {
            // Invariant culture keeps numbers and dates in the formatted message the same on every
            // machine.
            Logger.Critical(string.Format(CultureInfo.InvariantCulture,
                    data,
                    args));
        }

        /// <summary>
        ///   Logs the error.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <param name="args"> The args. </param>
        internal static void LogError(string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture,
                    data,
                    args));
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">The data.</param>
        /// <param name="args">The args.</param>
        internal static void LogError(string context, string data, params object[] args)
        {
            Logger.Error(string.Format(CultureInfo.InvariantCulture,
                    data,
                    args), context);
        }
        /// <summary>
        ///   Logs the error.
        /// </summary>
        /// <param name="data"> The data. </param>
        internal static void LogError(string data)
        {
            // The text is logged as is, so braces in the message (such as exception text) are kept.
            Logger.Error(data);
        }
        
        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">The data.</param>
        internal static void LogError(string context, string data)
        {
            // Logged as is like the overload above; the context goes along as a separate
            // argument.
            Logger.Error(data, context);
        }

        /// <summary>
        ///   Logs the information.
        /// </summary>
        /// <param name="message"> The message. </param>
        internal static void LogInformation(string message)
        {
            // The level check runs first so nothing is sent when information logging is off.
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(message);
        }

        /// <summary>
        ///   Logs the information.
        /// </summary>
        /// <param name="writeMessage"> The write message. </param>
        internal static void LogInformation(Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(writeMessage());
        }

        /// <summary>
        ///   Logs the information.
        /// </summary>
        /// <param name="context"> The context. </param>
        /// <param name="writeMessage"> The write message. </param>
        internal static void LogInformation(string context, Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(writeMessage(), context);
        }

        /// <summary>
        ///   Logs the time.
        /// </summary>
        /// <param name="measurement"> The measurement. </param>
        /// <param name="start"> The start. </param>
        /// <param name="getInfo"> The get info. </param>
        internal static void LogTime(string measurement, long start, Func<string> getInfo)
        {
            // The start value must come from HighResolutionTimer.Now; the elapsed ticks are turned
            // into microseconds before formatting, and getInfo runs only when the level is
            // enabled.
            if (Logger.ShouldTrace(LoggingLevel.Information))
                Logger.Information(
                        LogMessageBuilder.FormatTimeLogMessage(
                                measurement,
                                HighResolutionTimer.GetMicroseconds(HighResolutionTimer.Now() - start),
                                getInfo()));
        }

        /// <summary>
        ///   Logs the verbose.
        /// </summary>
        /// <param name="writeMessage"> The write message. </param>
        internal static void LogVerbose(Func<string> writeMessage)
        {
            // Verbose messages are built only when verbose logging is on, which keeps costly
            // message text off the normal path.
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
                Logger.Verbose(writeMessage());
        }

        /// <summary>
        ///   Logs the verbose.
        /// </summary>
        /// <param name="context"> The context. </param>
        /// <param name="writeMessage"> The write message. </param>
        internal static void LogVerbose(string context, Func<string> writeMessage)
        {
            if (Logger.ShouldTrace(LoggingLevel.Verbose))
                Logger.Verbose(writeMessage(), context);
        }

        /// <summary>
        ///   Logs the warning.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <param name="args"> The args. </param>
        internal static void LogWarning(string data, params object[] args)
        {
            // Warnings and errors are not level-checked here; the message is always formatted and
            // handed to the logger.
            Logger.Warning(string.Format(CultureInfo.InvariantCulture,
                    data,
                    args));
        }

        /// <summary>
        ///   Logs the warning.
        /// </summary>
        /// <param name="context"> The context. </param>
        /// <param name="data"> The data. </param>
        /// <param name="args"> The args. </param>
        internal static void LogWarning(string context, string data, params object[] args)
        {
            Logger.Warning(string.Format(CultureInfo.InvariantCulture,
                    data,
                    args), context);
        }

        #region Fields

        /// <summary>
        /// Static and created once for the type; every method above writes through this logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger("System","SDataVelbeRo");

        #endregion
    }
}
