/*
 * Turns the outcome of processing a blob into blob storage work. An acknowledgement queues a
 * DeleteMessage on the shared delete channel for DeleteBackgroundService. An error moves the
 * in-process blob into the backout container through BlobContainerHelper. Per-source settings live
 * in a dictionary keyed by SourceConfigId, loaded from the current options at construction and
 * rebuilt under a lock whenever the options change.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Helpers;

using static Gallerel.Agent.PickupService.Sources.BlobContainerSource.Extensions.BlobContainersExtensions;

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource.Handlers;

/// <summary>
///     Handles the acknowledgment or error for a blob-based log event.
///     On ACK: queue the blob for deletion.
///     On error: move the blob to an 'error' container.
/// </summary>
public class BlobHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly Dictionary<Guid, AzureBlobStorageSourceConfiguration> _configs;

    private readonly ILogger<BlobHandler> _logger;
    private readonly BlobContainerHelper _helper;
    private readonly ChannelWriter<DeleteMessage> _deleteWriter;

    public BlobHandler(
        IOptionsMonitor<SettingsModel> optionsMonitor,
        ILogger<BlobHandler> logger,
        BlobContainerHelper helper,
        Channel<DeleteMessage> deleteChannel)
    {
        // ToDictionary throws if two blob containers share a SourceConfigId, so construction fails
        // on duplicate ids. The change callback below keeps the last one instead.
        _configs = optionsMonitor.CurrentValue.BlobContainers.ToDictionary(c => c.SourceConfigId);
        _logger = logger;
        _helper = helper;
        _deleteWriter = deleteChannel.Writer;

        optionsMonitor.OnChange(updatedConfig =>
        {
            // Cleared and refilled in place from the change callback, under the same lock
            // HandleErrorAsync takes to read the dictionary.
            lock (_configs)
            {
                _configs.Clear();
                foreach (var blobConfig in updatedConfig.BlobContainers)
                {
                    _configs[blobConfig.SourceConfigId] = blobConfig;
                }
            }
        });
    }

    public SourceType HandledType => SourceType.BlobContainer;

    public async Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        // Waits while the channel already holds 5000 messages. The blob is deleted later, as part
        // of a batch, not here.
        await _deleteWriter.WriteAsync(new DeleteMessage(message.SourceConfigId, message.StorageBlobType), token);
    }

    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken token)
    {
        try
        {
            _logger.LogDebug(
                "HandleErrorAsync: Error processing {Blob}: {Error}",
                message.StorageBlobType.StorageBlob.FullName,
                error);

            AzureBlobStorageSourceConfiguration config;
            lock (_configs)
            {
                // The lock is released before the await below, because an await cannot sit inside
                // a lock. A message whose SourceConfigId is no longer configured is dropped and
                // its blob is not moved.
                if (!_configs.TryGetValue(message.SourceConfigId, out config))
                    return;
            }

            // Move to 'error' container, e.g. StorageBlobType.BackoutBlobContainerClient
            await _helper.MoveBlobAsync(message.StorageBlobType.BackoutBlobContainerClient, message.StorageBlobType.InProcessBlobClient, config, token);
        }
        catch (Exception ex)
        {
            // A failed move is logged and not rethrown, so the caller never sees it.
            _logger.LogError(ex, "Error moving blob {Blob}: {Error}", message.StorageBlobType.StorageBlob.FullName, error);
        }
    }
}
