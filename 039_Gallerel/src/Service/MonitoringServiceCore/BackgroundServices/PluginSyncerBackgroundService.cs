/*
 * Every five minutes, resolves the alarm plugin syncer from a new scope and runs it with a freshly
 * timed audit helper that carries its own correlation id. The scope is disposed as soon as the
 * syncer returns. Any exception is logged here and then rethrown to the caller rather than
 * audited.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

public class PluginSyncerBackgroundService : AgentBackgroundService<ConnectionStringsSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public PluginSyncerBackgroundService(
        ILogger<PluginSyncerBackgroundService> logger,
        IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        bool startImmediately = true) : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    protected override Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        try
        {
            var logAuditHelper = new LogAuditHelper("Monitoring Service", "Plugin Checker Worker", null)
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            
            // Timing starts before the scope is created, so any duration the helper later measures
            // includes scope creation and syncer resolution.
            logAuditHelper.StartTimer();

            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var alarmPluginSyncer = scope.ServiceProvider.GetRequiredService<AlarmPluginSyncer>();

                alarmPluginSyncer.Run(logAuditHelper);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while processing plugin sync");
            // Rethrowing with throw; keeps the original stack trace after logging.
            throw;
        }

        return Task.CompletedTask;
    }

    protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings)
    {
        // Fixed five-minute interval regardless of settings.
        return TimeSpan.FromMinutes(5);
    }

    protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;
        return Task.CompletedTask;
    }
}
