/*
 * Runs ActiveMqLogDataCollector through the generic DataCollectorBackgroundService, which receives
 * the collector, the settings monitor and the writer of a LogUnionType channel. Only the polling
 * interval is defined here.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.BackgroundServices;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Channels;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.PickupService.Settings;

public class ActiveMqLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<ActiveMqLogDataCollector, LogUnionType, AgentSettingsModel>
{
    public ActiveMqLoggingDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<ActiveMqLogDataCollector, LogUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        ActiveMqLogDataCollector sourceServie,
        ChannelWriter<LogUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceServie, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval is read from the settings passed in by the base class, so IntervalInSeconds
        // = 30 gives a TimeSpan of 00:00:30.
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
