/*
 * Runs the Mule monitor collector as a background service that writes MonitorUnionType items to a
 * channel. The shared base class receives the logger, the settings monitor, the collector and the
 * channel writer. This subclass only supplies the wait between collections, which it reads from
 * the agent settings.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.BackgroundServices;

public class MuleMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<MuleMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public MuleMonitorDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<MuleMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        MuleMonitorDataCollector sourceServie,
        ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceServie, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval is whole seconds taken from Monitoring.IntervalInSeconds, so a setting of
        // 30 gives a TimeSpan of 00:00:30.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
