/*
 * Hooks the hybrid monitoring collector into the shared data-collector background service by
 * passing through the logger, settings monitor and channel writer, and supplies a repeat interval
 * taken from the monitoring settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.BackgroundServices;

/// <summary>
/// Background service for collecting monitoring data from Hybrid Mule environments
/// </summary>
public class HybridsMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<HybridsMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>
{
    public HybridsMonitorDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<HybridsMonitorDataCollector, MonitorUnionType, Settings.AgentSettingsModel>> logger,
        IOptionsMonitor<Settings.AgentSettingsModel> optionsMonitor,
        HybridsMonitorDataCollector sourceServie,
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
