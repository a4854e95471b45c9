using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.FileSource.Helpers;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

/// <summary>
/// FileHandler Logic 
/// </summary>
public class FileHandler : IErrorHandler, ILogAcknowledgementHandler
{
    /// <summary>
    /// Dependency Injected, Logging Interface
    /// </summary>
    private readonly ILogger<FileHandler> _logger;

    /// <summary>
    /// Dependency Injected, Helper class, that moves files to specified error folder
    /// Used to help us move files
    /// </summary>
    private readonly FileHelper _fileHelper;

    /// <summary>
    /// Handled Sourcetype, FileSystem
    /// </summary>
    public SourceType HandledType => SourceType.File;

    /// <summary>
    /// Dictionary, Configs that we will helper moving File to Backout folder
    /// </summary>
    private readonly Dictionary<Guid, FileSourceConfig> _configs;
    
    /// <summary>
    /// FileHandler Constructor.
    /// </summary>
    /// <param name="config">Settings</param>
    /// <param name="logger">ILogger FileHandler logger</param>
    /// <param name="fileHelper">Dependency Injected, Helper class, that moves files</param>
    public FileHandler(IOptionsMonitor<SettingsModel> config, ILogger<FileHandler> logger,
            FileHelper fileHelper)
    {
        // Snapshot taken at construction. Duplicate SourceConfigId values among Folders make
        // ToDictionary throw.
        _configs = config.CurrentValue.Folders.ToDictionary(f => f.SourceConfigId);
        _logger = logger;
        _fileHelper = fileHelper;
    }

    /// <summary>
    /// HandlerErrorAsync, will handle messages that are errors. 
    /// </summary>
    /// <param name="message">UnionType, object type we have processed from File</param>
    /// <param name="error">Error message</param>
    /// <param name="token">CancellationToken, signal to cancel the operation.</param>
    /// <returns>Task, task object that represents the asynchronous operation.</returns>
    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken token)
    {
        var fileInfoType = message.FileInfoType;
        if (fileInfoType is null)
        {
            // This only logs. Execution continues with a null fileInfoType, which is passed on to
            // the backout move below.
            _logger.LogWarning("File path was invalid, FilePath: {path}", message.FileInfoType?.File?.FullName);
        }

        // Without a matching folder config the file cannot be backed out, and it stays in the
        // in-process location.
        if (!_configs.TryGetValue(message.SourceConfigId, out var config))
        {
            _logger.LogError("Config not found for {Id}", message.SourceConfigId);
            return;
        }

        _logger.LogError("Error processing file {FilePath}: {Error}",
                    fileInfoType?.InProcessFileFullPath, error);

        // The move runs even when fileInfoType is null, so the helper receives null in that case.
        await _fileHelper.TryMoveFileToBackoutFolderAsync(fileInfoType, config, token);
    }
    
    /// <summary>
    /// HandleAckAsync, deletes the acknowledged file. 
    /// </summary>
    /// <param name="message">UnionType, object type we have processed from File</param>
    /// <param name="token">CancellationToken, signal to cancel the operation.</param>
    /// <returns>Task, task object that represents the asynchronous operation.</returns>
    public Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        // The null-forgiving operator assumes file messages always carry FileInfoType; a null
        // value throws here before the check below.
        var filePath = message.FileInfoType!.InProcessFileFullPath;

        if (string.IsNullOrWhiteSpace(filePath))
        {
            _logger.LogWarning("File path was invalid, FilePath: {path}", message.FileInfoType?.File?.FullName);
            return Task.CompletedTask;
        }
    
        // File.Delete does not throw if the file is already gone. The metric is then counted
        // anyway.
        File.Delete(filePath);
        FileProcessingMetrics.IncrementFilesAcknowledged();
        return Task.CompletedTask;
    }
}
