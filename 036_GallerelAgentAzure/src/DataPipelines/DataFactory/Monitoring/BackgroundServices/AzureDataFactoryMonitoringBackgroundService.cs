/*
 * Hands the Data Factory monitor collector, settings monitor, logger and channel writer to the
 * shared data-collector background service, adding only the interval rule. The base class decides
 * when to call that rule and what goes to the channel.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.BackgroundServices;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

using System;
using System.Threading.Channels;

namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.BackgroundServices;

public class AzureDataFactoryMonitoringBackgroundService : DataCollectorBackgroundService<AzureDataFactoryMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
  /// <summary>
  /// Only forwards its dependencies to the base constructor.
  /// </summary>
  public AzureDataFactoryMonitoringBackgroundService(
      ILogger<DataCollectorBackgroundService<AzureDataFactoryMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
      IOptionsMonitor<AgentSettingsModel> optionsMonitor,
      AzureDataFactoryMonitorDataCollector dataCollector,
      ChannelWriter<MonitorUnionType> channelWriter
      ) : base(logger, optionsMonitor, dataCollector, channelWriter)
  {
  }

  /// <summary>
  /// Converts the configured seconds to a TimeSpan. For example, 60 gives one minute.
  /// </summary>
  protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}
