/*
 * Runs the AI diagnostics collector through the shared data-collector background service, which
 * receives the logger, the settings monitor, the collector and the channel writer that carries its
 * results. Only the run interval is defined here.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;

using System.Threading.Channels;

namespace Gallerel.Agent.Azure.BackgroundServices;

public class AIDiagnosticsBackgroundService(
    ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
    IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
    AiDiagnosticsMonitoringDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(
        logger, optionsMonitor, sourceService, channelWriter)
{
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
    {
        // The interval comes from the settings' seconds value, so 300 becomes five minutes.
        return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
    }
}
