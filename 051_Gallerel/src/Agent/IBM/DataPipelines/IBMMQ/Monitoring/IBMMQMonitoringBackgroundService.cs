using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Models;
using SourceType = Gallerel.Agent.IBM.DataPipelines.SourceType;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring
{
    /// <summary>
    /// Background service for IBM MQ monitoring operations.
    /// Collects IBM MQ monitoring data at regular intervals.
    /// </summary>
    public class IBMMQMonitoringBackgroundService : DataCollectorBackgroundService<IBMMQMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IBMMQMonitoringBackgroundService"/> class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="optionsMonitor">The options monitor for agent settings.</param>
        /// <param name="sourceService">The IBM MQ monitor data collector instance.</param>
        /// <param name="channelWriter">The data channel writer.</param>
        public IBMMQMonitoringBackgroundService(ILogger<DataCollectorBackgroundService<IBMMQMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger, IOptionsMonitor<AgentSettingsModel> optionsMonitor, IBMMQMonitorDataCollector sourceService, ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
        {
        }

        /// <summary>
        /// Gets the monitoring interval from settings.
        /// </summary>
        /// <param name="agentSettingsModel">The agent settings.</param>
        /// <returns>The monitoring interval as a TimeSpan.</returns>
        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
