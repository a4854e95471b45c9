#region

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Sources.Base;

#endregion

/// <summary>
/// FileLogProcessor class, Process incoming Files from FileSystem.
/// This class is a LogProcessorBase implementation for processing log events from FileSystem (File path given in configuration).
/// It extracts payloads from FileInfo, validates them, and forwards valid log events to the configured log destinations.
/// </summary>
public class FileLogProcessor(
    ILogger<FileLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    Gallerel.Agent.PickupService.Infrastructure.Services.LogEventValidationService validator)
    : LogProcessorBase<FileSourceConfig>(
        logger: logger,
        settings: settings,
        configurationSelector: m => m.Folders,
        validator)
{
    public override SourceType HandledType => SourceType.File;

    /// <summary>
    /// Extracts the payload from the FileInfo.
    /// </summary>
    /// <param name="message">The UnionType message containing the FileInfo.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Task of string: The content of the in-process file.</returns>
    protected override async Task<string> ExtractPayloadAsync(UnionType message, CancellationToken token)
    {
        using StreamReader sr = new(message.FileInfoType!.InProcessFileFullPath);
        // Any IO error, such as the file being missing, propagates to the caller, unlike the blob
        // processor, which returns empty.
        return await sr.ReadToEndAsync(token);
    }
}
