/*
 * Sets the polling interval for the shared data collector background service, which reads from the
 * PostgreSQL log collector and writes LogUnionType items to the channel; the interval is the only
 * behavior added here.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.BackgroundServices;

public class PostgreSqlServerLoggingDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<PostgreSqlServerDataCollector, LogUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    PostgreSqlServerDataCollector sourceService,
    ChannelWriter<LogUnionType> channelWriter) : DataCollectorBackgroundService<PostgreSqlServerDataCollector, LogUnionType, AgentSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Seconds come from the Logging section of the settings, so an IntervalInSeconds of 30
        // gives a 30-second interval.
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
