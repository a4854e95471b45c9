using System.Threading.Channels;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a IDataCollector
/// </summary>
public interface IDataCollector<UNIONTYPE, SETTINGS>
{

    /// <summary>
    /// Gets the data asynchronous.
    /// </summary>
    /// <returns>True if data was collected.</returns>
    Task<bool> GetDataAsync(ChannelWriter<UNIONTYPE> writer, CancellationToken stoppingToken);

    /// <summary>
    /// Reloads the specified settings.
    /// </summary>
    /// <param name="settings">The settings.</param>
    void Reload(SETTINGS settings, CancellationToken stoppingToken);

    /// <summary>
    /// Resets the last processed time for a configuration.
    /// </summary>
    /// <param name="Id"></param>
    void ResetLastProcessedTimeForConfiguration(Guid Id);
}
