/*
 * Lazily creates one logger for license validation messages and hands that shared instance to
 * every caller on each later access.
 */
using Sagede.Core.Logging;

namespace VelbeRo.OL.SData.CyneVo.License.Helper
{
    internal static class Tracelog
    {
        internal static ILogger Logger
        {
            get
            {
                // The lock keeps concurrent first calls from each creating and storing a separate
                // logger.
                lock (_lockObject)
                {
                    if (_logger == null)
                    {
                        // The logger is always used with DPS bs application and a specific namespace
                        _logger = LogManager.GetLogger("DPS bs", "LicenseValidation");
                    }
                    return _logger;
                }
            }
        }

        private static readonly object _lockObject = new object();

        private static ILogger _logger = null;
    }
}
