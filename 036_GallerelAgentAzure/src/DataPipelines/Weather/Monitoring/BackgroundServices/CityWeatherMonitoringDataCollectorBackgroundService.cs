/*
 * Wires the city weather monitoring collector and a MonitorUnionType channel writer into the
 * shared DataCollectorBackgroundService base. The interval comes from the monitoring settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.BackgroundServices;

public class CityWeatherMonitoringDataCollectorBackgroundService : DataCollectorBackgroundService<CityWeatherMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public CityWeatherMonitoringDataCollectorBackgroundService(
        ILogger<DataCollectorBackgroundService<CityWeatherMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        CityWeatherMonitorDataCollector sourceServie,
        ChannelWriter<MonitorUnionType> channelWriter) : base(logger, optionsMonitor, sourceServie, channelWriter)
    {
    }
    /// <summary>
    /// Supplies the base service's interval from the Monitoring section's IntervalInSeconds, which
    /// is separate from the logging pipeline's interval setting.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}
