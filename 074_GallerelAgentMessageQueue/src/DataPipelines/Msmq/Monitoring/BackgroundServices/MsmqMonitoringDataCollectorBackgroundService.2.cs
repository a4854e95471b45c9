/*
 * Connects the MSMQ monitor data collector and a writer for a channel of MonitorUnionType to a
 * generic data-collector background service, passing the logger and the settings options monitor
 * to its base. This part only chooses the collection interval, taken from the Monitoring section
 * of the agent settings handed in.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.BackgroundServices;

using DataPipelines;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.MessageQueue.MsmqLibrary;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System.Diagnostics.CodeAnalysis;
using System.Threading.Channels;

/// <summary>
/// Background service for collecting MSMQ queue monitoring data.
/// </summary>
[ExcludeFromCodeCoverage]
public class MsmqMonitoringDataCollectorBackgroundService : DataCollectorBackgroundService<MsmqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Initializes a new instance of <see cref="MsmqMonitoringDataCollectorBackgroundService"/>.
    /// </summary>
    public MsmqMonitoringDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<MsmqMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        MsmqMonitorDataCollector sourceService,
        ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
    { }

    /// <inheritdoc/>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        var seconds = agentSettingsModel.Monitoring.IntervalInSeconds;

        // Any value of zero or less falls back to 60 seconds, so a missing or invalid setting
        // never yields an empty or negative interval; for example, 0 gives 60 seconds and 15 gives
        // 15 seconds.
        return TimeSpan.FromSeconds(seconds > 0 ? seconds : 60);
    }
}
