using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.DataPipelines.Source.Monitoring;
using Gallerel.Agent.PickupService.DataPipelines.Source.Monitoring.Models;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.Source.BackgroundServices;

/// <summary>
/// Background service that periodically collects virtual source data and publishes it to the processing queue.
/// </summary>
public class VirtualSourceBackgroundService : DataCollectorBackgroundService<VirtualSourceDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualSourceBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="optionsMonitor">Agent configuration monitor.</param>
    /// <param name="sourceService">The virtual source data collector.</param>
    /// <param name="channelWriter">The channel writer for publishing messages.</param>
    public VirtualSourceBackgroundService(
    ILogger<DataCollectorBackgroundService<VirtualSourceDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    VirtualSourceDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter)
    : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    /// <summary>
    /// Determines the polling interval based on agent settings.
    /// </summary>
    /// <param name="settings">Agent settings containing poll interval configuration.</param>
    /// <returns>Time span between virtual source polling operations.</returns>
    protected override TimeSpan GetInterval(AgentSettingsModel settings)
    {
        // Uses the logging poll interval, so virtual source updates run at the same cadence as log
        // pickup.
        return TimeSpan.FromSeconds(settings.Logging.IntervalInSeconds);
    }
}
