/*
 * Wires the city weather logging collector and a LogUnionType channel writer into the shared
 * DataCollectorBackgroundService base. The collection interval is taken from the logging settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.DataPipelines.Weather.Logging;
using Gallerel.Agent.Azure.DataPipelines.Weather.Logging.Models;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.Azure.BackgroundServices;


    public class CityWeatherLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<CityWeatherLogDataCollector, LogUnionType, AgentSettingsModel>
    {
        public CityWeatherLoggingDataCollectorBackgroundService(
            ILogger<DataCollectorBackgroundService<CityWeatherLogDataCollector, LogUnionType, AgentSettingsModel>> logger,
            IOptionsMonitor<AgentSettingsModel> optionsMonitor,
            CityWeatherLogDataCollector sourceServie,
            ChannelWriter<LogUnionType> channelWriter) : base(logger, optionsMonitor, sourceServie, channelWriter)
        {
        }
        /// <summary>
        /// Supplies the base service's interval from the Logging section's IntervalInSeconds.
        /// Per-city intervals are checked separately inside the collector, with this same value as
        /// their fallback.
        /// </summary>
        protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        {
            return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
        }
    }
