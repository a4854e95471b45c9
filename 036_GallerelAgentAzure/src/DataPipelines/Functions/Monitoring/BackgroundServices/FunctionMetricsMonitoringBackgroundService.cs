using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.BackgroundServices;

/// <summary>
/// Background service for collecting Azure Functions metrics from Application Insights.
/// Applies health monitoring thresholds to function execution metrics (for Functions).
/// </summary>
public class FunctionMetricsMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<FunctionMetricsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    FunctionMetricsMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<FunctionMetricsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    /// <summary>
    /// Gets the monitoring interval from settings.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // IntervalInSeconds is read from the settings passed in on each call, so a value of 300
        // gives a five-minute interval. No lower bound is applied here, and a value of zero yields
        // TimeSpan.Zero.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
