/*
 * Every 60 seconds, creates a DI scope and runs the auto-healing rules through AutoHealingsHelper.
 * The helper gets a log audit helper carrying a new correlation id and a started timer. Any
 * exception from the run is logged and saved as a critical failure audit built from that same
 * helper. This includes an OperationCanceledException at shutdown, since there is no separate
 * cancellation catch. The next tick then runs normally.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Helpers;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

public class AutoHealingBackgroungService(ILogger<AutoHealingBackgroungService> logger, IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor, IServiceScopeFactory serviceScopeFactory, bool startImmediately = true)
  : AgentBackgroundService<ConnectionStringsSettingsModel>(logger, optionsMonitor, startImmediately)
{
  public static readonly TimeSpan Tick = TimeSpan.FromSeconds(60);

  private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

  protected override async Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
  {
    // A new correlation id per tick keeps each run's audit entries grouped apart from earlier
    // runs.
    var logAuditHelper = new LogAuditHelper("Monitoring Service", "Auto Healing Worker", null)
    {
      CorrelationId = SequentialGuid.NewSequentialGuid()
    };

    using var scope = _serviceScopeFactory.CreateScope();
    var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();
    var autoHealingsHelper = scope.ServiceProvider.GetRequiredService<AutoHealingsHelper>();

    try
    {
      logAuditHelper.StartTimer();
      await autoHealingsHelper.Run(logAuditHelper, stoppingToken);
    }
    catch (Exception ex)
    {
      // The exception message goes into both the log text and the saved audit text.
      var message = $"There is a problem with the Run applying the auto healing rules. Message: {ex.Message}.";
      _logger.LogError(ex, message);
      auditManager.Save(logAuditHelper.CreateLog(message + " Please review the diagnostics file for details", LogAuditStatus.Failure, LogAuditLevel.Critical));
    }
  }

  /// <summary>
  /// Settings are ignored; the tick is always 60 seconds.
  /// </summary>
  protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings)
  {
    // Interval is fixed
    return Tick;
  }

  protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
  {
    _settingsModel = settings;
    return Task.CompletedTask;
  }
}
