#nullable enable
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using System.Threading.Channels;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.BackgroundServices;

/// <summary>
/// Background poller that periodically invokes AI diagnostics data collection.
/// </summary>
public class AIDiagnosticsBackgroundService : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AIDiagnosticsBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">Logger.</param>
    /// <param name="optionsMonitor">Options monitor for continueous reading of appsettings for lates updates</param>
    /// <param name="sourceService">Data collector service.</param>
    /// <param name="channelWriter">The channel writer.</param>
    public AIDiagnosticsBackgroundService(ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
        IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
        AiDiagnosticsMonitoringDataCollector sourceService,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceService, channelWriter) { }

    /// <summary>
    /// Called by the base poller to decide how long to wait between collection runs; settings come
    /// from the options monitor, so changed values apply without a restart.
    /// </summary>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings)
    {
        // GetIntervalInSeconds returns seconds, hence FromSeconds; a value of 60 gives a
        // one-minute wait between runs.
        return TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
    }
}
