/*
 * Runs ContentFileMonitorDataCollector on a repeating schedule through the shared
 * DataCollectorBackgroundService base, which writes the collected MonitorUnionType messages to the
 * channel. Only the interval between runs is set here.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.BackgroundServices;

public class ContentFileMonitorDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<ContentFileMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        ContentFileMonitorDataCollector sourceService,
        ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<ContentFileMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Falls back to 60 seconds when the Monitoring section gives no value; a setting of 15
        // gives a 15-second interval.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
    }
}
