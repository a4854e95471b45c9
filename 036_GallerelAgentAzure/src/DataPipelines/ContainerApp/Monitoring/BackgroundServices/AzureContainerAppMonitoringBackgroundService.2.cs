using System;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.BackgroundServices
{
    /// <summary>
    /// Background service used to trigger polling of Azure Container Apps and Container App Environments when Gallerel Azure Agent is running in the background
    /// </summary>
    public class AzureContainerAppMonitoringBackgroundService : DataCollectorBackgroundService<AzureContainerAppMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AzureContainerAppMonitoringBackgroundService" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="optionsMonitor">The options monitor.</param>
        /// <param name="dataCollector">The data collector.</param>
        /// <param name="channelWriter">The channel writer.</param>
        public AzureContainerAppMonitoringBackgroundService(
            ILogger<DataCollectorBackgroundService<AzureContainerAppMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>> logger,
            IOptionsMonitor<Settings.AgentSettingsModel> optionsMonitor,
            AzureContainerAppMonitorDataCollector dataCollector,
            ChannelWriter<MonitorUnionType> channelWriter)
            : base(logger, optionsMonitor, dataCollector, channelWriter)
        {
        }

        /// <inheritdoc />
        protected override TimeSpan GetInterval(Settings.AgentSettingsModel agentSettingsModel)
        {
            // The interval comes from the shared monitoring setting, so this poller runs on the
            // same cadence as the other monitoring collectors that read it. The value is read from
            // the settings passed in on each call, so changes delivered through the options
            // monitor can take effect without a restart. For example, 300 gives a five-minute
            // interval.
            return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
        }
    }
}
