namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.Settings;

using System.Threading.Channels;

/// <summary>
/// Handles log data with the BlobContainers source type.
/// Implements log acknowledgement behaviors for success and error outcomes.
/// </summary>
/// <remarks>
/// Success actions: Queues the processed blob for deletion.
/// Error actions: Moves the blob to the backout container of its configuration and releases it from tracking.
/// </remarks>
public class BlobContainersDataHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<BlobContainersDataHandler> _logger;
    private readonly IBlobAdminService _adminService;
    private readonly ChannelWriter<DeleteMessage> _deleteWriter;
    private volatile Dictionary<Guid, BlobStorageConfiguration> _configs;

    /// <summary>
    /// Creates the handler and keeps its configurations in sync with settings changes.
    /// </summary>
    /// <param name="optionsMonitor">Configuration monitor for tracking settings changes.</param>
    /// <param name="logger">Logger instance for tracking operations.</param>
    /// <param name="adminService">Service for administrative tasks on blob storage.</param>
    /// <param name="deleteChannel">Channel writer for queuing blobs to delete.</param>
    public BlobContainersDataHandler(
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        ILogger<BlobContainersDataHandler> logger,
        IBlobAdminService adminService,
        ChannelWriter<DeleteMessage> deleteChannel)
    {
        // ToDictionary throws ArgumentException if two configurations share a ConfigurationId; the
        // change handler below lets the last one win instead.
        _configs = optionsMonitor.CurrentValue.Logging.BlobContainers.ToDictionary(static c => c.ConfigurationId);
        _logger = logger;
        _adminService = adminService;
        _deleteWriter = deleteChannel;

        _logger.LogDebug("BlobContainersDataHandler initialized with {ConfigCount} configurations", _configs.Count);

        // Replaces the whole configuration set on each settings change, so error handling looks up
        // blobs against the current settings.
        optionsMonitor.OnChange(updatedConfig =>
        {
            _logger.LogDebug("Configuration change detected, updating {ConfigCount} BlobContainer configs", updatedConfig.Logging.BlobContainers.Count);
            // Building a fresh set drops configurations removed from settings; without it their ids
            // would keep resolving to stale entries.
            var configs = new Dictionary<Guid, BlobStorageConfiguration>();
            foreach (var blobConfig in updatedConfig.Logging.BlobContainers)
            {
                configs[blobConfig.ConfigurationId] = blobConfig;
            }
            _configs = configs;
        });
    }

    /// <summary>
    /// Gets the source type that this handler is responsible for processing.
    /// This property identifies the category of log data handled by this handler.
    /// </summary>
    public SourceType HandledType => SourceType.BlobContainer;

    /// <summary>
    /// Handles acknowledgment for a blob storage message by queueing it for deletion.
    /// The blob has been successfully processed, so it can now be safely deleted.
    /// </summary>
    /// <param name="message">The blob storage message that was successfully processed.</param>
    /// <param name="token">Cancellation token for the operation.</param>
    public async Task HandleAckAsync(LogUnionType message, CancellationToken token)
    {
        _logger.LogDebug("HandleAckAsync called for blob from config {ConfigId}", message.SourceConfigId);

        // With no blob details there is nothing to delete: nothing is queued and
        // OnProcessingComplete is not invoked here.
        if (message.BlobStorageMessageType == null)
        {
            _logger.LogError("BlobStorageMessageType is null in HandleAckAsync");
            return;
        }

        _logger.LogDebug("Enqueueing blob {BlobName} for deletion", message.BlobStorageMessageType.StorageBlob.FullName);
        // OnProcessingComplete travels with the message, so releasing tracking is left to whoever
        // consumes the delete message. WriteAsync waits while a bounded channel is full and throws
        // if the token is cancelled or the channel is completed.
        await _deleteWriter.WriteAsync(new DeleteMessage(
            message.SourceConfigId,
            message.BlobStorageMessageType,
            message.OnProcessingComplete), token);

        _logger.LogDebug("Enqueued blob {BlobName} for deletion (ConfigId: {ConfigId})",
            message.BlobStorageMessageType.StorageBlob.FullName, message.SourceConfigId);
    }

    /// <summary>
    /// Handles an error associated with a blob storage message.
    /// Moves the blob to the error container for administrative review.
    /// </summary>
    /// <param name="message">The blob storage message that encountered an error.</param>
    /// <param name="error">The error message describing what went wrong.</param>
    /// <param name="token">Cancellation token for the operation.</param>
    public async Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token)
    {
        _logger.LogDebug("HandleErrorAsync called for blob from config {ConfigId}, error: {Error}",
            message.SourceConfigId, error);

        if (message.BlobStorageMessageType == null)
        {
            _logger.LogError("BlobStorageMessageType is null in HandleErrorAsync");
            return;
        }

        // Every path below invokes OnProcessingComplete exactly once: after a successful move,
        // when the configuration is missing, and when the move fails or throws.
        try
        {
            _logger.LogDebug("HandleErrorAsync: Error processing {Blob}: {Error}", message.BlobStorageMessageType.StorageBlob.FullName, error);

            // A configuration removed from settings after the blob was picked up is no longer
            // found and takes the else branch.
            if (_configs.TryGetValue(message.SourceConfigId, out var config))
            {
                _logger.LogDebug("Found config {ConfigId}, moving blob {BlobName} to backout container {BackoutContainer}",
                    message.SourceConfigId, message.BlobStorageMessageType.StorageBlob.FullName, config.BackoutContainerName);

                // Use the clients from the BlobStorageMessageType (contains both InProcess and BackoutContainer clients)
                if (!await _adminService.MoveBlobAsync(message.BlobStorageMessageType.BackoutBlobContainerClient, message.BlobStorageMessageType.InProcessBlobClient, config, token))
                {
                    _logger.LogError("Failed to move blob {Blob} to backout (will retry on next scan). Original error: {Error}", message.BlobStorageMessageType.StorageBlob.FullName, error);
                    message.OnProcessingComplete?.Invoke();
                    return;
                }
                // Tracking is released only after MoveBlobAsync returns, so the blob stays tracked
                // while it is being moved.
                _logger.LogInformation("Moved blob {BlobName} to backout container (Original error: {Error})", message.BlobStorageMessageType.StorageBlob.FullName, error);

                // Release tracking after the successful move
                message.OnProcessingComplete?.Invoke();
                _logger.LogDebug("Released blob {BlobName} from tracking after successful move to backout", message.BlobStorageMessageType.StorageBlob.FullName);
            }
            else
            {
                _logger.LogError("Configuration {ConfigId} not found for blob {BlobName} - cannot move to backout",
                    message.SourceConfigId, message.BlobStorageMessageType.StorageBlob.FullName);

                // Release even if we can't find the config - don't want to leak the lock
                message.OnProcessingComplete?.Invoke();
            }
        }
        catch (Exception ex)
        {
            // This also catches OperationCanceledException from the token, so cancellation
            // releases the blob as well.
            _logger.LogError(ex, "Failed to move blob {Blob} to backout (will retry on next scan). Original error: {Error}", message.BlobStorageMessageType.StorageBlob.FullName, error);

            // Release even on failure - don't want to leak the lock
            message.OnProcessingComplete?.Invoke();
            _logger.LogDebug("Released blob {Blob} from tracking after move failure", message.BlobStorageMessageType.StorageBlob.FullName);
        }
    }
}
