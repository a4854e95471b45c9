/*
 * Produces one weather log item for each configured city whose interval has elapsed, and writes it
 * to a channel for later batch processing. Each GetDataAsync call checks the cities in parallel
 * against a shared per-configuration timestamp map and reports whether anything was written.
 * Reload swaps the copied settings, and ResetLastProcessedTimeForConfiguration makes a known city
 * due again.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.Weather.Logging.Models;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Services;
using Gallerel.Libraries.Agent.Abstractions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.Azure.DataPipelines.Weather.Logging;

/// <summary>
/// Data collector that gathers weather log data for configured cities.
/// Reads current temperature and prepares log event data for processing.
/// </summary>
public class CityWeatherLogDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>
{
    private readonly ILogger<CityWeatherLogDataCollector> _logger;
    private readonly TemperatureService _temperatureService;
    /// <summary>
    /// Stores the last collection time per city ConfigurationId and is written from parallel tasks.
    /// Entries are overwritten but never removed, so a city with no entry counts as never
    /// collected.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new ConcurrentDictionary<Guid, DateTime>();
    /// <summary>
    /// Settings copied from the Logging section in the constructor and replaced by Reload.
    /// </summary>
    private int _globalInterval;
    private Gallerel.Agent.Azure.Settings.Logging _loggingConfig;
    private string _logApiBaseUrl;
    private int _agentId;

    public CityWeatherLogDataCollector(
        ILogger<CityWeatherLogDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        TemperatureService temperatureService)
    {
        _loggingConfig = options.Value.Logging;
        _globalInterval = _loggingConfig.IntervalInSeconds;
        _logApiBaseUrl = _loggingConfig.LogApi.LogApiUrl;
        _agentId = _loggingConfig.LogAgentId;

        _logger = logger;
        _temperatureService = temperatureService;
    }

    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        try
        {
            int dataWritten = 0;
            // Captured once, so every item in this cycle carries the same LogDateTime and stores
            // the same last processed time.
            var now = DateTime.UtcNow;

            // Bounded parallel processing — limits concurrency and respects cancellation
            await Parallel.ForEachAsync(_loggingConfig.Cities, stoppingToken, async (city, stoppingToken) =>
            {
                if (stoppingToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Operation was canceled.");
                    return;
                }

                var lastProcessed = _lastProcessedTime.GetValueOrDefault(city.ConfigurationId, DateTime.MinValue);

                // The extra second lets a city count as due when a call arrives slightly before
                // its full interval has passed. With a 60 s interval and a call 59.5 s later, 59.5
                // + 1 = 60.5 ≥ 60, so the city is collected now rather than a cycle later.
                var timeSinceLastProcessed = (now - lastProcessed) + TimeSpan.FromMilliseconds(1000);

                // A city's own IntervalInSeconds overrides the global value when set.
                if (timeSinceLastProcessed >= TimeSpan.FromSeconds(city.IntervalInSeconds ?? _globalInterval))
                {
                    var temperature = _temperatureService.GetTemperature(city.Name);

                    var item = new CityWeatherLoggingUnionType
                    {
                        Name = city.Name,
                        Temperature = temperature,
                        TemperatureError = city.TemperatureError,
                        TemperatureWarning = city.TemperatureWarning,
                        IntervalInSeconds = city.IntervalInSeconds ?? _globalInterval,
                        LogAgentId = _agentId,
                        LogApiUrl = _logApiBaseUrl,
                        LogDateTime = now
                    };

                    var dataItem = new LogUnionType
                    {
                        Type = SourceType.LoggingWeather,
                        LoggingCityWeatherType = item,
                        Size = city.Name.Length + 20 + 24, // Estimate: name length + 20 bytes for the five int fields + 24 bytes for the remaining fields.
                    };

                    await writer.WriteAsync(dataItem).ConfigureAwait(false);

                    // Mark as written — Interlocked ensures thread safety when multiple tasks write concurrently
                    Interlocked.Exchange(ref dataWritten, 1);

                    // Updated only after the write, so a write that throws leaves the city due on
                    // the next call.
                    _lastProcessedTime[city.ConfigurationId] = now;
                }
            }).ConfigureAwait(false);

            // Returns true when at least one city was written in this cycle. Returns false when no
            // city was due or none are configured.
            return dataWritten > 0;
        }
        catch (Exception e)
        {
            // Errors are logged and reported as false instead of propagating. This includes the
            // OperationCanceledException that Parallel.ForEachAsync raises on cancellation.
            _logger.LogError(e, "An error occurred while processing weather data.");
            return false;
        }
    }

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Keeps the timestamp map, so existing cities keep their schedule and a new
        // ConfigurationId is due at once.
        _loggingConfig = settings.Logging;
        _globalInterval = _loggingConfig.IntervalInSeconds;
        _logApiBaseUrl = _loggingConfig.LogApi.LogApiUrl;
        _agentId = _loggingConfig.LogAgentId;
    }

    /// <summary>
    /// Resets the last processed time for a specific configuration to zero,
    /// forcing the next data collection cycle to process this configuration.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Unknown ids are ignored, since a missing entry already reads as DateTime.MinValue and is
        // due.
        if (this._lastProcessedTime.ContainsKey(Id))
        {
            this._lastProcessedTime[Id] = DateTime.MinValue;
        }
    }
}
