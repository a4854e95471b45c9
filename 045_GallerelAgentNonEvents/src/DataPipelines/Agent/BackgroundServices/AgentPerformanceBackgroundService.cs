/*
 * Hooks the agent performance collector into the shared collector background service by supplying
 * its logger, settings monitor, collector and channel writer. Only the run interval is defined
 * here.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System;
using System.Threading.Channels;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent.BackgroundServices
{
    /// <summary>
    /// Background service that produces the Agent's own performance statistics.
    /// </summary>
    public sealed class AgentPerformanceBackgroundService(
        ILogger<AgentPerformanceBackgroundService> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AgentPerformanceDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : DataCollectorBackgroundService<AgentPerformanceDataCollector, MonitorUnionType, AgentSettingsModel>(
            logger,
            optionsMonitor,
            dataCollector,
            channelWriter)
    {
        /// <summary>
        /// Applies the same 60-second floor the collector uses for its reported interval: a
        /// configured 30 gives 60, and 300 stays 300.
        /// </summary>
        protected override TimeSpan GetInterval(AgentSettingsModel settings) =>
            TimeSpan.FromSeconds(Math.Max(60, settings.Monitoring.IntervalInSeconds));
    }
}
