using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp.BackgroundServices;

/// <summary>
/// Background service for FTP/SFTP monitoring.
/// </summary>
public class FtpDataCollectorBackgroundService : DataCollectorBackgroundService<FtpDataCollector, MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FtpDataCollectorBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">Logger for background service operations.</param>
    /// <param name="optionsMonitor">Options monitor for agent settings (enables hot-reload).</param>
    /// <param name="dataCollector">Data collector instance for FTP/SFTP operations.</param>
    /// <param name="channelWriter">Channel writer for publishing collected monitor data.</param>
    public FtpDataCollectorBackgroundService(
        ILogger<FtpDataCollectorBackgroundService> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        FtpDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// Gets interval from Monitoring settings.
    /// </summary>
    /// <param name="settings">Agent settings.</param>
    /// <returns>Monitoring interval.</returns>
    protected override TimeSpan GetInterval(AgentSettingsModel settings)
    {
        // The setting is read as seconds, so a value of 30 gives a 30-second interval between
        // collection runs. TimeSpan.FromSeconds throws OverflowException when the value is outside
        // the range a TimeSpan can hold. Zero or negative values are passed through unchanged, so
        // any limit on them is left to the base class and the settings validation.
        return TimeSpan.FromSeconds(settings.Monitoring.IntervalInSeconds);
    }
}
