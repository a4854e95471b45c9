/*
 * Hands the Azure storage monitor collector, settings monitor and MonitorUnionType channel writer
 * to the generic data-collector background service base, and supplies only the collection
 * interval, taken from the monitoring settings.
 */
using System;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.BackgroundServices;

public class AzureStorageMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AzureStorageMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AzureStorageMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AzureStorageMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Whole seconds convert directly, so an IntervalInSeconds of 30 yields a 30-second
        // interval; the settings arrive as a parameter instead of being read from optionsMonitor
        // here.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
