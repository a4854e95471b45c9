/*
 * Binds the generic collector background service to the RabbitMQ monitor collector and a
 * MonitorUnionType channel writer. It only supplies the poll interval, and passes every other
 * dependency straight to the base constructor.
 */
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring;
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.BackgroundServices;

/// <summary>
/// Owns the RabbitMQ Monitoring polling loop. Reads <see cref="AgentSettingsModel.Monitoring"/> to decide
/// the poll interval.
/// </summary>
public sealed class RabbitMqMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<RabbitMqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public RabbitMqMonitorDataCollectorBackgroundService(
        Microsoft.Extensions.Logging.ILogger<DataCollectorBackgroundService<RabbitMqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        RabbitMqMonitorDataCollector dataCollector,
        System.Threading.Channels.ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel settings)
    {
        // A missing Monitoring section or a null interval gives 60 seconds. A value of 10 becomes
        // 30, while 45 stays 45.
        var seconds = settings.Monitoring?.IntervalInSeconds ?? 60;
        if (seconds < 30) seconds = 30; // hard floor — never poll tighter than 30s
        return TimeSpan.FromSeconds(seconds);
    }
}
