using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring;

/// <summary>
/// Background service that periodically monitors Boomi resources and updates their status.
/// Base class provides common message loop and channel propagation logic; this derived class
/// supplies DI types and interval configuration.
/// </summary>
public class BoomiMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<BoomiMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    BoomiMonitorDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<BoomiMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(
        logger, optionsMonitor, sourceService, channelWriter)
{
    /// <inheritdoc />
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The setting is read as a count of minutes, so a value of 5 polls every five minutes.
        // Because the interval is derived from the settings model, a value of zero gives a zero
        // interval.
        return TimeSpan.FromMinutes(agentSettingsModel.Monitoring.ExecutionRecordsRateOfApiRequests);
    }
}
