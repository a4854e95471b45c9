namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.BackgroundServices;

using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

/// <summary>
/// Drives the non-event monitor collector on the configured monitoring interval (at least 60 seconds).
/// </summary>
public sealed class NonEventMonitorBackgroundService : DataCollectorBackgroundService<NonEventMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <inheritdoc />
    public NonEventMonitorBackgroundService(ILogger<NonEventMonitorBackgroundService> logger, IOptionsMonitor<AgentSettingsModel> optionsMonitor, NonEventMonitorDataCollector dataCollector, ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <inheritdoc />
    protected override TimeSpan GetInterval(AgentSettingsModel settings)
        => TimeSpan.FromSeconds(Math.Max(60, settings.Monitoring.IntervalInSeconds));
}
