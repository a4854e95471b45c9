/*
 * Specializes the generic data collector background service for the ActiveMQ monitor collector,
 * passing the logger, settings monitor, collector and channel writer unchanged to the base class
 * and overriding only the interval taken from monitoring settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.MessageQueue.Settings;

using System.Threading.Channels;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.BackgroundServices;

public class ActiveMqMonitoringDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<ActiveMqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger, 
    IOptionsMonitor<AgentSettingsModel> optionsMonitor, 
    ActiveMqMonitorDataCollector sourceService, ChannelWriter<MonitorUnionType> channelWriter) 
    : DataCollectorBackgroundService<ActiveMqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{  
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        var interval = agentSettingsModel.Monitoring.IntervalInSeconds;
        // A zero or negative IntervalInSeconds falls back to 60 seconds, so 15 gives 15 seconds
        // while 0 or -5 gives one minute.
        return TimeSpan.FromSeconds(interval > 0 ? interval : 60);
    }
}
