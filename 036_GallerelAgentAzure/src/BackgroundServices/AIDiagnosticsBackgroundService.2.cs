using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;

using System.Threading.Channels;

namespace Gallerel.Agent.Azure.BackgroundServices;

/// <summary>
/// Background service for collecting AI Diagnostics health snapshots from Azure.
/// </summary>
public class AIDiagnosticsBackgroundService(
    ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
    IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
    AiDiagnosticsMonitoringDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter) :
        DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    /// <summary>
    /// Gets the interval in seconds from the AI Diagnostics settings.
    /// </summary>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings) =>
        TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
}
