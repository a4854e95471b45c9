/*
 * Supplies the generic collector base with the AI diagnostics collector, a settings monitor for
 * AiDiagnosticsSettingsModel, and a writer for the MonitorUnionType channel, which is shared with
 * whatever reads that channel. The subclass adds only the interval rule, so any other change to
 * how collection runs belongs in the base or the collector.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.WebServices.DataPipelines;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.WebServices.Settings;

using System.Threading.Channels;

namespace Gallerel.Agent.WebServices.BackgroundServices;

/// <summary>
/// Background service that periodically collects AI diagnostics data and writes it to the monitoring channel.
/// Derives from <see cref="DataCollectorBackgroundService{TCollector, TSourceData, TSettings}"/>.
/// </summary>
public class AIDiagnosticsBackgroundService(
    ILogger<DataCollectorBackgroundService<
        DataPipelines.AiDiagnostics.Monitoring.AiDiagnosticsMonitoringDataCollector,
        DataPipelines.MonitorUnionType,
        AiDiagnosticsSettingsModel>> logger,
    IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
    DataPipelines.AiDiagnostics.Monitoring.AiDiagnosticsMonitoringDataCollector sourceService,
    ChannelWriter<DataPipelines.MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<
        DataPipelines.AiDiagnostics.Monitoring.AiDiagnosticsMonitoringDataCollector,
        DataPipelines.MonitorUnionType,
        AiDiagnosticsSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    /// <summary>
    /// Turns the seconds from the settings model into a TimeSpan; for example, if
    /// GetIntervalInSeconds returns 30, the interval is 30 seconds.
    /// </summary>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
        => TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
}
