/*
 * Runs AzureSqlMonitorDataCollector on a timer through the shared base background service, which
 * writes its messages to the channel. The only behaviour added here is the polling interval.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.BackgroundServices;

using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

public class AzureSqlMonitorDataCollectorBackgroundService : DataCollectorBackgroundService<AzureSqlMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AzureSqlMonitorDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<AzureSqlMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AzureSqlMonitorDataCollector sourceService,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Falls back to 60 seconds when the Monitoring section is absent; for example,
        // IntervalInSeconds 30 gives a 30 second interval.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring?.IntervalInSeconds ?? 60);
    }
}
