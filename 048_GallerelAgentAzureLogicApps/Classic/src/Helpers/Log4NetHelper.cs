using log4net;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    /// <summary>
    /// Base of the helpers that log through their own log4net logger; debug lines are written
    /// only when the agent's debug output is on.
    /// </summary>
    internal abstract class Log4NetHelper
    {
        protected readonly ILog _log;
        private readonly bool _enableDebugOutput;

        protected Log4NetHelper(bool enableDebugOutput, string loggerName)
        {
            _enableDebugOutput = enableDebugOutput;
            _log = LogManager.GetLogger(loggerName);
        }

        protected void Log4NetDebug(string message)
        {
            if (_enableDebugOutput)
            {
                _log.Debug(message);
            }
        }
    }
}
