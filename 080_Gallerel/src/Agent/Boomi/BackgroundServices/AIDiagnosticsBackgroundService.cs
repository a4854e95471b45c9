/*
 * Runs the AI diagnostics monitoring collector as a recurring background job through the shared
 * DataCollectorBackgroundService base, which receives the logger, the settings monitor, the
 * collector and the channel writer for MonitorUnionType items. This class sets only the polling
 * interval, which it takes from the settings.
 */
namespace Gallerel.Agent.Boomi.BackgroundServices;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using System.Threading.Channels;

public class AIDiagnosticsBackgroundService : DataCollectorBackgroundService<
    AiDiagnosticsMonitoringDataCollector,
    MonitorUnionType,
    AiDiagnosticsSettingsModel>
{
    public AIDiagnosticsBackgroundService(ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger, IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor, AiDiagnosticsMonitoringDataCollector sourceService, ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
    {
        // Converts the configured seconds into a TimeSpan, so a setting of 30 gives a 30-second
        // interval.
        return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
    }
}
