/*
 * A hosted service that runs the shared collector loop around LogFileEventMonitorDataCollector and
 * writes MonitorUnionType messages to the channel. Its only change to the base loop is the polling
 * interval.
 */
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.BackgroundServices;

public class LogFileEventMonitorDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<LogFileEventMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    LogFileEventMonitorDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter
)
    : DataCollectorBackgroundService<
        LogFileEventMonitorDataCollector,
        MonitorUnionType,
        AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    /// <summary>
    /// Read from the settings each time it is requested; without a Monitoring section the interval
    /// is 60 seconds.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) =>
        TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
}
