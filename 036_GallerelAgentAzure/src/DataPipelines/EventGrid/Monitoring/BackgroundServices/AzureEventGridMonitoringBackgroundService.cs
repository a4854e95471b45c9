/*
 * Runs the Event Grid monitor data collector through the shared DataCollectorBackgroundService,
 * which is given the collector, the settings monitor and a channel writer for MonitorUnionType
 * messages; this subclass only supplies the interval, taken from the monitoring settings.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.BackgroundServices;

public class AzureEventGridMonitoringBackgroundService : DataCollectorBackgroundService<AzureEventGridMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AzureEventGridMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureEventGridMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AzureEventGridMonitorDataCollector dataCollector,
        System.Threading.Channels.ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The value is read from the settings object passed in on each call, so an
        // IntervalInSeconds of 60 gives a one-minute TimeSpan.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
