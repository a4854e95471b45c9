/*
 * Runs the PostgreSQL monitor collector through the shared generic data-collector background
 * service, which also takes the settings monitor and the channel writer for MonitorUnionType
 * messages, and supplies the collection interval from the agent settings.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.BackgroundServices
{
    public class PostgreSqlMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<PostgreSqlMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
    {
        public PostgreSqlMonitorDataCollectorBackgroundService(
            ILogger<DataCollectorBackgroundService<PostgreSqlMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
            IOptionsMonitor<AgentSettingsModel> optionsMonitor,
            PostgreSqlMonitorDataCollector sourceService,
            ChannelWriter<MonitorUnionType> channelWriter)
            : base(logger, optionsMonitor, sourceService, channelWriter)
        {
        }

        /// <summary>
        /// Takes the interval from Monitoring.IntervalInSeconds, falling back to 60 seconds when
        /// the Monitoring section or that value is null; for example, 30 gives a 30-second
        /// interval.
        /// </summary>
        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        {
            return TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
        }
    }
}
