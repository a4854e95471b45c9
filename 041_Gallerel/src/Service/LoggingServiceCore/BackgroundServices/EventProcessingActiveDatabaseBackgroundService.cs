/*
 * Hands the shared event-processing base at most one log database: the one the manager reports as
 * active. Polling is fixed at 30 seconds with a count-check value of 5, whatever the settings
 * hold. A settings change only replaces the stored settings model and does not alter the interval
 * or the count.
 */
namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

using Microsoft.Extensions.Options;

public class EventProcessingActiveDatabaseBackgroundService(
    ILogger<EventProcessingActiveDatabaseBackgroundService> logger,
    IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
    IServiceScopeFactory serviceScopeFactory,
    IEnumerable<ProcessingPlugin> processingPlugins
    ) : EventProcessingDatabaseBase(logger, optionsMonitor, serviceScopeFactory, processingPlugins, startImmediately: true)
{
    protected override List<LogDatabase> GetLogDatabases()
    {
        // Disposing the scope at method end ends the manager's lifetime, but the selected database
        // object is still returned to the caller.
        using var scope = _serviceScopeFactory.CreateScope();

        var logDatabaseManager = scope.ServiceProvider.GetRequiredService<LogDatabasesManager>();

        var activeLogDatabase = logDatabaseManager.SelectActiveLogDatabase();

        // With no active database the result is an empty list rather than null, so the base
        // receives nothing to process.
        if (activeLogDatabase is not null)
            return [activeLogDatabase];
        else
            return [];
    }

    protected override string LogDatabaseType()
    {
        return "Active";
    }

    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;

        return Task.CompletedTask;
    }

    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        return TimeSpan.FromSeconds(30);
    }

    protected override int GetCountCheckInterval(LoggingServiceSettingsModel settings)
    {
        // Going by the archive service's comment, which counts this value in intervals, 5 × 30
        // seconds gives a recount every 150 seconds.
        return 5;
    }

}
