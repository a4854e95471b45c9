/*
 * Runs the SQL Server monitor collector through the shared collector background service base,
 * which receives the collector and the channel writer for MonitorUnionType messages. This type
 * only supplies the interval.
 */
namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.BackgroundServices;

using System;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Models.Generic;

/// <summary>
/// Here we collect messages and put them in the processing queue 
/// </summary>
public class SqlServerMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<SqlServerMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// All dependencies pass straight to the base constructor; nothing is stored here.
    /// </summary>
    public SqlServerMonitorDataCollectorBackgroundService(ILogger<DataCollectorBackgroundService<SqlServerMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger, IOptionsMonitor<AgentSettingsModel> optionsMonitor, SqlServerMonitorDataCollector sourceService, ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // A missing Monitoring section or a null IntervalInSeconds falls back to 60 seconds; a
        // configured 30 gives 30 seconds.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
    }
}
