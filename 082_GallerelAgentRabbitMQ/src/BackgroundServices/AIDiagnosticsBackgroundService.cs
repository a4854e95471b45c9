using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.RabbitMQ.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.RabbitMQ.Settings;

using System.Threading.Channels;

using MonitorUnionType = Gallerel.Agent.RabbitMQ.DataPipelines.MonitorUnionType;

namespace Gallerel.Agent.RabbitMQ.BackgroundServices;

/// <summary>
/// Background service that collects AI connectivity diagnostics on the configured interval.
/// </summary>
public class AIDiagnosticsBackgroundService(
    ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
    IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
    AiDiagnosticsMonitoringDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter) :
    DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(
        logger,
        optionsMonitor,
        sourceService,
        channelWriter)
{
    /// <summary>
    /// Reads configured interval.
    /// </summary>
    /// <param name="settings">Configuration value used by the current stage.</param>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings) => TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
}
