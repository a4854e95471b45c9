/*
 * Runs MSMQ monitoring collection as a hosted background service by specialising the shared
 * DataCollectorBackgroundService. It uses MsmqMonitorDataCollector as the source, MonitorUnionType
 * as the channel item and AgentSettingsModel as settings, and supplies only the interval.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.BackgroundServices;

public class MsmqMonitoringDataCollectorBackgroundService : DataCollectorBackgroundService<MsmqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public MsmqMonitoringDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<MsmqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        MsmqMonitorDataCollector sourceService,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    /// <summary>
    /// Gets the interval from monitoring configuration.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        var intervalSeconds = agentSettingsModel.Monitoring.IntervalInSeconds;
        // Non-positive values fall back to 60 seconds, so 0 or -5 give one minute while 30 gives
        // 30 seconds.
        return TimeSpan.FromSeconds(intervalSeconds > 0 ? intervalSeconds : 60);
    }
}
