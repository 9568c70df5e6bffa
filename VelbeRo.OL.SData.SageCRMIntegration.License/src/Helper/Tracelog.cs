/*
 * Lazily creates one shared license-validation logger on first access and returns that same
 * instance to every later caller.
 */
using VelbeRo.OL.SData.SageCRMIntegration.License;
using Sagede.Core.Logging;

namespace VelbeRo.OL.SData.SageCRMIntegration.License.Helper
{
    internal static class Tracelog
    {
        private static readonly object _lockObject = new object();
        private static ILogger _logger = null;

        internal static ILogger Logger
        {
            get
            {
                // The lock ensures that concurrent first accesses create only one logger.
                lock (_lockObject)
                {
                    if (_logger == null)
                    {
                        _logger = LogManager.GetLogger("VelbeRo", "LicenseValidation");
                    }
                    return _logger;
                }
            }
        }
    }
}
