/*
 * Runs on a fixed 60-second tick and does three jobs in one DI scope per run: the recurrence sync
 * on every tick, the alarm queue on a self-adjusting schedule, and an hourly pass that moves
 * recurring user notifications forward. Each job has its own try/catch, so a failure in one is
 * logged and audited without stopping the others. The two DateTime fields carry the schedule from
 * tick to tick. Both start at UtcNow, so both gated jobs run on the first tick.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

public class AlarmRecurrenceBackgroundService(ILogger<AlarmRecurrenceBackgroundService> logger, IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor, IServiceScopeFactory serviceScopeFactory, bool startImmediately = true)
  : AgentBackgroundService<ConnectionStringsSettingsModel>(logger, optionsMonitor, startImmediately)
{
  public static readonly TimeSpan Tick = TimeSpan.FromSeconds(60);

  private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

  /// <summary>
  /// Gate for the hourly notification pass. It is compared against UtcNow at the start of each
  /// tick.
  /// </summary>
  private DateTime _nextCheck = DateTime.UtcNow;
  /// <summary>
  /// Gate for the alarm queue. It is rescheduled in the finally block after every attempt.
  /// </summary>
  private DateTime _nextCheckAlarmQueue = DateTime.UtcNow;

  protected override Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
  {
    // A new scope per tick means scoped managers are resolved fresh and disposed when the method
    // returns.
    using var scope = _serviceScopeFactory.CreateScope();
    var recurrenceSyncer = scope.ServiceProvider.GetRequiredService<RecurrenceSyncer>();
    var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();
    var userNotificationManager = scope.ServiceProvider.GetRequiredService<UserNotificationManager>();
    var alarmHelper = scope.ServiceProvider.GetRequiredService<DistributeAlarmHelper>();

    // Process regular and user notification recurring events
    try
    {
      recurrenceSyncer.Sync(stoppingToken);
    }
    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
    {
      // The when filter sends only a shutdown cancellation here, logged at information level
      // without an audit. Any other OperationCanceledException falls to the general catch and is
      // audited as critical.
      _logger.LogInformation("Recurrence run was cancelled because the service is stopping.");
    }
    catch (Exception ex)
    {
      var message = "There is problem with the Recurrence Run";
      _logger.LogError(ex, message);
      auditManager.Save(ServiceFailureAuditText.For(
        "The recurrence run",
        string.Empty,
        ex,
        "Monitoring Service"), LogAuditLevel.Critical);
    }

    // Do not need to run each minute
    if (DateTime.UtcNow >= _nextCheckAlarmQueue)
    {
      var logAuditHelper = new LogAuditHelper("Monitoring Service", "Alarm Recurence Worker", null)
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };

      var processedSomething = false;
      try
      {
        // The same correlation id goes into the failure log and audit entry below, so they match
        // this queue run.
        processedSomething = alarmHelper.ProcessAlarmQueue((Guid)logAuditHelper.CorrelationId, stoppingToken);
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
        _logger.LogInformation("Alarm queue processing was cancelled because the service is stopping.");
      }
      catch (Exception ex)
      {
        var message = "An error occurred while processing the notification queue";

        _logger.LogError(ex, $"{message} (CorrelationId: {logAuditHelper.CorrelationId})");

        auditManager.Save(logAuditHelper.CreateLog($"{message}, check logs for more information", LogAuditStatus.Failure, LogAuditLevel.Critical));
      }
      finally
      {
        // Runs on success, failure and cancellation. If work was found at minute 0, the next check
        // is at minute 5; if nothing was processed or an exception occurred, processedSomething
        // stays false and the next check is an hour away.
        _nextCheckAlarmQueue = processedSomething ? DateTime.UtcNow.AddMinutes(5) : DateTime.UtcNow.AddHours(1);
      }
    }

    try
    {
      // Each hour
      if (DateTime.UtcNow >= _nextCheck)
      {
        // Advanced before the work, so an exception in the loop below still waits a full hour
        // before the next attempt.
        _nextCheck = DateTime.UtcNow.AddHours(1);

        var userNotifications = userNotificationManager.GetAllInactiveWithTimeIntervalConfig();
        // Created lazily, so it stays null when nothing is saved. All saves in one pass then share
        // a single audit GUID.
        Guid? auditGuid = null;
        foreach (var userNotification in userNotifications)
        {
          if (userNotification.TimeIntervalConfig != null)
          {
            if (userNotification.TimeIntervalConfig.TimeIntervals != null && userNotification.TimeIntervalConfig.TimeIntervals.Count > 0)
            {
              // Only the first configured interval is used.
              var timeInterval = userNotification.TimeIntervalConfig.TimeIntervals[0];

              // Only intervals of at least one day are moved forward
              var interval = timeInterval.ToTimeSpan();
              if (interval.TotalDays >= 1)
              {
                // Example: interval of 1 day and EndDate 2.5 days ago gives 2.5, rounded up to 3.
                // Both dates move 3 days, so EndDate lands half a day ahead. A gap of exactly two
                // intervals gives 2 and puts EndDate exactly at now.
                var diff = (DateTime.Now.ToUniversalTime() - userNotification.EndDate).Ticks;
                var rows = Math.Ceiling((double)diff / interval.Ticks);
                interval = TimeSpan.FromTicks(interval.Ticks * (long)rows);
                userNotification.StartDate = userNotification.StartDate.Add(interval);
                userNotification.EndDate = userNotification.EndDate.Add(interval);
                auditGuid ??= SequentialGuid.NewSequentialGuid();
                userNotificationManager.Save(userNotification, auditGuid.Value);
              }
              else
              {
                // Intervals shorter than a day are not moved; their config is set to null on the
                // loaded object.
                userNotification.TimeIntervalConfig = null;
              }
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      var message = "An error occurred while moving recurring user notifications";
      _logger.LogError(ex, message);
      auditManager.Save(ServiceFailureAuditText.For("Moving recurring user notifications", string.Empty, ex, "Monitoring Service"), LogAuditLevel.Critical);
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Settings are ignored; the tick is always 60 seconds.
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
