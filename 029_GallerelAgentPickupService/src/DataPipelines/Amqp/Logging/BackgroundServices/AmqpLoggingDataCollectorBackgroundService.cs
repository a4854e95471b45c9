/*
 * Runs the AMQP log data collector through the generic collector background service, which feeds
 * LogUnionType items into the shared channel; this class only supplies the interval.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging.BackgroundServices;

public class AmqpLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<AmqpLogDataCollector, LogUnionType, AgentSettingsModel>
{
    public AmqpLoggingDataCollectorBackgroundService(ILogger<DataCollectorBackgroundService<AmqpLogDataCollector, LogUnionType, AgentSettingsModel>> logger, IOptionsMonitor<AgentSettingsModel> optionsMonitor, AmqpLogDataCollector sourceServie, ChannelWriter<LogUnionType> channelWriter) : base(logger, optionsMonitor, sourceServie, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval comes from settings in whole seconds; for example, an IntervalInSeconds of
        // 30 gives a 30-second TimeSpan.
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
