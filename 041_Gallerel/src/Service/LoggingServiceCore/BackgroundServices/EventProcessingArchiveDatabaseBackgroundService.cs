/*
 * Hands the shared event-processing base every log database that is not the active one, with the
 * newest start date first. Polling is fixed at five minutes and a recount value of 360, whatever
 * the settings hold. A settings change only replaces the stored settings model.
 */
namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

using Microsoft.Extensions.Options;

public class EventProcessingArchiveDatabaseBackgroundService(
    ILogger<EventProcessingArchiveDatabaseBackgroundService> logger,
    IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
    IServiceScopeFactory serviceScopeFactory,
    IEnumerable<ProcessingPlugin> processingPlugins
    ) : EventProcessingDatabaseBase(logger, optionsMonitor, serviceScopeFactory, processingPlugins, startImmediately: true)
{
    protected override List<LogDatabase> GetLogDatabases()
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var logDatabases = scope.ServiceProvider.GetRequiredService<LogDatabases>();

        // Ordering by descending StartDate puts the most recently started archive first. The
        // null-forgiving operator only silences a nullability warning and does nothing at runtime.
        return logDatabases.SelectAllNoneActive(false).OrderByDescending(lt => lt.StartDate).ToList()!;
    }

    protected override string LogDatabaseType()
    {
        return "Archive";
    }

    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;

        return Task.CompletedTask;
    }

    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        // This is a constant, so changing the settings never shortens or lengthens the archive
        // polling cycle.
        return TimeSpan.FromMinutes(5);
    }

    protected override int GetCountCheckInterval(LoggingServiceSettingsModel settings)
    {
        return 360; // Recount after 360 * 5 minutes = 1800 minutes = 30 hours.
    }
}
