/*
 * Runs the API Management monitor collector as a periodic job by passing it and the channel writer
 * to the shared DataCollectorBackgroundService base. The only behaviour added here is the wait
 * between collection runs, which is read from the agent settings each time GetInterval is called.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.BackgroundServices;

/// <summary>
///     Background service for monitoring Azure API Management endpoints.
/// </summary>
public class AzureApiManagementMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AzureApiManagementMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AzureApiManagementMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AzureApiManagementMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger,
        optionsMonitor,
        dataCollector, channelWriter)
{
    /// <inheritdoc />
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Uses the shared Monitoring interval rather than one specific to API Management; for
        // example, IntervalInSeconds of 300 gives a five minute TimeSpan.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
