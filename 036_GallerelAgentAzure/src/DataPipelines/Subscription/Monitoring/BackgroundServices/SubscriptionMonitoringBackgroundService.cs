using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.BackgroundServices;

/// <summary>
/// The background service is responsible for the background process that collects Azure Subscription and Resource Group monitoring data<br/>
/// and calls the DataProcessor to further process and export the data.
/// Called every configured interval according to <see cref="GetInterval"/>.
/// </summary>
public class SubscriptionMonitoringBackgroundService(ILogger<DataCollectorBackgroundService<SubscriptionMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger, IOptionsMonitor<AgentSettingsModel> optionsMonitor, SubscriptionMonitorDataCollector dataCollector, ChannelWriter<MonitorUnionType> channelWriter) : DataCollectorBackgroundService<SubscriptionMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    /// <summary>
    /// Gets the interval for the background process from agent settings.
    /// </summary>
    /// <param name="agentSettingsModel"></param>
    /// <returns>Returns interval from <see cref="MonitoringAgentSettingsModel.IntervalInSeconds"/>.</returns>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}
