using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.FileSource.Helpers;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.FileSource.Handlers;

/// <summary>
/// Handles file error moves and post-processing deletions.  
/// Moves files to the backout folder on error and deletes them after acknowledgment.  
/// </summary>
public class FileHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<FileHandler> _logger;
    private readonly FileHelper _fileHelper;
    private readonly Dictionary<Guid, FileSourceConfig> _configs;

    /// <inheritdoc />
    public SourceType HandledType => SourceType.File;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileHandler"/> class.  
    /// Builds a lookup dictionary from the configured folders in <see cref="SettingsModel"/>,
    /// keyed by <c>SourceConfigId</c>, and subscribes to live configuration changes.  
    /// </summary>
    /// <param name="optionsMonitor">Provides strongly-typed <see cref="SettingsModel"/> and reload notifications.</param>
    /// <param name="logger">Logger for this handler.</param>
    /// <param name="fileHelper">Helper class for moving files to backout.</param>
    public FileHandler(IOptionsMonitor<SettingsModel> optionsMonitor, ILogger<FileHandler> logger, FileHelper fileHelper)
    {
        // ToDictionary throws if two folders share a SourceConfigId, so duplicate ids stop
        // construction. A later reload keeps the last duplicate instead.
        _configs = optionsMonitor.CurrentValue.Folders
            .ToDictionary(f => f.SourceConfigId);

        _logger = logger;
        _fileHelper = fileHelper;

        // The same dictionary instance is refilled in place. It is not replaced, so the _configs
        // reference never changes after construction.
        optionsMonitor.OnChange(updatedConfig =>
               {
                   // Clearing first means folders removed from settings no longer resolve to a
                   // config.
                   lock (_configs)
                   {
                       _configs.Clear();
                       foreach (var fileConfig in updatedConfig.Folders)
                       {
                           _configs[fileConfig.SourceConfigId] = fileConfig;
                       }
                   }
               });
    }

    /// <summary>
    /// Handles an errored message by moving the in-process file to the configured backout folder.  
    /// </summary>
    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken token)
    {
        var fileInfo = message.FileInfoType;
        if (fileInfo is null)
        {
            _logger.LogWarning("File path was invalid, FilePath: {path}", message.FileInfoType?.File?.FullName);
        }

        // With no matching config the method returns, so the file is neither moved nor deleted.
        bool found;
        FileSourceConfig? config;
        lock (_configs)
        {
            found = _configs.TryGetValue(message.SourceConfigId, out config);
        }
        if (!found)
        {
            _logger.LogError("Config not found for {Id}", message.SourceConfigId);
            return;
        }

        // fileInfo may be null here, so the path is read with a null-conditional.
        _logger.LogError("Error processing file {FilePath}: {Error}", fileInfo?.InProcessFileFullPath, error);

        await _fileHelper.TryMoveFileToBackoutFolderAsync(fileInfo, config, token);
        message.OnProcessingComplete?.Invoke();
    }

    /// <summary>
    /// Handles a post-processing acknowledgment by deleting the in-process file
    /// and counting the acknowledged file.  
    /// </summary>
    public Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        var filePath = message.FileInfoType?.InProcessFileFullPath;
        // A blank path leaves the file untouched and does not count it as acknowledged.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            _logger.LogWarning("File path was invalid, FilePath: {path}", message.FileInfoType?.File?.FullName);
            return Task.CompletedTask;
        }

        // File.Delete does not throw when the file is already gone, so a repeated acknowledgment
        // still reaches the counter.
        File.Delete(filePath);
        message.OnProcessingComplete?.Invoke();

        // The counter runs only after Delete returns, so a failed delete is not counted.
        FileProcessingMetrics.IncrementFilesAcknowledged();

        return Task.CompletedTask;
    }
}
