using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Helpers;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging;

/// <summary>
/// Handles operations for <see cref="SourceType.File"/> log sources, including error handling and post-processing actions.
/// </summary>
/// <remarks>
/// This class centralizes the handling of errors and post-processing tasks for file-based log sources, ensuring
/// that failed files are moved to a backout folder and that all file-related errors are properly logged and handled. It
/// implements the <see cref="IErrorHandler"/> and <see cref="ILogAcknowledgementHandler"/> interfaces to provide
/// consistent handling for error and acknowledgment scenarios. This class is typically used internally by the agent's
/// file source pipeline.</remarks>
public class FileSourceDataHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<FileSourceDataHandler> _logger;
    private readonly FileHelper _fileHelper;
    private readonly Dictionary<Guid, FileConfig> _configs;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileSourceDataHandler"/> class, which is responsible for handling
    /// log events originating from file sources. It manages configuration updates and error handling for file-based log
    /// sources.
    /// </summary>
    /// <param name="optionsMonitor">The options monitor. Monitors and provides live updates to configuration settings for the agent.</param>
    /// <param name="logger">The logger used to record diagnostic and operational information for the handler.</param>
    /// <param name="fileHelper">Helper class for performing common file operations, such as moving files to the backout folder.</param>
    public FileSourceDataHandler(IOptionsMonitor<AgentSettingsModel> optionsMonitor, ILogger<FileSourceDataHandler> logger, FileHelper fileHelper)
    {
        // ToDictionary throws on a duplicate ConfigurationId at startup, while the reload below
        // uses the indexer, so there a later duplicate silently replaces an earlier one.
        _configs = optionsMonitor.CurrentValue.Logging.Files.ToDictionary(f => f.ConfigurationId);
        _logger = logger;
        _fileHelper = fileHelper;
        _logger.LogDebug("FileSourceDataHandler initialized with {ConfigCount} configurations", _configs.Count);

        optionsMonitor.OnChange(updatedConfig =>
        {
            _logger.LogDebug("Configuration change detected, updating {ConfigCount} FileSource configs", updatedConfig.Logging.Files.Count);
            // Clearing before refilling means a config removed from settings is dropped, so errors
            // or acks for its files then take the config-not-found paths.
            lock (_configs)
            {
                _configs.Clear();
                foreach (var config in updatedConfig.Logging.Files)
                {
                    _configs[config.ConfigurationId] = config;
                }
            }
        });
    }

    /// <inheritdoc/>
    public SourceType HandledType => SourceType.File;

    /// <summary>
    /// Handles errors for messages from file log sources.
    /// </summary>
    /// <remarks>If processing fails, the file is moved to the configured backout folder. If the file cannot be moved, a warning is logged with the file path. This method is invoked automatically when a file log source message encounters an error.</remarks>
    /// <param name="message">The message containing information about the file source and its associated error. Must not be null.</param>
    /// <param name="error">The error message describing the failure encountered while processing the file source message.</param>
    /// <param name="token">A cancellation token that can be used to cancel the error handling operation.</param>
    public async Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token)
    {
        _logger.LogDebug("HandleErrorAsync called for config {ConfigId}, file: {FilePath}, error: {Error}",
            message.SourceConfigId, message.FileInfoType?.File?.FullName, error);
        
        // The finally releases the claim on every path, including the early returns and an
        // exception from the backout move, so a failed file can be picked up again.
        try
        {
            // Gets the file path from the message.
            if (message.FileInfoType is not FileInfoType fi)
            {
                _logger.LogWarning("File path was invalid, FilePath: {path}", message.FileInfoType?.File?.FullName);
                return;
            }

            // Gets the FileConfig from the dictionary.
            if (!TryGetConfig(message.SourceConfigId, out var messageConfiguration))
            {
                _logger.LogError("Config not found for {Id}", message.SourceConfigId);
                return;
            }

            _logger.LogDebug("Found config for {ConfigId}, attempting to move file to backout folder", message.SourceConfigId);
            // Logs the in-process path, which is the location the backout move acts on, rather
            // than the original file path.
            _logger.LogError("Error processing file {FilePath}: {Error}", fi.InProcessFileFullPath, error);
            
            // Try to move file to backout folder.
            await _fileHelper.TryMoveFileToBackoutFolderAsync(fi, messageConfiguration, token);
            
            _logger.LogDebug("Completed backout folder move for file {FilePath}", fi.InProcessFileFullPath);
        }
        finally
        {
            // Release the in-use claim so this file can be picked up again later (e.g., once the issue is resolved).
            message.OnProcessingComplete?.Invoke();
        }
    }

    /// <summary>
    /// Handles acknowledgement of a processed log message by deleting the associated file.
    /// </summary>
    /// <remarks>This method is typically called after a log message has been successfully processed to
    /// release and delete its file. If the file cannot be deleted, a warning is logged. This method is typically invoked
    /// automatically after processing log messages from file sources.</remarks>
    /// <param name="message">The message containing details about the processed log and its associated file.</param>
    /// <param name="token">A cancellation token that can be used to cancel the acknowledgement operation.</param>
    public async Task HandleAckAsync(LogUnionType message, CancellationToken token)
    {
        _logger.LogDebug("HandleAckAsync called for config {ConfigId}, file: {FilePath}", 
            message.SourceConfigId, message.FileInfoType?.File?.FullName);

        // The claim is released only once the file is gone, backed out or quarantined; otherwise
        // it stays claimed so an already-sent file is not picked up and sent again.
        var releaseClaim = false;

        try
        {
            // A blank in-process path leaves nothing to delete or move, so the claim is released
            // rather than held forever.
            if (message.FileInfoType is not FileInfoType fileInfo || string.IsNullOrWhiteSpace(fileInfo.InProcessFileFullPath))
            {
                _logger.LogWarning("File path was invalid, FilePath: {path}", message.FileInfoType?.File?.FullName);
                releaseClaim = true;
                return;
            }

            var fullPath = fileInfo.InProcessFileFullPath;

            try
            {
                _logger.LogDebug("Deleting file {FilePath}", fullPath);
                // File.Delete does not throw when the file is already missing, so a file removed
                // by something else also counts as a successful ack.
                File.Delete(fullPath);
                _logger.LogDebug("Successfully deleted file {FilePath}", fullPath);
                releaseClaim = true;
                return;
            }
            catch (Exception ex)
            {
                // LOG-8738: If delete fails after successful API send, move failed file to backout folder.
                // This avoids immediate resend loops on the same in-process file.
                _logger.LogError(ex,
                    "Failed to delete acknowledged file {FilePath}. Attempting backout move to avoid duplicate resend.",
                    fullPath);
            }

            // Reached only after the delete threw; the backout folder needs the config, and
            // without it the file can only be quarantined where it is.
            if (!TryGetConfig(message.SourceConfigId, out var messageConfiguration))
            {
                _logger.LogError("Config not found for acknowledged file {FilePath} (ConfigId: {ConfigId}). Attempting in-place quarantine.",
                    fullPath, message.SourceConfigId);
                // The quarantine result alone decides whether the claim is released.
                releaseClaim = TryQuarantineInPlace(fileInfo, fullPath, token);
                return;
            }

            try
            {
                await _fileHelper.TryMoveFileToBackoutFolderAsync(fileInfo, messageConfiguration, token);
                _logger.LogWarning("Moved acknowledged file {FilePath} to backout after delete failure", fullPath);
                releaseClaim = true;
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Failed to quarantine acknowledged file {FilePath}. Leaving claim active to avoid immediate resend.",
                    fullPath);
                // Returns with releaseClaim still false, so the claim stays active.
                return;
            }
        }
        finally
        {
            // Ensure the in-use claim is released when delete or quarantine cleanup succeeds.
            if (releaseClaim)
            {
                message.OnProcessingComplete?.Invoke();
            }
        }
    }

    private bool TryGetConfig(Guid configId, [MaybeNullWhen(false)] out FileConfig config)
    {
        lock (_configs)
        {
            return _configs.TryGetValue(configId, out config);
        }
    }

    private bool TryQuarantineInPlace(FileInfoType fileInfoType, string fullPath, CancellationToken token)
    {
        if (fileInfoType == null)
        {
            return false;
        }

        try
        {
            // The file is moved onto its own full name with overwrite; an empty or whitespace
            // result means the move did not take place.
            var quarantinedPath = _fileHelper.SafeMoveFile(fileInfoType.File, fileInfoType.File.FullName, forBackout: true, token);
            if (string.IsNullOrWhiteSpace(quarantinedPath))
            {
                return false;
            }

            // Both the FileInfo and the in-process path are updated so later steps act on the
            // quarantined location, not the old one.
            fileInfoType.File = new FileInfo(quarantinedPath);
            fileInfoType.InProcessFileFullPath = quarantinedPath;

            // Clear read-only attribute if present to keep future operations stable.
            fileInfoType.File.Refresh();
            if (fileInfoType.File.Exists)
            {
                // File.Delete throws on a read-only file, so the flag is cleared to let a later
                // delete succeed.
                fileInfoType.File.Attributes &= ~FileAttributes.ReadOnly;
            }

            _logger.LogWarning("Quarantined acknowledged file {FilePath} in place after delete failure", fullPath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to quarantine acknowledged file {FilePath} in place. Leaving claim active to avoid immediate resend.",
                fullPath);
            return false;
        }
    }
}
