/*
 * Every four hours, backs up the exported configuration of each active monitor agent and then
 * prunes backup versions below the minimum supported version or of unknown version. One scope
 * supplies the agent, backup and audit managers for the whole run. One audit helper with a single
 * correlation id is shared by every agent backup and the cleanup. For each agent, the latest
 * stored backup is looked up and the configuration is fetched from the agent's service URL. A new
 * backup is inserted only when the content hash differs, and a failure for one agent is audited
 * without stopping the loop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using System.Text;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

public class SourceConfigurationBackupBackgroundService : AgentBackgroundService<ConnectionStringsSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IHttpClientFactory _httpClientFactory;

    private readonly SourceETagHelper _sourceETagHelper;
    public int _requestTries = 0;

    public SourceConfigurationBackupBackgroundService(
        ILogger<SourceConfigurationBackupBackgroundService> logger,
        IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        IHttpClientFactory httpClientFactory,
        SourceETagHelper sourceETagHelper,
        bool startImmediately = true) : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _httpClientFactory = httpClientFactory;
        _sourceETagHelper = sourceETagHelper;
    }

    /// <summary>
    /// Receives the agent's latest backup, or null, from DoWorkAsync and compares hashes against
    /// it, so an unchanged configuration produces no new row. Every exception is caught and audited
    /// here with the agent's name and id, which lets DoWorkAsync continue with the next agent.
    /// </summary>
    private async Task BackupIndividualAgent(MonitorAgent monitorAgent, MonitorAgentConfigurationBackup oldSourceConfigurationBackup,
       MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager, LogAuditHelper logAuditHelper, AuditManager auditManager)
    {
        try
        {
            // A new connection manager is built for each agent from that agent's own service URL
            // and authentication key.
            var apiConnectionManager = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);
            string exportedConfigurationAsString;

            var json = await apiConnectionManager.ExportConfiguration();
            exportedConfigurationAsString = json;

            // A null or empty export is skipped silently: nothing is inserted and nothing is
            // audited.
            if (exportedConfigurationAsString != null && !string.IsNullOrEmpty(exportedConfigurationAsString))
            {
                // The hash is computed over the UTF-8 bytes, the same bytes that are stored and
                // whose length becomes Size.
                var exportedConfiguration = Encoding.UTF8.GetBytes(exportedConfigurationAsString);
                var exportedConfigurationHash = monitorAgentConfigurationBackupManager.GetHash(exportedConfiguration);

                // Example: with no previous backup the first version is inserted; a previous hash
                // equal to this one skips the insert; any different hash inserts a new version.
                if (oldSourceConfigurationBackup == null || !exportedConfigurationHash.Equals(oldSourceConfigurationBackup.Hash))
                {
                    var source = new MonitorAgentConfigurationBackup
                    {
                        MonitorAgent = monitorAgent,
                        Configuration = exportedConfiguration,
                        Hash = exportedConfigurationHash,
                        Size = exportedConfiguration.Length
                    };

                    // The cast holds because DoWorkAsync always sets CorrelationId, so every
                    // backup of one run shares one correlation id.
                    monitorAgentConfigurationBackupManager.Insert(source, (Guid)logAuditHelper.CorrelationId);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Gallerel Monitoring Service: Failure occurred when backing up agent configuration for Source: '{monitorAgentName}', SourceId: {monitorAgentId}", monitorAgent.Name, monitorAgent.MonitorAgentId.Value);
            var auditText = ServiceFailureAuditText.For(
                "Backup of the agent configuration",
                ServiceFailureAuditText.MonitorAgent(monitorAgent.Name, monitorAgent.MonitorAgentId.Value),
                ex,
                "Monitoring Service");
            auditManager.Save(logAuditHelper.CreateLog(auditText, LogAuditStatus.Failure, LogAuditLevel.Error));
        }
    }

    /// <summary>
    /// Builds a suffix for the audit text: a count of 0 or less gives an empty string, and a count
    /// of 3 gives ", of which 3 were pinned".
    /// </summary>
    public static string DescribePinned(MonitorAgentConfigurationBackupCleanupResult result)
    {
        if (result.PinnedRemovedCount <= 0)
            return string.Empty;

        return $", of which {result.PinnedRemovedCount} were pinned";
    }

    /// <summary>
    /// Audits a Pending entry before the cleanup and a Success entry with counts after it,
    /// restarting the shared helper's timer first.
    /// </summary>
    private void CleanupSupersededBackupVersions(MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager,
        LogAuditHelper logAuditHelper, AuditManager auditManager)
    {
        var target = $"old Monitoring Agent backup configurations below version {MonitorAgentConfigurationVersionRules.MinimumSupportedVersion} or unknown";
        // Created before the try so the catch can still report the counts recorded in it before
        // the failure.
        var result = new MonitorAgentConfigurationBackupCleanupResult();
        var operation = string.Empty;

        try
        {
            logAuditHelper.StartTimer();
            operation = $"Start cleanup of {target}";
            auditManager.Save(logAuditHelper.CreateLog(operation, LogAuditStatus.Pending, LogAuditLevel.Information));

            // The manager fills RemovedCount and PinnedRemovedCount on result, and both the
            // success and the failure messages read them.
            monitorAgentConfigurationBackupManager.CleanupSupersededVersions(result);

            operation = $"Cleanup {result.RemovedCount} {target}{DescribePinned(result)}";
            auditManager.Save(logAuditHelper.CreateLog(operation, LogAuditStatus.Succeeded, LogAuditLevel.Information));
        }
        catch (Exception ex)
        {
            operation = $"Failed to cleanup {target} after removing {result.RemovedCount}{DescribePinned(result)}. Error: '{ex.Message}'";
            _logger.LogError(ex, operation);
            auditManager.Save(logAuditHelper.CreateLog(operation, LogAuditStatus.Failure, LogAuditLevel.Critical));
        }
    }

    protected override async Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        var logAuditHelper = new LogAuditHelper("Monitoring Service", "Source Configuration Backup Worker", null)
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };

        using (var scope = _serviceScopeFactory.CreateScope())
        {
            // Resolved outside the try, so a failure to resolve it leaves DoWorkAsync without an
            // audit entry, since there is no audit manager to write one.
            var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();

            try
            {
                var monitorAgentManager = scope.ServiceProvider.GetRequiredService<MonitorAgentManager>();
                var sources = monitorAgentManager.GetAllActive();
                var monitorAgentConfigurationBackupManager = scope.ServiceProvider.GetRequiredService<MonitorAgentConfigurationBackupManager>();

                if (sources.Count > 0)
                {
                    // Latest backups are loaded once and matched to agents in memory, instead of
                    // one query per agent.
                    var backups = monitorAgentConfigurationBackupManager.GetAllLightLatest();

                    foreach (var monitorAgent in sources)
                    {
                        // SingleOrDefault gives null for an agent with no backup. Two latest
                        // backups for the same agent would throw, reach the outer catch and skip
                        // the remaining agents and the cleanup.
                        var agentConfigurationBackup = backups.SingleOrDefault(obj => obj.MonitorAgent.MonitorAgentId.Value == monitorAgent.MonitorAgentId.Value);
                        // Agents are backed up one at a time, each awaited before the next starts.
                        await BackupIndividualAgent(monitorAgent, agentConfigurationBackup, monitorAgentConfigurationBackupManager, logAuditHelper, auditManager);
                    }
                }

                // Cleanup runs even when there are no active agents.
                CleanupSupersededBackupVersions(monitorAgentConfigurationBackupManager, logAuditHelper, auditManager);
            }
            catch (Exception ex)
            {
                var operation = "Gallerel Monitoring Service: Failure occurred when backing up agent configurations";
                _logger.LogError(ex, operation);
                var auditText = ServiceFailureAuditText.For(
                    "Backup of the agent configurations",
                    configuration: string.Empty,
                    ex,
                    "Monitoring Service");
                auditManager.Save(logAuditHelper.CreateLog(auditText, LogAuditStatus.Failure, LogAuditLevel.Critical));
            }
        }
    }

    protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings)
    {
        // Fixed four-hour interval, independent of settings.
        return TimeSpan.FromHours(4);
    }

    protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;
        return Task.CompletedTask;
    }
}
