/*
 * Every minute, runs up to four database cleanups in one DI scope, in a fixed order. Monitor
 * Events in the log databases run on a throttle driven by the CleanUpTimerInterval system
 * parameter. Agent configuration backups, soft-deleted Resources past retention and Monitor View
 * status history each run about once a day. The event throttle lives in two instance fields
 * updated through TakeMonitorEventCleanup. The daily jobs keep their last-run times in
 * DatabaseCleanupBackgroundServiceGlobalState, resolved from the scope. Each job catches, logs and
 * audits its own errors under one correlation id per tick, so one failing cleanup does not block
 * the rest.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using System.Linq;
using LazyCache;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

/// <summary>
/// Holds the last-run UTC times of the three daily cleanups; DateTime.MinValue means never run. It
/// is resolved from each tick's scope, so the daily gating holds across ticks only if the container
/// hands back the same instance each time.
/// </summary>
public class DatabaseCleanupBackgroundServiceGlobalState
{
  public DateTime monitorViewHistoryCleanLast { get; set; }
  public DateTime backupCleanLast { get; set; }

  public DateTime staleResourcesCleanLast { get; set; }
}

public class DatabaseCleanupBackgroundService(ILogger<DatabaseCleanupBackgroundService> logger, IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor, IAppCache cache, IServiceScopeFactory serviceScopeFactory, bool startImmediately = true)
    : AgentBackgroundService<ConnectionStringsSettingsModel>(logger, optionsMonitor, startImmediately)
{
  public static readonly TimeSpan Tick = TimeSpan.FromMinutes(1); // every minute

  /// <summary>
  /// Caches DaysToKeepMonitorEvents so the system parameter is not read on every event cleanup.
  /// </summary>
  private readonly IAppCache _cache = cache;
  private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

  // Default cleanup interval of Monitor Events when the System Parameter is missing or unusable.
  public const int DefaultCleanupIntervalMilliseconds = 3600000;

  /// <summary>
  /// Days to keep a stale Monitor View Resource in monitoring.monitored_resources before permanent removal.
  /// We keep it for 90 days.
  /// </summary>
  public const int DaysToKeepDeletedResources = 90;
  
  // Next allowed moment for the Monitor Events cleanup.
  private DateTime _nextMonitorEventCleanup = DateTime.MinValue;

  // Last seen Changed stamp of Cleanuptimerinterval, see CleanupIntervalMilliseconds.
  private DateTime _cleanUpTimerIntervalChanged = DateTime.MinValue;

  /// <summary>
  /// True for the Monitor Event database when the throttle allows new cleanup.
  /// The throttle window is the system parameter interval with a Default of one hour of milliseconds.
  /// </summary>
  /// <param name="now">Current UTC time.</param>
  /// <param name="cleanUpTimerInterval">System Parameter CleanUpTimerInterval or null.</param>
  /// <param name="nextCleanup">Next allowed cleanup moment; advanced by this method on cleanup.</param>
  /// <param name="seenChanged">Last seen Changed stamp; the window is newly calculated when the stamp changes.</param>
  public static bool TakeMonitorEventCleanup(DateTime now, SystemParameter cleanUpTimerInterval, ref DateTime nextCleanup, ref DateTime seenChanged)
  {
    // A missing parameter maps to MinValue, which equals the initial seenChanged value.
    var changed = cleanUpTimerInterval?.Changed ?? DateTime.MinValue;
    // Skips only when the parameter's Changed stamp is unchanged and now is still more than half a
    // tick before nextCleanup. Example: nextCleanup at 3600 s and a tick at 3570 s gives 3570 + 30
    // = 3600, not less, so it runs; ticks up to 30 s early count as due. A new Changed stamp
    // forces an immediate run and restarts the window. The initial MinValue for nextCleanup makes
    // the first call return true.
    if (changed == seenChanged && now + (Tick / 2) < nextCleanup)
    {
      return false;
    }

    // Remembering the stamp means the next edit of the parameter is detected.
    seenChanged = changed;
    // The window is set before the cleanup runs. Example: a value of "1800000" allows the next run
    // 30 minutes later.
    nextCleanup = now.AddMilliseconds(CleanupIntervalMilliseconds(cleanUpTimerInterval));
    return true;
  }

  /// <summary>
  /// Interval in milliseconds between two Monitor Event cleanups.
  /// System parameter CleanUpTimerInterval, a positive integer in milliseconds, Default is one hour.
  /// A missing parameter or an unusable value leads to the Default interval.
  /// </summary>
  /// <param name="cleanUpTimerInterval">The System Parameter with the interval or null.</param>
  public static int CleanupIntervalMilliseconds(SystemParameter cleanUpTimerInterval)
  {
    // TryParse rejects null, non-numeric and out-of-range text, and zero or negative values also
    // fall back. Example: "0" or "abc" gives 3600000.
    return cleanUpTimerInterval != null && int.TryParse(cleanUpTimerInterval.Value, out var milliseconds) && milliseconds > 0
      ? milliseconds
      : DefaultCleanupIntervalMilliseconds;
  }

  /// <summary>
  /// The outer catch covers scope creation and service resolution; its message mentions Monitor
  /// Events whichever step failed.
  /// </summary>
  protected override Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
  {
    try
    {
      using var scope = _serviceScopeFactory.CreateScope();
      // One correlation id per tick is shared by all four cleanups below.
      var logAuditHelper = new LogAuditHelper("Monitoring Service", "Database Cleanup Worker", null)
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };

      var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();
      var systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();

      bool takeMonitorEventCleanup;
      try
      {
        // The call already moves _nextMonitorEventCleanup forward, so a failed event cleanup waits
        // a full window.
        takeMonitorEventCleanup = TakeMonitorEventCleanup(DateTime.UtcNow,
          systemParameterManager.GetByKey(SystemParameterKeys.CleanUpTimerInterval),
          ref _nextMonitorEventCleanup,
          ref _cleanUpTimerIntervalChanged);
      }
      catch (Exception ex)
      {
        // Both throttle fields stay unchanged here, so the next tick tries the parameter again.
        _logger.LogError(ex, "Failed to read System Parameter {key}; the Monitor Event cleanup waits for the next tick.", SystemParameterKeys.CleanUpTimerInterval);
        takeMonitorEventCleanup = false;
      }

      if (takeMonitorEventCleanup)
      {
        CleanupMonitorEvents(scope, logAuditHelper, auditManager, systemParameterManager);
      }

      // Each daily cleanup checks its own timestamp, so these three calls are cheap on most ticks.
      CleanupMonitorAgentBackups(scope, logAuditHelper, auditManager);

      CleanupStaleDeletedResources(scope, logAuditHelper, auditManager);

      CleanupMonitorViewHistory(scope, logAuditHelper, auditManager);
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Failed to cleanup old Monitor Events.");
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Picks writable log databases whose StartDate is before the retention cut-off, then calls
  /// DeleteOldMonitorEvents for each available one. Failures on one database are audited and the
  /// loop moves on.
  /// </summary>
  private void CleanupMonitorEvents(IServiceScope scope, LogAuditHelper logAuditHelper, AuditManager auditManager, SystemParameterManager systemParameterManager)
  {
    var monitorEventManager = scope.ServiceProvider.GetRequiredService<MonitorEventManager>();
    var logDatabasesManager = scope.ServiceProvider.GetRequiredService<LogDatabasesManager>();
    string message;
    try
    {
      logAuditHelper.StartTimer();

      // Read value from cache...
      var daysToKeepMonitorEvents = _cache.GetOrAdd(SystemParameterKeys.DaysToKeepMonitorEvents, () => int.Parse(systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMonitorEvents).Value), DateTimeOffset.Now.AddMinutes(15));

      // The days value is cached for 15 minutes, so an edited parameter takes effect within that
      // time. A non-numeric value makes int.Parse throw into the outer catch. Example: 30 days
      // gives a cut-off 30 days before now. The value is used here only to pick databases and in
      // messages.
      var dateTimeDiff = DateTime.UtcNow.AddDays(-daysToKeepMonitorEvents);

      // Get all Log Databases. Filter out read only Databases and Log Databases started after the retention date.
      var logDatabases = logDatabasesManager.GetAll().Where(ld => !ld.IsReadOnly && ld.StartDate < dateTimeDiff).ToList();

      // Returns with no audit entry at all when no database qualifies.
      if (logDatabases.Count == 0)
      {
        return;
      }

      message = $"Starting the cleanup of Monitor Events older than {daysToKeepMonitorEvents} days from {logDatabases.Count} Log Databases.";
      auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Unknown, LogAuditLevel.Information));

      foreach (var logDatabase in logDatabases)
      {
        // An unavailable database gets a warning audit and is not retried until the next throttle
        // window.
        if (logDatabasesManager.IsAvailable(logDatabase))
        {
          try
          {
            // Delete all old Monitor Events
            monitorEventManager.DeleteOldMonitorEvents(logDatabase, (Guid)logAuditHelper.CorrelationId);
          }
          catch (Exception ex)
          {
            message = $"Failed to cleanup old Monitor Events older than '{daysToKeepMonitorEvents}' days from database: '{logDatabase.DatabaseOnServerToString()}'. Error: '{ex.Message}'";

            _logger.LogError(ex, message);
            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
          }
        }
        else
        {
          message = $"Failed to cleanup old Monitor Events older than '{daysToKeepMonitorEvents}' days from database: '{logDatabase.DatabaseOnServerToString()}' since it is not available at the moment.";

          _logger.LogWarning(message);
          auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Warning));
        }
      }

      // Written after the loop even when some databases failed or were skipped.
      message = "The cleanup of old Monitor Events ran to completion";

      auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Succeeded, LogAuditLevel.Information));
    }
    catch (Exception ex)
    {
      message = "Failed to cleanup old Monitor Events. Error: '" + ex.Message + "'";

      _logger.LogError(ex, message);
      auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
    }
  }

  // CleanUp old Monitoring Agent backup configurations. Loosely runs once per day.
  private void CleanupMonitorAgentBackups(IServiceScope scope, LogAuditHelper logAuditHelper, AuditManager auditManager)
  {
    var dbCleanupBackgroundServiceGlobalState = scope.ServiceProvider.GetRequiredService<DatabaseCleanupBackgroundServiceGlobalState>();
    string message;
    try
    {
      // Runs when never run or when the last run is more than a day old; any other tick skips
      // silently.
      if (dbCleanupBackgroundServiceGlobalState.backupCleanLast == DateTime.MinValue || dbCleanupBackgroundServiceGlobalState.backupCleanLast < DateTime.UtcNow.AddDays(-1))
      {
        // Stamped before the cleanup, so a failing cleanup is not retried until a day later.
        dbCleanupBackgroundServiceGlobalState.backupCleanLast = DateTime.UtcNow;

        logAuditHelper.StartTimer();

        message = $"Start cleanup of old Monitoring Agent backup configurations";
        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Unknown, LogAuditLevel.Information));
        var monitorAgentConfigurationBackupManager = scope.ServiceProvider.GetRequiredService<MonitorAgentConfigurationBackupManager>();

        // Cleanup old Monitoring Agent backup configurations.
        monitorAgentConfigurationBackupManager.Cleanup((Guid)logAuditHelper.CorrelationId);

        message = "The cleanup of old Monitoring Agent backup configurations ran to completion";

        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Succeeded, LogAuditLevel.Information));
      }
    }
    catch (Exception ex)
    {
      message = "Failed to cleanup old Monitoring Agent backup configurations. Error: '" + ex.Message + "'";

      _logger.LogError(ex, message);
      auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
    }
  }

  // Hard delete soft deleted Resources past the retention period. Runs once per day.
  private void CleanupStaleDeletedResources(IServiceScope scope, LogAuditHelper logAuditHelper, AuditManager auditManager)
  {
    var dbCleanupBackgroundServiceGlobalState = scope.ServiceProvider.GetRequiredService<DatabaseCleanupBackgroundServiceGlobalState>();
    string message;
    try
    {
      if (dbCleanupBackgroundServiceGlobalState.staleResourcesCleanLast == DateTime.MinValue || dbCleanupBackgroundServiceGlobalState.staleResourcesCleanLast < DateTime.UtcNow.AddDays(-1))
      {
        // Stamped before the purge, so a failure waits a day before the next try.
        dbCleanupBackgroundServiceGlobalState.staleResourcesCleanLast = DateTime.UtcNow;

        logAuditHelper.StartTimer();

        message = $"Start cleanup of Resources deleted more than {DaysToKeepDeletedResources} days ago";
        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Unknown, LogAuditLevel.Information));
        // PurgeStaleDeleted receives the 90-day retention and this tick's correlation id.
        var resourceManager = scope.ServiceProvider.GetRequiredService<ResourceManager>();

        // Hard delete stale soft deleted Resources.
        resourceManager.PurgeStaleDeleted(DaysToKeepDeletedResources, (Guid)logAuditHelper.CorrelationId);

        message = $"The cleanup of Resources deleted more than {DaysToKeepDeletedResources} days ago ran to completion";

        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Succeeded, LogAuditLevel.Information));
      }
    }
    catch (Exception ex)
    {
      message = $"Failed to cleanup Resources deleted more than {DaysToKeepDeletedResources} days ago. Error: '{ex.Message}'";

      _logger.LogError(ex, message);
      auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
    }
  }

  // CleanUp old Monitoring View Status History Events. Loosely runs once per day.
  private void CleanupMonitorViewHistory(IServiceScope scope, LogAuditHelper logAuditHelper, AuditManager auditManager)
  {
    // Resolved on every tick, even when the daily check below skips the cleanup.
    var monitorViewManager = scope.ServiceProvider.GetRequiredService<MonitorViewManager>();
    var dbCleanupBackgroundServiceGlobalState = scope.ServiceProvider.GetRequiredService<DatabaseCleanupBackgroundServiceGlobalState>();
    string message;
    try
    {
      if (dbCleanupBackgroundServiceGlobalState.monitorViewHistoryCleanLast == DateTime.MinValue || dbCleanupBackgroundServiceGlobalState.monitorViewHistoryCleanLast < DateTime.UtcNow.AddDays(-1))
      {
        // Stamped before the cleanup, so a failure waits a day before the next try.
        dbCleanupBackgroundServiceGlobalState.monitorViewHistoryCleanLast = DateTime.UtcNow;

        logAuditHelper.StartTimer();

        message = $"Start cleanup of old Monitoring View History Events";
        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Unknown, LogAuditLevel.Information));

        // Cleanup old Monitoring View Status History events.
        monitorViewManager.CleanupStatusHistory((Guid)logAuditHelper.CorrelationId);

        message = "The cleanup of old Monitor View History Events ran to completion";
        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Succeeded, LogAuditLevel.Information));
      }
    }
    catch (Exception ex)
    {
      message = "Failed to cleanup old Monitor View History Events. Error: '" + ex.Message + "'";

      _logger.LogError(ex, message);
      auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failure, LogAuditLevel.Critical));
    }
  }

  /// <summary>
  /// Settings are ignored; the tick is always one minute, which the TakeMonitorEventCleanup
  /// half-tick slack relies on.
  /// </summary>
  protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings)
  {
    // Interval is fixed
    return Tick;
  }

  /// <summary>
  /// Only stores the new settings; nothing is rescheduled because the interval is fixed.
  /// </summary>
  protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
  {
    _settingsModel = settings;
    return Task.CompletedTask;
  }
}
