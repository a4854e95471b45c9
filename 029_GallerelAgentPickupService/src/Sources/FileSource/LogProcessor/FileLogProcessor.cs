using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Sources.FileSource.LogProcessor;

/// <summary>
/// Processor for file-based sources.
/// </summary>
public class FileLogProcessor : Sources.Base.LogProcessorBase<FileSourceConfig>
{
    /// <summary>
    /// The handled <see cref="SourceType"/> type.
    /// </summary>
    public override SourceType HandledType => SourceType.File;

    /// <summary>
    /// Initialize a new processor for <see cref="FileSourceConfig"/> messages.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="settings"></param>
    /// <param name="validator"></param>
    public FileLogProcessor(ILogger<FileLogProcessor> logger,
        IOptionsMonitor<SettingsModel> settings,
        Infrastructure.Services.LogEventValidationService validator)
        : base(logger, settings, m => m.Folders, validator) { }

    /// <summary>
    /// Reads the whole file from its in-process path, not its original input path, because the
    /// source has already moved it there before queueing. InProcessFileFullPath must therefore be
    /// set. The whole file is held in memory as one string.
    /// </summary>
    protected override async Task<string?> ExtractPayloadAsync(UnionType message, CancellationToken token)
    {
        using StreamReader sr = new(message.FileInfoType!.InProcessFileFullPath);
        return await sr.ReadToEndAsync(token);
    }
}
