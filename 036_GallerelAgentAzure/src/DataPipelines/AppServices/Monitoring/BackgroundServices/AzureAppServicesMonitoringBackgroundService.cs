using System.Threading.Channels;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.BackgroundServices;

/// <summary>
/// Background service that periodically collects Azure App Services monitoring data.
/// Inherits from DataCollectorBackgroundService to provide common background service behavior.
/// </summary>
public class AzureAppServicesMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AzureAppServicesMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AzureAppServicesMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter) : DataCollectorBackgroundService<AzureAppServicesMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    /// <summary>
    /// Gets the execution interval for monitoring collection.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval is read from the current settings each time it is requested, in whole
        // seconds; for example, 300 gives a five-minute poll.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
