/*
 * Runs the AI diagnostics collector as a hosted background service that writes MonitorUnionType
 * values to a channel. The generic base gets the logger, options monitor, collector and channel
 * writer, and this subclass only supplies the interval between runs.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.DataPipelines;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.Database.Settings;

namespace Gallerel.Agent.Database.BackgroundServices;

public class AIDiagnosticsBackgroundService : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>
{
    public AIDiagnosticsBackgroundService(ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger, IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor, AiDiagnosticsMonitoringDataCollector sourceService, ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    /// <summary>
    /// Converts the seconds from the settings into a TimeSpan, so a value of 30 gives a 30-second
    /// interval.
    /// </summary>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
    {
        return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
    }
}
