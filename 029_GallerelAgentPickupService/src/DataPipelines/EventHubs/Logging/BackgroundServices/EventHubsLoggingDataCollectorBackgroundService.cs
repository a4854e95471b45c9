/*
 * Runs EventHubsDataCollector through the shared DataCollectorBackgroundService base, which
 * receives the logger, settings monitor, collector and channel writer. The only local behaviour is
 * choosing the interval.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.BackgroundServices;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.BackgroundServices
{
    public class EventHubsLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<EventHubsDataCollector, LogUnionType, AgentSettingsModel>
    {
        public EventHubsLoggingDataCollectorBackgroundService(
            ILogger<DataCollectorBackgroundService<EventHubsDataCollector, LogUnionType, AgentSettingsModel>> logger,
            IOptionsMonitor<AgentSettingsModel> optionsMonitor,
            EventHubsDataCollector sourceServie,
            ChannelWriter<LogUnionType> channelWriter)
            : base(logger, optionsMonitor, sourceServie, channelWriter) { }

        /// <summary>
        /// Taken from the settings model passed in, so an IntervalInSeconds of 30 gives a 30-second
        /// TimeSpan. The value comes from the logging-wide setting, not from any single hub's
        /// configuration.
        /// </summary>
        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
