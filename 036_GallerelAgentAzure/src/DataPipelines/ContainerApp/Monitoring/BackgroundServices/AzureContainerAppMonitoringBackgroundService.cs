/*
 * Runs the Container App collector through the shared DataCollectorBackgroundService, which
 * receives the collector, the settings monitor and the channel writer for MonitorUnionType
 * messages.
 */
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.BackgroundServices;

/// <summary>
/// This is a background service for Azure Container App resources.
/// </summary>
public class AzureContainerAppMonitoringBackgroundService(
  ILogger<DataCollectorBackgroundService<AzureContainerAppMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
  IOptionsMonitor<AgentSettingsModel> optionsMonitor,
  AzureContainerAppMonitorDataCollector dataCollector,
  ChannelWriter<MonitorUnionType> channelWriter) : DataCollectorBackgroundService<AzureContainerAppMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
  /// <summary>
  /// Converts Monitoring.IntervalInSeconds to a TimeSpan; for example, 300 gives five minutes.
  /// </summary>
  protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}
