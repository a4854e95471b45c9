/*
 * Runs the Service Bus monitor collector as a periodic background data collector. The shared base
 * class receives the logger, the settings monitor, the collector and a channel writer of monitor
 * items, and this class supplies only the wait between runs, read from the current agent settings.
 */
using System;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.BackgroundServices;

public class ServiceBusMonitoringDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<ServiceBusMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    ServiceBusMonitorDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter
) : DataCollectorBackgroundService<ServiceBusMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        var interval = agentSettingsModel.Monitoring.IntervalInSeconds;
        // A zero or negative IntervalInSeconds falls back to 60 seconds, so 0 gives one minute and
        // 30 gives 30 seconds.
        return TimeSpan.FromSeconds(interval > 0 ? interval : 60);
    }
}
