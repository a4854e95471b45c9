using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging;

/// <summary>
/// Represents a data processor specialized for <see cref="SourceType.File"/> log sources.
/// </summary>
/// <remarks>
/// This class processes log messages, reading payloads directly from log files and managing their lifecycle.
/// </remarks>
public class FileSourceDataProcessor : LogDataProcessorBase<FileConfig>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileSourceDataProcessor"/> class.
    /// </summary>
    public FileSourceDataProcessor(ILogger<FileSourceDataProcessor> logger, IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor, ILogDatabaseService logDatabaseService, ILogApiService logApiService, LogEventValidationService logEventValidationService, HandlerFactory handlerFactory)
        : base(logger, agentSettingsModelOptionsMonitor, logDatabaseService, logApiService, logEventValidationService, handlerFactory)
    {
        logger.LogDebug("FileSourceDataProcessor initialized");
    }

    /// <summary>
    /// Gets the source type handled by this processor.
    /// </summary>
    public override SourceType HandledType => SourceType.File;

    /// <summary>
    /// Gets the dictionary of FileConfig configurations.
    /// </summary>
    protected override Dictionary<Guid, FileConfig> GetConfigurationDictionary(Settings.Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for FileSource with {Count} configurations", loggingConfiguration.Files.Count);
        // ToDictionary throws if two file configs share a ConfigurationId.
        return loggingConfiguration.Files.ToDictionary(c => c.ConfigurationId);
    }

    /// <summary>
    /// Extracts the payload from the file for persistence or API output.
    /// </summary>
    protected override async Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken token)
    {
        _logger.LogDebug("Extracting payload from file: {FilePath}", message.FileInfoType?.InProcessFileFullPath);
        // Reads the whole file into memory as one string. The null-forgiving operators assume the
        // message has a FileInfoType with an in-process path; a missing file throws here.
        // StreamReader picks the encoding from a byte-order mark and falls back to UTF-8 when
        // there is none.
        using var sr = new StreamReader(message.FileInfoType!.InProcessFileFullPath!);
        return await sr.ReadToEndAsync(token);
    }
}
