/*
 * Runs a fixed ten-second job on the AgentBackgroundService base. Each run opens a new DI scope,
 * resolves AuditManager from it, calls MovePending(1000) and logs the returned count when it is
 * above zero. Any exception in a run is caught and logged as a warning, so DoWorkAsync always
 * returns a completed task. A settings change only replaces the stored settings model, because the
 * interval does not depend on it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Core;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices
{
    public class PendingLogAuditsBackgroundService : AgentBackgroundService<LoggingServiceSettingsModel>
    {
        // The Log Audits are picked up every ten seconds
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Used to open one scope per run, so services resolved for a run are disposed when that
        /// run's scope ends.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public PendingLogAuditsBackgroundService(
            ILogger<PendingLogAuditsBackgroundService> logger,
            IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
            IServiceScopeFactory serviceScopeFactory,
            bool startImmediately = true)
            : base(logger, optionsMonitor, startImmediately)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
        {
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();

                // Move the waiting Log Audits over to the Log Database.
                // Whatever is still waiting is tried again on the next run.
                var moved = auditManager.MovePending(1000);

                // A run that moves nothing logs nothing, which keeps a ten-second loop quiet while
                // idle.
                if (moved > 0)
                {
                    _logger.LogInformation("Moved {Moved} waiting Log Audits to the Log Database.", moved);
                }
            }
            catch (Exception exception)
            {
                // The Audits stay safely in the Configuration Database.
                _logger.LogWarning(exception, "The Log Audits that wait in the Configuration Database could not be moved to the Log Database. They keep waiting; the next run tries again.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The settings argument is ignored, so the interval stays ten seconds whatever the
        /// configuration holds.
        /// </summary>
        protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
        {
            return Interval;
        }

        /// <summary>
        /// Nothing is rescheduled here, since the interval never reads the settings.
        /// </summary>
        protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
        {
            _settingsModel = settings;
            return Task.CompletedTask;
        }
    }
}
