using Sagede.Core.Logging;

namespace GarviTra.dev.SData.LicenseValidation.Helper
{
    /// <summary>
    /// Provides access to tracing functionality encapsulated in Sagede.Core.Logging
    /// </summary>
    internal static class Tracelog
    {
        /// <summary>
        /// Logging for the entire process
        /// </summary>
        internal static Sagede.Core.Logging.ILogger Logger
        {
            get
            {
                // The lock ensures that concurrent first calls create only one logger; later calls
                // return the same instance.
                lock (_lockObject)
                    if (_logger == null)
                        _logger = LogManager.GetLogger("GarviTra", "LicenseValidation");
                return _logger;
            }
        }

        private static readonly object _lockObject = new object();
        private static ILogger _logger = null;
    }
}
