/*
 * Sets up the background service that collects web service monitoring data. Its constructor hands
 * the logger, settings monitor, collector and channel writer to the generic base class. Its only
 * logic of its own turns the configured monitoring interval into a TimeSpan for the base class.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;

namespace Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.BackgroundServices;

/// <summary>
/// Periodically scans configured web services and web URLs and pushes results through the pipeline.
/// </summary>
public class WebServicesMonitoringDataCollectorBackgroundService : DataCollectorBackgroundService<WebServicesMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Each dependency goes straight to the base class; this class stores no state of its own.
    /// </summary>
    public WebServicesMonitoringDataCollectorBackgroundService(
    ILogger<DataCollectorBackgroundService<WebServicesMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    WebServicesMonitorDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    /// <summary>
    /// The setting is read as seconds: an IntervalInSeconds of 30 gives 00:00:30, and 0 gives
    /// TimeSpan.Zero.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}
