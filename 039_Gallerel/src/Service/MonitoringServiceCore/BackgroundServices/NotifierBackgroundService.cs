/*
 * Every 30 seconds, runs the notification syncer inside a fresh dependency-injection scope and
 * audits the run. Each run gets its own correlation id and timer. The syncer receives the audit
 * helper and the stopping token, and the elapsed time decides whether a warning is audited.
 * Cancellation during shutdown is only logged, while any other failure is logged and, if the audit
 * manager was resolved, audited as critical.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

public class NotifierBackgroundService : AgentBackgroundService<ConnectionStringsSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public NotifierBackgroundService(
        ILogger<NotifierBackgroundService> logger,
        IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        bool startImmediately = true) : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    protected override Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        var logAuditHelper = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker", null)
        {
            CorrelationId = correlationId
        };

        // Declared outside the try so the catch can tell whether resolution succeeded; it stays
        // null if GetRequiredService throws, and then no failure audit is attempted.
        AuditManager auditManager = null;
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            try
            {
                auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();

                // Resetting before starting makes the Duration of the log created after the syncer
                // cover only this run's work.
                logAuditHelper.ResetTimer();
                logAuditHelper.StartTimer();
                
                _logger.LogInformation("Start Notifier");

                var notificationSyncer = scope.ServiceProvider.GetRequiredService<NotificationSyncer>();
                notificationSyncer.Run(logAuditHelper, stoppingToken);
                
                // The success log is created to read Duration but is saved only when the run is
                // slow; a normal run leaves just the logger entry.
                var log = logAuditHelper.CreateLog(string.Empty, LogAuditStatus.Succeeded, LogAuditLevel.Information);

                // Log warning if more than 30 seconds.
                if (log.Duration > 30000)
                {
                    // Example: a run of 45000 ms exceeds 30000 and is saved as a warning, while a
                    // run of 20000 ms is not saved at all.
                    log.Operation = "The operation is lengthy (Notifier) (>30 seconds)";
                    log.LogAuditLevel = LogAuditLevel.Warning;
                    auditManager.Save(log);
                }

                _logger.LogInformation("Completed Notifier, Duration: {duration}", TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(log.Duration), 1));
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                _logger.LogInformation("Notifier was cancelled because the service is stopping.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred in notification syncer");
                
                if(auditManager != null)
                    auditManager.Save(logAuditHelper.CreateLog($"An error occurred in notification syncer, Message: {ex.Message}. Please review the diagnostics file for details", LogAuditStatus.Failure, LogAuditLevel.Critical));
            }

            return Task.CompletedTask;
        }
    }

    protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings)
    {
        // Fixed interval; the settings argument is ignored.
        return TimeSpan.FromSeconds(30);
    }

    protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        // Only stores the new settings; the interval does not depend on them.
        _settingsModel = settings;
        return Task.CompletedTask;
    }
}
