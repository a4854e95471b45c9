using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.BackgroundServices;

/// <summary>
/// Hosted background service that polls ACK/NAK views and writes resource updates.
/// </summary>
public sealed class AckNakMonitorBackgroundService : DataCollectorBackgroundService<AckNakMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AckNakMonitorBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="optionsMonitor">The options monitor for <see cref="AgentSettingsModel"/>.</param>
    /// <param name="dataCollector">The data collector to poll with.</param>
    /// <param name="channelWriter">The channel writer used to publish poll results.</param>
    public AckNakMonitorBackgroundService(
        ILogger<AckNakMonitorBackgroundService> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AckNakMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <inheritdoc />
    protected override TimeSpan GetInterval(AgentSettingsModel settings) =>
        // A poll below 60 seconds is never what an operator wants, so the minimum quietly overrides
        // the configured value.
        TimeSpan.FromSeconds(Math.Max(
            60,
            settings.Monitoring.IntervalInSeconds));
}
