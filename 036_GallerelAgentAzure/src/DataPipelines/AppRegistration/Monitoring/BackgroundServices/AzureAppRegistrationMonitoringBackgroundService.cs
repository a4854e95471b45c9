/*
 * Sets how often App Registration monitoring data is collected. The generic data-collector base
 * service runs the injected collector and writes its MonitorUnionType output to the channel
 * writer. This subclass only supplies the wait between runs.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.BackgroundServices
{
    public class AzureAppRegistrationMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureAppRegistrationMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AzureAppRegistrationMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AzureAppRegistrationMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
    {
        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        {
            // The interval comes from the settings instance passed in, so a value of 300 gives
            // five minutes between runs.
            return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
        }
    }
}
