/*
 * Schedules Cosmos DB monitoring collection by handing the collector, the settings monitor and the
 * channel writer to the shared data collector background service, and supplies only the wait
 * between collection runs.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.BackgroundServices;

public class AzureCosmosDBMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AzureCosmosDBMonitorDataCollector, MonitorUnionType, AgentSettingsModel>>
        logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AzureCosmosDBMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AzureCosmosDBMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger,
        optionsMonitor, dataCollector, channelWriter
    )
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Converts the configured seconds into the interval, so a setting of 30 gives a 30-second
        // gap.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
