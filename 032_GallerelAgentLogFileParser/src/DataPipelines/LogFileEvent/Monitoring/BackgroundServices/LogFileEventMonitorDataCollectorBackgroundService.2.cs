/*
 * Runs the LogFileEventMonitorDataCollector on a repeating schedule through the shared
 * DataCollectorBackgroundService base, which is given the collector and the channel writer that
 * carries MonitorUnionType messages; this subclass only supplies the interval between runs.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System.Threading.Channels;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.BackgroundServices;

public class LogFileEventMonitorDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<LogFileEventMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    LogFileEventMonitorDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<LogFileEventMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval comes from Monitoring.IntervalInSeconds in the settings passed in. When the
        // Monitoring section or the value is null it falls back to 60 seconds; for example, 15
        // gives a 15-second interval.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
    }
}
