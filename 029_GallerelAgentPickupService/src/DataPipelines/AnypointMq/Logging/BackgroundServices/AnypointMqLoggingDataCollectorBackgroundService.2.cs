/*
 * Runs the Anypoint MQ log collector as a hosted background service, writing each collected
 * LogUnionType into the shared channel. All the scheduling comes from the generic base class, and
 * this subclass only says how long to wait between runs. The interval comes from the logging
 * settings, for example an IntervalInSeconds of 30 gives 30 seconds.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Settings;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.BackgroundServices
{
    public class AnypointMqLoggingDataCollectorBackgroundService
        : Gallerel.Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<AnypointMqDataCollector, LogUnionType, AgentSettingsModel>
    {
        public AnypointMqLoggingDataCollectorBackgroundService(
            ILogger<Gallerel.Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<AnypointMqDataCollector, LogUnionType, AgentSettingsModel>> logger,
            IOptionsMonitor<AgentSettingsModel> optionsMonitor,
            AnypointMqDataCollector sourceService,
            ChannelWriter<LogUnionType> channelWriter)
            : base(logger, optionsMonitor, sourceService, channelWriter)
        {
        }

        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        {
            return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
        }
    }
}
