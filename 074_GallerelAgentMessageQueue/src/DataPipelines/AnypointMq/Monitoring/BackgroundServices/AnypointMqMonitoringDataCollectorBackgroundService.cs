using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System;
using System.Threading.Channels;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.BackgroundServices
{
    /// <summary>
    /// Represents a background service that collects monitoring data for AnypointMq instances at regular intervals.
    /// </summary>
    /// <remarks>
    /// It inherits from <see cref="DataCollectorBackgroundService{TService, TMonitorType, TAgentSettingsModel}"/>
    /// and implements specialized logic for extracting collection intervals from AnypointMq-specific settings.
    /// </remarks>
    public class AnypointMqMonitoringDataCollectorBackgroundService : DataCollectorBackgroundService<
        AnypointMqMonitorDataCollector,
        MonitorUnionType,
        AgentSettingsModel
    >
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnypointMqMonitoringDataCollectorBackgroundService"/> class.
        /// </summary>
        /// <param name="logger">The ILogger implementation used for diagnostic logging throughout the background service's lifecycle.</param>
        /// <param name="optionsMonitor">The IOptionsMonitor implementation used to retrieve the agent's settings, specifically the monitoring interval configuration.</param>
        /// <param name="sourceService">The collector service responsible for retrieving queue metrics from AnypointMq instances at regular intervals.</param>
        /// <param name="channelWriter">The ChannelWriter used to publish collected monitoring data for asynchronous processing by downstream consumers.</param>
        public AnypointMqMonitoringDataCollectorBackgroundService(
            ILogger<DataCollectorBackgroundService<AnypointMqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
            IOptionsMonitor<AgentSettingsModel> optionsMonitor,
            AnypointMqMonitorDataCollector sourceService,
            ChannelWriter<MonitorUnionType> channelWriter)
            : base(logger, optionsMonitor, sourceService, channelWriter)
        {
        }

        /// <summary>
        /// Gets the interval between data collection runs from AnypointMq-specific agent configuration.
        /// </summary>
        /// <param name="agentSettingsModel">Agent settings containing the Monitoring configuration with IntervalInSeconds.</param>
        /// <returns>
        /// A <see cref="TimeSpan"/> representing the polling interval. Returns a default interval of 60 seconds
        /// when the configured <c>Monitoring.IntervalInSeconds</c> value is less than or equal to zero.
        /// </returns>
        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        {
            // The settings model is passed in on each call, so the interval follows whatever the
            // options currently hold rather than a value fixed at construction. This line assumes
            // Monitoring is set; a missing section fails here before any fallback applies.
            var instance = agentSettingsModel.Monitoring.IntervalInSeconds;
            // Zero and negative values both fall back to 60 seconds, so a misconfigured or unset
            // interval never yields a zero or negative delay that would spin the loop or be
            // rejected as a wait time. Positive values pass through as whole seconds, for example
            // 15 gives a 15-second interval and 1 gives one second; no upper bound is applied
            // here.
            return TimeSpan.FromSeconds(instance > 0 ? instance : 60);
        }
    }
}
