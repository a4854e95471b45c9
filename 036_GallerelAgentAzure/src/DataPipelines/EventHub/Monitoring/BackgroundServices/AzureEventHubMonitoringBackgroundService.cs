/*
 * Runs the Event Hub monitor data collector as a background service that writes MonitorUnionType
 * messages to a channel. The base class receives the logger, options monitor, collector and
 * channel writer; this subclass only supplies the interval, taken from the agent's monitoring
 * settings.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.BackgroundServices;

/// <summary>
/// Background service responsible for periodically monitoring Azure Event Hub resources.
/// </summary>
public class AzureEventHubMonitoringBackgroundService : DataCollectorBackgroundService<AzureEventHubMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>
{
    public AzureEventHubMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureEventHubMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>> logger,
        IOptionsMonitor<Settings.AgentSettingsModel> optionsMonitor,
        AzureEventHubMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// Converts the configured whole-second interval into a TimeSpan, so an IntervalInSeconds of 90
    /// yields one minute thirty seconds.
    /// </summary>
    protected override TimeSpan GetInterval(Settings.AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
