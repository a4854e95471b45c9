/*
 * Runs the SQL Managed Instance collector on a repeating schedule through the shared collector
 * background service, which receives the logger, the settings monitor, the collector and the
 * channel writer. The only thing this class adds is the interval, which it takes from the
 * monitoring settings.
 */
using System.Threading.Channels;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.Azure.Settings;

namespace Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.BackgroundServices;

/// <summary>
/// Background service for monitoring Azure SQL Managed Instances using event-driven channels.
/// </summary>
/// <param name="logger">The logger instance.</param>
/// <param name="optionsMonitor">The options monitor for accessing configuration settings.</param>
/// <param name="dataCollector">The Azure SQL Managed Instance monitor data collector.</param>
/// <param name="channelWriter">The channel writer for the monitor union type channel.</param>
public class AzureSqlManagedInstanceMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AzureSqlManagedInstanceMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AzureSqlManagedInstanceMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AzureSqlManagedInstanceMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    /// <summary>
    /// The seconds in Monitoring.IntervalInSeconds are converted directly, so 300 gives five
    /// minutes. The value is read from the settings model passed in, not from a stored copy.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
