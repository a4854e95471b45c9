/*
 * Runs the AI diagnostics data collector on a timer through the shared generic collector
 * background service. That service is given the collector, a live-updating monitor of
 * AiDiagnosticsSettingsModel and the writer side of a channel of MonitorUnionType items. The only
 * behaviour added here is how the interval is read from settings.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.DataPipelines;
using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.IBM.BackgroundServices;

public class AIDiagnosticsBackgroundService : DataCollectorBackgroundService<
    AiDiagnosticsMonitoringDataCollector,
    MonitorUnionType,
    AiDiagnosticsSettingsModel>
{
    public AIDiagnosticsBackgroundService(
        ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
        IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
        AiDiagnosticsMonitoringDataCollector sourceService,
        System.Threading.Channels.ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
    {
        // Converts the seconds value from settings into a TimeSpan; a setting of 30 gives a
        // 30-second interval.
        return TimeSpan.FromSeconds((long)settings.GetIntervalInSeconds());
    }
}
