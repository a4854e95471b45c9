using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Constants;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring
{
    /// <summary>
    /// Each cycle, sends one weather and one flood message per due city. Sends the
    /// initial-collection marker pair once, and sends deletions for cities missing for
    /// DELETION_THRESHOLD cycles.
    /// </summary>
    public class CityWeatherMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
    {
        // State Fields
        private readonly ILogger<CityWeatherMonitorDataCollector> _logger;
        private readonly TemperatureService _temperatureService;
        /// <summary>
        /// Keyed by ConfigurationId, not by name. An absent entry reads as DateTime.MinValue, so
        /// every city is due on its first cycle.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();

        // Configuration Fields
        private int _globalInterval;
        private Settings.Monitoring _monitoringConfig;
        /// <summary>
        /// A deletion is sent at this missed-cycle count. A count resets to 0 whenever the city is
        /// seen.
        /// </summary>
        private const int DELETION_THRESHOLD = 3;
        /// <summary>
        /// Deletion splits keys on this and reads only parts[0] and parts[1], so names are assumed
        /// not to contain it.
        /// </summary>
        private const string KeySeparator = ">>>";

        // Collection Lifecycle State
        private bool _initialCollectionComplete = false;

        // Category References (cached for deletion messages)
        private readonly CategoryDto _floodCategory;
        private readonly CategoryDto _weatherCategory;

        /// <summary>
        /// Dictionary tracking how many cycles each city/category combination has been missed.
        /// KEY FORMAT: "CategoryName + '>>>' + CityName"
        /// Example: "Flood>>>Stockholm" or "City>>>London"
        /// </summary>
        private ConcurrentDictionary<string, int> _lastSeenResources = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="CityWeatherMonitorDataCollector"/> class.
        /// </summary>
        /// <param name="logger">The logger instance for logging informational messages and errors.</param>
        /// <param name="options">The application settings containing monitoring configuration, including city definitions.</param>
        /// <param name="temperatureService">The service used to retrieve current temperature and flood data for cities.</param>
        /// <param name="categoryTypeService">The service providing the monitoring categories.</param>
        public CityWeatherMonitorDataCollector(
            ILogger<CityWeatherMonitorDataCollector> logger,
            IOptions<AgentSettingsModel> options,
            TemperatureService temperatureService,
            ICategoryTypeService categoryTypeService)
        {
            _monitoringConfig = options.Value.Monitoring;
            _globalInterval = _monitoringConfig.IntervalInSeconds;
            _logger = logger;
            _temperatureService = temperatureService;

            // Cache category references from scan results
            var categories = categoryTypeService.GetCategories();
            // Both categories must exist at construction; a missing one throws and no collector is
            // created.
            _floodCategory = categories.FirstOrDefault(c => c.Name == "Flood")
                ?? throw new InvalidOperationException("Flood category not found");

            _weatherCategory = categories.FirstOrDefault(c => c.Name == "City")
                ?? throw new InvalidOperationException("City category not found");
        }

        /// <summary>
        /// Asynchronously collects weather monitoring data for configured cities and writes the results to the provided channel.
        /// </summary>
        /// <remarks>For each city in the monitoring configuration whose interval has elapsed, the method retrieves current weather
        /// and flood data, creates MonitorUnionType instances, and writes them to the channel. Errors encountered during processing
        /// are logged and cause the method to return false.</remarks>
        /// <param name="writer">The ChannelWriter used to send collected weather monitoring data to downstream consumers.</param>
        /// <param name="stoppingToken">A CancellationToken that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous data collection operation. The task result is true if data collection completes
        /// without error; otherwise, false.</returns>
        public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
        {
            // Holds only the keys seen in this cycle. The missing-resource pass compares it
            // against _lastSeenResources.
            ConcurrentBag<string> seenThisCycle = [];

            try
            {
                await Parallel.ForEachAsync(_monitoringConfig.Cities, stoppingToken, async (city, c) =>
                {
                    var now = DateTime.UtcNow;
                    if (c.IsCancellationRequested)
                    {
                        _logger.LogWarning("Operation was canceled.");
                        return;
                    }

                    var lastProcessed = _lastProcessedTime.GetValueOrDefault(city.ConfigurationId, DateTime.MinValue);

                    // A per-city interval overrides the global one. Example: interval 60 s and
                    // last run 45 s ago, so the city is skipped this cycle.
                    if (now - lastProcessed < TimeSpan.FromSeconds(city.IntervalInSeconds ?? _globalInterval))
                    {
                        // A skipped city still counts as seen. Otherwise cities with long
                        // intervals would pile up missed cycles and be deleted.
                        MarkResourceAsSeen(city.Name, seenThisCycle);
                        return;
                    }

                    var temp = _temperatureService.GetTemperature(city.Name);
                    var flood = _temperatureService.GetFloodData(city.Name);

                    var tempUnion = new CityWeatherMonitoringUnionType
                    {
                        Name = city.Name,
                        Temperature = temp,
                        TemperatureError = city.TemperatureError,
                        TemperatureWarning = city.TemperatureWarning,
                        IntervalInSeconds = city.IntervalInSeconds ?? _globalInterval
                    };

                    var tempMonitoringType = new MonitorUnionType()
                    {
                        Type = SourceType.MonitoringWeather,
                        MonitoringCityWeatherType = tempUnion,
                        ResourceUpdateInterval = TimeSpan.FromSeconds(city.IntervalInSeconds ?? _globalInterval)
                    };

                    // Weather is written before flood for each city. The order between cities is
                    // not fixed, because they run in parallel.
                    await writer.WriteAsync(tempMonitoringType, c).ConfigureAwait(false);

                    var floodUnion = new CityFloodMonitoringUnionType
                    {
                        Name = city.Name,
                        FloodStatus = flood,
                        IntervalInSeconds = city.IntervalInSeconds ?? _globalInterval
                    };

                    var floodMonitoringType = new MonitorUnionType()
                    {
                        Type = SourceType.MonitoringFlood,
                        MonitoringCityFloodType = floodUnion,
                        ResourceUpdateInterval = TimeSpan.FromSeconds(city.IntervalInSeconds ?? _globalInterval)
                    };

                    await writer.WriteAsync(floodMonitoringType, c).ConfigureAwait(false);

                    // Stores the time taken at the start of this city's work, and only after both
                    // writes succeed. A failed write leaves the city due next cycle.
                    _lastProcessedTime[city.ConfigurationId] = now;
                    MarkResourceAsSeen(city.Name, seenThisCycle);
                }).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure ends the cycle with false. Cities not yet reached are not marked
                // seen, so each counts one missed cycle.
                _logger.LogError(ex, "An error occurred while processing data in CityWeatherMonitoringSource.");
                return false;
            }
            finally
            {
                // Runs after errors too. The first cycle only sends the marker pair and skips the
                // missing-resource pass; every later cycle runs that pass.
                if (!_initialCollectionComplete)
                {
                    // Markers carry an empty name and InitialCollectionComplete. Processors treat
                    // them as a signal, never as a resource.
                    await writer.WriteAsync(new MonitorUnionType()
                    {
                        Type = SourceType.MonitoringWeather,
                        ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                        MonitoringCityWeatherType = new CityWeatherMonitoringUnionType
                        {
                            Name = string.Empty,
                            InitialCollectionComplete = true
                        }
                    }, stoppingToken);

                    await writer.WriteAsync(new MonitorUnionType()
                    {
                        Type = SourceType.MonitoringFlood,
                        ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                        MonitoringCityFloodType = new CityFloodMonitoringUnionType
                        {
                            Name = string.Empty,
                            FloodStatus = string.Empty,
                            InitialCollectionComplete = true
                        }
                    }, stoppingToken);

                    // If either marker write throws, this stays false and the pair is sent again
                    // next cycle.
                    _initialCollectionComplete = true;
                    _logger.LogInformation("Initial collection cycle for CityWeatherMonitoringSource and CityFloodMonitoringSource completed.");
                }
                else
                {
                    await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
                }
            }
        }

        /// <summary>
        /// Replaces configuration only. Last-processed times and missed counts are kept, so a city
        /// with the same ConfigurationId keeps its schedule. Cities dropped from the new
        /// configuration are deleted after DELETION_THRESHOLD cycles.
        /// </summary>
        public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
        {
            _monitoringConfig = settings.Monitoring;
            _globalInterval = settings.Monitoring.IntervalInSeconds;
        }

        /// <summary>
        /// Makes the configuration due next cycle. An unknown Id is already due, so nothing is
        /// stored for it.
        /// </summary>
        public void ResetLastProcessedTimeForConfiguration(Guid Id)
        {
            if (_lastProcessedTime.ContainsKey(Id))
            {
                _lastProcessedTime[Id] = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Both categories are always marked together, so a city's weather and flood entries miss
        /// cycles in step.
        /// </summary>
        private void MarkResourceAsSeen(string cityName, ConcurrentBag<string> seenThisCycle)
        {
            MarkResourceAsSeen(_weatherCategory, cityName, seenThisCycle);
            MarkResourceAsSeen(_floodCategory, cityName, seenThisCycle);
        }

        private void MarkResourceAsSeen(CategoryDto category, string cityName, ConcurrentBag<string> seenThisCycle)
        {
            var compositeKey = category.Name + KeySeparator + cityName;

            seenThisCycle.Add(compositeKey);

            // The key enters at 0 the first time it is seen. Only keys seen at least once are ever
            // tracked for deletion.
            _ = _lastSeenResources.AddOrUpdate(
                compositeKey,
                0, // Reset missed count to 0
                (_, _) => 0 // Reset missed count to 0
            );
        }

        /// <summary>
        /// Processes resources that were not seen in the current monitoring cycle by tracking missed cycles and sending deletion messages for those that have exceeded the missed cycles threshold (3).
        /// </summary>
        private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken ct)
        {
            var resourcesToDelete = new List<string>();

            // STEP 1: Identify missing resources and track their deletion threshold cycles
            foreach (var resource in _lastSeenResources.ToArray())
            {
                string compositeKey = resource.Key;

                // Example: after a city is dropped from configuration, its count goes 1, 2, then 3
                // on the third cycle, which triggers deletion.
                if (!seenThisCycle.Contains(compositeKey))
                {
                    // Resource wasn't seen this cycle - increment missed cycles count
                    var missedCycles = _lastSeenResources.AddOrUpdate(
                        compositeKey,
                        1, // First missed cycle
                        (_, oldCount) => oldCount + 1);

                    // Check if resource has missed the threshold (3 cycles)
                    if (missedCycles >= DELETION_THRESHOLD)
                    {
                        // Because the test is >=, a key whose deletion failed is selected again on
                        // every later cycle.
                        resourcesToDelete.Add(compositeKey);
                        _logger.LogInformation(
                            "Weather: City '{Key}' not seen for {Cycles} cycles, marking for deletion",
                            compositeKey, missedCycles);
                    }
                    else
                    {
                        _logger.LogDebug(
                            "Weather: City '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                            compositeKey, missedCycles, DELETION_THRESHOLD);
                    }
                }
            }

            // STEP 2: Send deletion messages for resources that exceeded the missed cycles threshold
            foreach (var key in resourcesToDelete)
            {
                try
                {
                    // parts[0] is the category name and parts[1] the city, as built in
                    // MarkResourceAsSeen.
                    var parts = key.Split(KeySeparator);
                    var category = parts[0];
                    var cityName = parts[1];

                    _logger.LogInformation("Weather: Sending deletion message for city '{CityName}'", cityName);

                    // Any category other than the weather one is sent as a flood deletion.
                    if (category == _weatherCategory.Name)
                    {
                        await writer.WriteAsync(new MonitorUnionType()
                        {
                            Type = SourceType.MonitoringWeather,
                            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                            MonitoringCityWeatherType = new CityWeatherMonitoringUnionType
                            {
                                Name = cityName,
                                Delete = true,
                                Temperature = null,
                                TemperatureError = 0,
                                TemperatureWarning = 0,
                                IntervalInSeconds = _globalInterval
                            }
                        }, ct);
                    }
                    else
                    {
                        await writer.WriteAsync(new MonitorUnionType()
                        {
                            Type = SourceType.MonitoringFlood,
                            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                            MonitoringCityFloodType = new CityFloodMonitoringUnionType
                            {
                                Name = cityName,
                                Delete = true,
                                FloodStatus = string.Empty,
                                IntervalInSeconds = _globalInterval
                            }
                        }, ct);
                    }

                    // Removed only after the write succeeds; on failure the key stays tracked and
                    // is retried.
                    _ = _lastSeenResources.TryRemove(key, out _);

                    _logger.LogDebug("Weather: Removed '{Key}' from tracking dictionary after deletion", key);
                }
                catch (Exception ex)
                {
                    // A failed deletion is logged and the loop continues with the remaining keys.
                    _logger.LogError(ex,
                        "Weather: Error sending deletion message for city '{Key}'",
                        key);
                }
            }
        }
    }
}
