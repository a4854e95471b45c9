/*
 * Periodically pulls each active monitor agent's exported configuration and stores it as a new
 * backup only when its content has changed. DoWorkAsync opens one DI scope per run, loads the
 * active agents and the latest backups once, and passes each agent with its previous backup to
 * BackupIndividualAgent. That method hashes the UTF-8 bytes of the export and inserts a backup
 * when the hash differs. After the loop, CleanupSupersededBackupVersions purges backups below the
 * minimum supported version and records its start and outcome in the audit log. The base class
 * repeats the run every four hours.
 */
using System.Text;

using Microsoft.Extensions.DependencyInjection;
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

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

/// <summary>
/// Asynchronous logical item, separated from the main thread.
/// </summary>
public class SourceConfigurationBackupBackgroundService : AgentBackgroundService<ConnectionStringsSettingsModel>
{
    /// <summary>
    /// Used to create a fresh DI scope for each run, so scoped managers are never held from one run
    /// to the next.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Passed to each ApiConnectionManagerCore that talks to an agent.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly SourceETagHelper _sourceETagHelper;
    
    public int _requestTries = 0;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="optionsMonitor"></param>
    /// <param name="startImmediately"></param>
    public SourceConfigurationBackupBackgroundService(ILogger<SourceConfigurationBackupBackgroundService> logger,
                                                     IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor,
                                                     IServiceScopeFactory serviceScopeFactory,
                                                     IHttpClientFactory httpClientFactory,
                                                     SourceETagHelper sourceETagHelper,
                                                     bool startImmediately = true)
        : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _httpClientFactory = httpClientFactory;
        _sourceETagHelper = sourceETagHelper;
    }

    /// <summary>
    /// Exports one agent's configuration and inserts a backup when none exists yet or when the hash
    /// differs from the previous one; a null or empty export stores nothing. All exceptions are
    /// caught here, logged and audited as a failure, so one unreachable agent does not stop
    /// DoWorkAsync from reaching the remaining agents.
    /// </summary>
    private async Task BackupIndividualAgent(MonitorAgent monitorAgent, MonitorAgentConfigurationBackup oldSourceConfigurationBackup, MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager, LogAuditHelper logAuditHelper, AuditManager auditManager)
    {
        try
        {
            //Backup here...
            var apiConnectionManager = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // Hämtar från monitor agent
            if (await apiConnectionManager.ExportConfiguration() is { } result && !string.IsNullOrEmpty(result))
            {
                // Hash check if the configuration has changed
                var configurationByteArray = Encoding.UTF8.GetBytes(result);
                // The hash is taken over the same bytes that are stored, so a later run that
                // compares against the stored Hash compares like with like.
                var newHash = monitorAgentConfigurationBackupManager.GetHash(configurationByteArray);

                // Example: on the first run there is no earlier backup, so the value is null and
                // the export is saved. A later byte-identical export gives an equal hash and saves
                // nothing, while a one-byte change gives a different hash and a new row.
                var saveBackup = oldSourceConfigurationBackup == null || !newHash.Equals(oldSourceConfigurationBackup.Hash);

                if (saveBackup)
                {
                    // Size is the byte length, not the character count, so multibyte UTF-8
                    // characters make it larger than result.Length.
                    var monitorAgentConfigurationBackup = new MonitorAgentConfigurationBackup
                    {
                        MonitorAgent = monitorAgent,
                        Configuration = configurationByteArray,
                        Hash = newHash,
                        Size = configurationByteArray.Length
                    };

                    //OK, Time to do the actual insert into database
                    monitorAgentConfigurationBackupManager.Insert(monitorAgentConfigurationBackup, logAuditHelper.CorrelationId!.Value);
                }
            }
        }
        catch (Exception ex)
        {
            // The structured log keeps name and id as separate fields, while the audit entry below
            // repeats them as plain text together with the full exception.
            _logger.LogError(ex, "Gallerel Monitoring Service: Failure occurred when backing up agent configuration for Source: '{monitorAgentName}', SourceId: {monitorAgentId}", monitorAgent.Name, monitorAgent.MonitorAgentId!.Value);

            var message = $"Failure occurred when backing up agent configuration: '{monitorAgent.Name}', SourceId: {monitorAgent.MonitorAgentId!.Value}, Exception: '{ex}'";

            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Standard));
        }
    }

    /// <summary>
    /// Builds the optional suffix for the cleanup messages. With PinnedRemovedCount 3 it returns ",
    /// of which 3 were pinned"; for 0 it returns an empty string, so the message ends without a
    /// suffix.
    /// </summary>
    public static string DescribePinned(MonitorAgentConfigurationBackupCleanupResult result) =>
        result.PinnedRemovedCount > 0
            ? $", of which {result.PinnedRemovedCount} were pinned"
            : string.Empty;

    /// <summary>
    /// Runs the version cleanup and brackets it with audit entries: a start entry, then a success
    /// entry at Broad level or a failure entry at Critical level.
    /// </summary>
    private void CleanupSupersededBackupVersions(MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager, LogAuditHelper logAuditHelper, AuditManager auditManager)
    {
        var removalDescription = $"old Monitoring Agent backup configurations below version {MonitorAgentConfigurationVersionRules.MinimumSupportedVersion} or unknown";
        // Created before the try, so the catch block can still report whatever RemovedCount the
        // object holds when the failure occurs.
        var result = new MonitorAgentConfigurationBackupCleanupResult();
        var message = string.Empty;

        try
        {
            logAuditHelper.StartTimer();
            message = $"Start cleanup of {removalDescription}";
            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Information, LogAuditLevel.Broad));

            // The manager fills result in place; the counts in the messages come from that object,
            // not from a return value.
            monitorAgentConfigurationBackupManager.CleanupSupersededVersions(result);

            message = $"Cleanup {result.RemovedCount} {removalDescription}{DescribePinned(result)}";
            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Broad));
        }
        catch (Exception ex)
        {
            message = $"Failed to cleanup {removalDescription} after removing {result.RemovedCount}{DescribePinned(result)}. Error: '{ex.Message}'";
            // Unlike the audit entry, which carries only ex.Message, the logger also receives the
            // full exception object.
            _logger.LogError(ex, message);

            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
        }
    }

    /// <summary>
    /// Method to perform job.
    /// </summary>
    /// <returns></returns>
    protected override async Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        // One correlation id per run is shared by every audit entry and backup insert that the run
        // produces, including those from BackupIndividualAgent and the cleanup.
        var correlationId = SequentialGuid.NewSequentialGuid();

        var logAuditHelper = new LogAuditHelper("Monitoring Service", "Source Configuration Backup Worker", null)
        {
            CorrelationId = correlationId
        };

        // The scope, and every manager resolved from it, lives until this method returns.
        using var scope = _serviceScopeFactory.CreateScope();

        // Resolved before the try, so the catch block can still write the failure audit entry.
        var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();

        try
        {
            var monitorAgentManager = scope.ServiceProvider.GetRequiredService<MonitorAgentManager>();

            var monitorAgents = monitorAgentManager.GetAllActive(-1, -1, "", "", true, null);

            var monitorAgentConfigurationBackupManager = scope.ServiceProvider.GetRequiredService<MonitorAgentConfigurationBackupManager>();

            // With no active agents the loop is skipped, but the cleanup below still runs.
            if (monitorAgents.Count > 0)
            {
                // We need to check if we shall save each Monitor Agent Configuration
                var backups = monitorAgentConfigurationBackupManager.GetAllLightLatest();

                // Agents are backed up one at a time; each export is awaited before the next one
                // starts.
                foreach (var monitorAgent in monitorAgents)
                {
                    // See if we have a backup for this source
                    var oldSourceConfigurationBackup = backups.SingleOrDefault(obj => obj.MonitorAgent.MonitorAgentId!.Value == monitorAgent!.MonitorAgentId!.Value);

                    // Add
                    await BackupIndividualAgent(monitorAgent, oldSourceConfigurationBackup, monitorAgentConfigurationBackupManager, logAuditHelper, auditManager);
                }
            }

            // Purge older Monitoring Agent configurations that fall below the allowed
            // repository version threshold.
            CleanupSupersededBackupVersions(monitorAgentConfigurationBackupManager, logAuditHelper,
                                            auditManager);

        }
        catch (Exception ex)
        {
            // Reached for failures outside the per-agent and cleanup handling, such as loading the
            // agents or backups; these are audited at Critical level.
            var reason = "Gallerel Monitoring Service: Failure occurred when backing up agent configurations";

            _logger.LogError(ex, reason);

            var message = $"Failure occurred when backing up source configurations, Exception: '{ex}'";

            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
        }
    }

    /// <summary>
    /// The interval is fixed at four hours and ignores the settings passed in.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings) => TimeSpan.FromHours(4.0);

    /// <summary>
    /// Only stores the new settings; the interval does not depend on them, so nothing is
    /// rescheduled.
    /// </summary>
    protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;

        return Task.CompletedTask;
    }
}
