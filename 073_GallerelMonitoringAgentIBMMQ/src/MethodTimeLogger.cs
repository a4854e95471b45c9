using System;
using log4net;
using System.Reflection;
using System.Diagnostics;
using Gallerel.MonitoringAgent.IBMMQ.Models;

namespace Gallerel.MonitoringAgent.IBMMQ
{
    /// <summary>
    /// Logs methods as debug when setting DEBUG = TRUE on setting.
    /// </summary>
    public static class MethodTimeLogger
    {
        private static ILog logger = LogManager.GetLogger("MethodTimer");

        /// <summary>
        /// Logs methods as debug when setting DEBUG = TRUE on setting.
        /// </summary>
        /// <param name="methodBase"></param>
        /// <param name="timeSpan"></param>
        /// <param name="message"></param>
        public static void Log(MethodBase methodBase, TimeSpan timeSpan, string message)
        {
            // The debug flag arrives as text. Only a value that parses as true, in any letter
            // case, is logged; null or unparsable text logs nothing.
            if (bool.TryParse(message ?? "", out bool debug) && debug)
            {
                logger.Debug($"{methodBase.DeclaringType.Name}.{methodBase.Name} {timeSpan}");
            }
        }
    }
}
