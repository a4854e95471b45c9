/*
 * Once an hour keeps the agent database within its retention (the classic DatabaseCleanupWorkItem's
 * rules): workflow runs older than DaysToKeepWorkflowRuns are removed, successful runs (status 7)
 * after DaysToKeepSuccessfulWorkflowRuns, and the stored Event Hub records already turned into runs
 * (WorkflowRunRecords_Cleanup). A failing step is logged; the next run tries again.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices;

public class CleanupBackgroundService(IServiceScopeFactory scopeFactory,
    ILogger<CleanupBackgroundService> logger,
    IOptionsMonitor<SettingsModel> optionsMonitor) : AgentBackgroundService<SettingsModel>(logger, optionsMonitor, true)
{
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;

    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken stoppingToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var workflowRunsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunsDataAccess>();
        var workflowRunRecordsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunRecordsDataAccess>();

        try
        {
            await workflowRunsDataAccess.CleanupAsync(settings.DaysToKeepWorkflowRuns, false);
            await workflowRunsDataAccess.CleanupAsync(settings.DaysToKeepSuccessfulWorkflowRuns, true);
            _logger.LogDebug("Workflow runs cleanup ran successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during cleanup of the workflow runs in the agent database. Workflow runs days to keep: {DaysToKeepWorkflowRuns}, successful: {DaysToKeepSuccessfulWorkflowRuns}",
                settings.DaysToKeepWorkflowRuns, settings.DaysToKeepSuccessfulWorkflowRuns);
        }

        try
        {
            await workflowRunRecordsDataAccess.Cleanup();
            _logger.LogDebug("Workflow run records cleanup ran successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during cleanup of the workflow run records in the agent database.");
        }
    }

    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken stoppingToken) => Task.CompletedTask;

    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings) => TimeSpan.FromHours(1);
}
