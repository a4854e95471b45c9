/*
 * Connects the generic data-collector background service to the Service Bus queue collector, which
 * produces LogUnionType items for the channel writer, with settings read through an options
 * monitor. The only behaviour added here is the interval the base class uses, taken from the
 * logging settings.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.BackgroundServices;

/// <summary>
/// Background service that receives messages from Azure Service Bus Queue.
/// </summary>
public class ServiceBusQueueLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<
    ServiceBusQueueDataCollector,
    LogUnionType,
    AgentSettingsModel>
{
    /// <summary>
    /// All four dependencies go straight to the base constructor, and nothing is stored in this
    /// class.
    /// </summary>
    public ServiceBusQueueLoggingDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<ServiceBusQueueDataCollector, LogUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        ServiceBusQueueDataCollector sourceServie,
        ChannelWriter<LogUnionType> channelWriter) : base(logger, optionsMonitor, sourceServie, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The setting is read as seconds, so a value of 30 gives 00:00:30 and a value of 0 gives
        // TimeSpan.Zero.
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
