using NLog;

namespace OSDWidget
{
    /// <summary>
    /// The log that App writes its system events to, through NLog (see NLog.config).
    /// </summary>
    public static class LogIt
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static void debug(string message)
        {
            logger.Debug(message);
        }
    }
}
