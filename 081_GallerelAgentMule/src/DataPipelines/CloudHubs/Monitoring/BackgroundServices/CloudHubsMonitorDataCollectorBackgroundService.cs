/*
 * Hooks the CloudHub monitoring collector into the shared data-collector background service by
 * passing its logger, settings monitor, collector and channel writer to the base class, and
 * supplies a repeat interval taken from the monitoring settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.BackgroundServices;

/// <summary>
/// Background service for collecting monitoring data from CloudHub Mule environments
/// </summary>
public class CloudHubsMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<CloudHubsMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>
{
    public CloudHubsMonitorDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<CloudHubsMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>> logger,
        IOptionsMonitor<Settings.AgentSettingsModel> optionsMonitor,
        CloudHubsMonitorDataCollector sourceServie,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceServie, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(Settings.AgentSettingsModel agentSettingsModel)
    {
        // Monitoring is read without a null check, so the settings must contain a Monitoring
        // section. An IntervalInSeconds of 30 gives a 30-second TimeSpan.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
