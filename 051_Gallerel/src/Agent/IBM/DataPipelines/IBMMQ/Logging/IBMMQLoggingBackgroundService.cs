using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging;

/// <summary>
///     Background service orchestrating IBM MQ log collection via periodic IDataCollector polling.
///     Delegates to IBMMQLogDataCollector for log source polling and writes messages to unbounded Channel.
/// </summary>
/// <remarks>
///     Uses managed IBM MQ connections for reliable queue manager communication.
/// </remarks>
public class IBMMQLoggingBackgroundService(
    ILogger<DataCollectorBackgroundService<IBMMQLogDataCollector, LogUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    IBMMQLogDataCollector sourceService,
    ChannelWriter<LogUnionType> channelWriter)
    : DataCollectorBackgroundService<IBMMQLogDataCollector, LogUnionType, AgentSettingsModel>(
        logger, optionsMonitor, sourceService,
        channelWriter)
{
    /// <summary>
    /// This interval drives how often GetDataAsync runs; per-source PollingInterval values shorter
    /// than it are effectively rounded up to it.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
