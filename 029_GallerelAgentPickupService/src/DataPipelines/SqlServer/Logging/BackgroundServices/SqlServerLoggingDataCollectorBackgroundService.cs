using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.BackgroundServices;

/// <summary>
/// Background service that periodically polls SQL Server for log events and publishes them to the processing queue.
/// </summary>
public class SqlServerLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<SqlServerDataCollector, LogUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerLoggingDataCollectorBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="optionsMonitor">Agent configuration monitor.</param>
    /// <param name="sourceService">The SQL Server data collector.</param>
    /// <param name="channelWriter">The channel writer for publishing messages.</param>
    public SqlServerLoggingDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<SqlServerDataCollector, LogUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        SqlServerDataCollector sourceService,
        ChannelWriter<LogUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    /// <summary>
    /// Determines the polling interval based on agent settings.
    /// </summary>
    /// <param name="agentSettingsModel">Agent settings containing poll interval configuration.</param>
    /// <returns>Time span between SQL Server polling operations.</returns>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Waits the logging interval from the current settings snapshot between polls.
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
