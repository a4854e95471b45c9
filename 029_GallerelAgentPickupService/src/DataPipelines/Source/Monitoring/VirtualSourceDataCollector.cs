using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines.Source.Monitoring;

/// <summary>
/// Virtual Source data collector that writes a monitoring message carrying the current agent settings to the channel.
/// </summary>
public class VirtualSourceDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<VirtualSourceDataCollector> _logger;
    /// <summary>
    /// Not readonly because Reload replaces it. Each GetDataAsync call uses whichever settings are
    /// current at that moment.
    /// </summary>
    private AgentSettingsModel _settingsModel;
    private DateTime _lastProcessedTime = DateTime.MinValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualSourceDataCollector"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="settingsModel">Agent settings model.</param>
    /// <param name="serviceScopeFactory">Service scope factory for dependency injection.</param>
    public VirtualSourceDataCollector(
        ILogger<VirtualSourceDataCollector> logger,
        IOptions<AgentSettingsModel> settingsModel,
        IServiceScopeFactory serviceScopeFactory)
    {
        // Only the options value seen at construction is kept. Later settings arrive only through
        // Reload.
        _settingsModel = settingsModel.Value;
        _logger = logger;
        _logger.LogDebug($"VirtualSourceDataCollector initialized");
    }

    /// <summary>
    /// Gets data asynchronously and writes it to the channel.
    /// </summary>
    /// <param name="writer">The channel writer to write the data to.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    /// <returns>True if data collection was successful, otherwise false.</returns>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for VirtualSource");

        try
        {
            // Check for cancellation
            if (stoppingToken.IsCancellationRequested)
            {
                _logger.LogWarning("Operation was canceled.");
                return false;
            }

            var virtualSourceUnionType = new Models.VirtualSourceUnionType
            {
                AgentSettingsModel = _settingsModel,
            };

            var wrappedMessage = new MonitorUnionType
            {
                Type = SourceType.VirtualSources,
                VirtualSourceType = virtualSourceUnionType,
                ResourceUpdateInterval = TimeSpan.FromSeconds(_settingsModel.Logging.IntervalInSeconds)
            };

            // On a full bounded channel this waits for space. Cancellation during the wait lands
            // in the catch below and returns false.
            await writer.WriteAsync(wrappedMessage, stoppingToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing data in CityWeatherMonitoringSource.");
            return false;
        }
    }

    /// <summary>
    /// Reloads the data collector with new settings from the configuration management system.
    /// </summary>
    /// <param name="settings">New agent settings model.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;
    }

    /// <summary>
    /// Resets the last processed time for a given configuration ID.
    /// </summary>
    /// <param name="Id">Configuration ID to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // The collector keeps a single timestamp, so any Id resets it.
        _lastProcessedTime = DateTime.MinValue;
    }

    /// <summary>
    /// Internal wrapper for log entry information.
    /// </summary>
    /// <param name="Timestamp">Parsed timestamp from log entry.</param>
    /// <param name="RawLine">Original log line text.</param>
    /// <param name="Level">Log level extracted from the entry.</param>
    private record LogEntryWrapper(DateTimeOffset Timestamp, string RawLine, string Level);
}
