/*
 * Runs the content-file collector as a hosted background service by handing the collector, the
 * settings monitor and the MonitorUnionType channel writer to the generic
 * DataCollectorBackgroundService. The only behaviour it adds is the interval, which is read from
 * the current settings.
 */
using System;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.BackgroundServices;

public class ContentFileMonitorDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<ContentFileMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    ContentFileMonitorDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<ContentFileMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(
        logger,
        optionsMonitor,
        sourceService,
        channelWriter)
{
    /// <summary>
    /// The value comes from Monitoring.IntervalInSeconds, so 30 gives a 30-second interval; when
    /// the Monitoring section or the value is null, it falls back to 60 seconds.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
}
