/*
 * Wires the Application Insights collector into the shared data-collector background service by
 * passing the logger, options monitor, collector and channel writer to its base, and supplies the
 * timing through the one override.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.BackgroundServices;

/// <summary>
/// Data Collector Background Service for Azure Application Insights.
/// </summary>
public class ApplicationInsightsMonitoringBackgroundService : DataCollectorBackgroundService<ApplicationInsightsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public ApplicationInsightsMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<ApplicationInsightsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        ApplicationInsightsMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // The interval comes from Monitoring.IntervalInSeconds in the settings passed in, the same
        // value the collector stamps as ResourceUpdateInterval; for example, 60 gives one minute.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
