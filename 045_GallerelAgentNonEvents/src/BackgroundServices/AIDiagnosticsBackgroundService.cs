/*
 * Runs AI diagnostics collection through the generic DataCollectorBackgroundService, handing it
 * the logger, settings monitor, collector and the channel writer that receives MonitorUnionType
 * items; this subclass only decides how the collection interval is read from the settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.DataPipelines;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;

using System.Threading.Channels;

namespace Gallerel.Agent.NonEvents.BackgroundServices;

public class AIDiagnosticsBackgroundService(
    ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
    IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
    AiDiagnosticsMonitoringDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter) 
    : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    /// <summary>
    /// Turns the settings' seconds into a TimeSpan; for example, 300 becomes a five-minute
    /// interval.
    /// </summary>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings) => TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
}
