using System;
using log4net;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// The log4net loggers of the framework and the application, and the calls that write to them.
    /// A null logger in any call writes to <see cref="MyLogger"/>.
    /// </summary>
    public static class Logging
    {
        private static readonly ILog _myLogger = LogManager.GetLogger(typeof(Logging).Assembly, "cyviRix.Framework");
        private static readonly ILog _myAppLogger = LogManager.GetLogger(typeof(Logging).Assembly, "cyviRix.Application");

        /// <summary>
        /// The framework's logger.
        /// </summary>
        public static ILog MyLogger
        {
            get { return _myLogger; }
        }

        /// <summary>
        /// The application's logger.
        /// </summary>
        public static ILog MyAppLogger
        {
            get { return _myAppLogger; }
        }

        /// <summary>
        /// Writes an informational message, with the exception when one is given.
        /// </summary>
        public static void LogMessage(ILog logger, string message, Exception exception = null)
        {
            (logger ?? MyLogger).Info(message, exception);
        }

        /// <summary>
        /// Writes an error, with the exception when one is given.
        /// </summary>
        public static void LogError(ILog logger, string message, Exception exception = null)
        {
            (logger ?? MyLogger).Error(message, exception);
        }

        /// <summary>
        /// Writes an error for an exception that was caught.
        /// </summary>
        public static void LogException(ILog logger, string message, Exception exception)
        {
            (logger ?? MyLogger).Error(message, exception);
        }
    }
}
