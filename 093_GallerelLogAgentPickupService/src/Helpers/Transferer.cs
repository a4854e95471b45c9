using System;
using System.Security.Principal;
using System.Threading;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using log4net;
using Newtonsoft.Json;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Hands the log events one source picked up on to the Log API of its LogAPI setting, or with
    /// UseConfigurationDatabase to the log database, and reports each outcome to the source by the id it gave:
    /// onSucceeded when the event was logged, onFailed with the reason when it was refused, could not be read or
    /// could not be posted after the retries. A log database that fails every try throws (TransferException).
    /// </summary>
    public class Transferer
    {
        private readonly ILog _log;
        private readonly BaseConfiguration _configuration;
        private readonly Action<object> _onSucceeded;
        private readonly Action<object, string> _onFailed;
        private LogApiConnectionManager _logApi;
        private ExternalLogManager _logManager;
        private int _count;

        public Transferer(ILog log, BaseConfiguration configuration, Action<object> onSucceeded, Action<object, string> onFailed)
        {
            _log = log;
            _configuration = configuration;
            _onSucceeded = onSucceeded;
            _onFailed = onFailed;
        }

        /// <summary>
        /// Log events logged so far.
        /// </summary>
        public int Count => _count;

        private LogApiConnectionManager LogApi => _logApi ?? (_logApi = new LogApiConnectionManager(_configuration.LogAPI));

        private ExternalLogManager LogManager => _logManager ?? (_logManager = GeneralHelper.ConnectToDatabase(WindowsIdentity.GetCurrent().Name, _configuration.ConfigurationDatabaseConnectionString));

        /// <summary>
        /// Whether the Log API answers api/IsAlive.
        /// </summary>
        public bool IsAlive()
        {
            if (LogApi.IsAlive())
                return true;

            _log.Warn($"The Log API at '{_configuration.LogAPI?.LogApiBaseUrl}' does not answer, nothing is picked up this time");
            return false;
        }

        /// <summary>
        /// Reads content as a LogEvent (JSON) and logs it; content that is not one is reported as failed.
        /// </summary>
        public void Execute(object id, string content, Guid correlationId)
        {
            LogEvent logEvent = null;
            string error = null;

            try
            {
                logEvent = JsonConvert.DeserializeObject<LogEvent>(content);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            if (logEvent == null)
            {
                _onFailed(id, $"Invalid JSON of type LogEvent {error}".TrimEnd());
                return;
            }

            Execute(id, logEvent, correlationId);
        }

        public void Execute(object id, LogEvent logEvent, Guid correlationId)
        {
            logEvent.ApplyReplaceRules(_configuration.ReplaceRules);

            string errorText = null;
            var logged = _configuration.UseConfigurationDatabase
                ? LogManager.LogEventToDatabaseWithRetry(id, logEvent, correlationId)
                : LogApi.LogEventToLogAPIWithRetry(id, logEvent, out errorText);

            if (logged)
            {
                Interlocked.Increment(ref _count);
                _onSucceeded(id);
            }
            else
            {
                _onFailed(id, errorText);
            }
        }
    }
}
