/*
 * Reaches Verbose through the ILogger behind ILog, which has no Verbose method.
 */
using log4net;
using log4net.Core;

namespace JallaBex.Support
{
    /// <summary>
    /// Logging at log4net's Verbose level, below Debug.
    /// </summary>
    public static class LogExtensions
    {
        public static bool IsVerboseEnabled(this ILog logger)
        {
            return logger.Logger.IsEnabledFor(Level.Verbose);
        }

        public static void Verbose(this ILog logger, string message)
        {
            // Passing this class as the boundary type makes log4net report the caller's location,
            // not this method.
            logger.Logger.Log(typeof(LogExtensions), Level.Verbose, message, null);
        }
    }
}
