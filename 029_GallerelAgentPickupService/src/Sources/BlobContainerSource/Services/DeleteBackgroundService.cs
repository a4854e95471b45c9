/*
 * Reads DeleteMessage items from the shared delete channel and deletes their blobs with Azure blob
 * batch requests. ExecuteAsync takes up to 256 queued messages per pass and hands them to
 * ProcessBatchAsync. That method groups them by batch client, submits one batch per group and
 * reads the status of each delete. Messages with an unexpected status, and whole groups whose
 * submission throws a RequestFailedException, are written back to the same channel so a later pass
 * retries them.
 */
using System.Threading.Channels;

using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Metrics;

using static Gallerel.Agent.PickupService.Sources.BlobContainerSource.Extensions.BlobContainersExtensions;

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource.Services;

#pragma warning disable CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.

public class DeleteBackgroundService(
    Channel<DeleteMessage> deleteChannel,
    ILogger<DeleteBackgroundService> logger
    ) : BackgroundService
#pragma warning restore CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.
{
    private readonly ChannelReader<DeleteMessage> _reader = deleteChannel.Reader;
    private readonly ChannelWriter<DeleteMessage> _deleteWriter = deleteChannel.Writer;

    private readonly ILogger<DeleteBackgroundService> _logger = logger;
    private readonly int _batchSize = 256;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The loop ends when the channel is completed. A cancelled stoppingToken makes
        // WaitToReadAsync throw outside the try, which ends the service.
        while (await _reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
        {
            try
            {
                var batch = new List<DeleteMessage>(_batchSize);

                // TryRead takes items without waiting. For example, with 600 queued messages,
                // three passes take 256, 256 and 88, because WaitToReadAsync returns at once while
                // items remain.
                while (batch.Count < _batchSize && _reader.TryRead(out var msg))
                {
                    batch.Add(msg);
                }

                if (batch.Count > 0)
                {
                    try
                    {
                        await ProcessBatchAsync(batch, stoppingToken).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error during batch delete");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in delete background service. Continue on the next WaitToReadAsync");
            }
        }
    }

    private async Task ProcessBatchAsync(IEnumerable<DeleteMessage> batch, CancellationToken ct)
    {
        // Group messages by their respective BlobBatchClient
        var grouped = batch.GroupBy(m => m.StorageBlobType.BatchClient);

        foreach (var grp in grouped)
        {
            try
            {
                var client = grp.Key;
                var uris = grp.Select(m => m.StorageBlobType.StorageBlob.Uri).ToArray();

                Exception? submitError = null;
                try
                {
                    // Submit the batch. Each URI in 'uris' is matched 1:1 with 'responses'.
                    var blobBatch = client.CreateBatch();
                    // responses[i] belongs to uris[i], since both come from enumerating grp in the
                    // same order. Snapshots are deleted together with the blob.
                    var responses = uris
                        .Select(u => blobBatch.DeleteBlob(u, Azure.Storage.Blobs.Models.DeleteSnapshotsOption.IncludeSnapshots))
                        .ToArray();
                    // With throwOnAnyFailure set to false, a failed delete inside the batch does
                    // not throw. Its outcome is read from that response's Status below.
                    await client.SubmitBatchAsync(blobBatch, throwOnAnyFailure: false, ct)
                        .ConfigureAwait(false);


                    // Walk each response in parallel (idx) with the matching item (msg).
                    var idx = 0;
                    foreach (var msg in grp)
                    {
                        // Enumerating grp again gives the same order as uris, so idx stays
                        // aligned; for example, the third message reads responses[2].
                        var status = responses[idx++].Status; // HTTP status code of the individual delete
                        var blobUri = msg.StorageBlobType.StorageBlob.Uri;

                        switch (status)
                        {
                            case 202: // DELETE accepted
                            case 204: // DELETE successful with no content
                                BlobProcessingMetrics.IncrementBlobsAcknowledged();
                                break;

                            // Blob wasn’t found—log and skip.
                            case 404:
                                // A 404 counts as done: the message is not retried and no
                                // acknowledgement metric is recorded.
                                _logger.LogWarning("Blob {Uri} already deleted.", blobUri);
                                break;

                            // Any other status is an error, so re-enqueue the item.
                            default:
                                _logger.LogError("Delete({Uri}) returned {Status}; retrying later.", blobUri, status);
                                // The message goes back onto the channel this service reads, so it
                                // is retried in a later pass.
                                await _deleteWriter.WriteAsync(msg, ct).ConfigureAwait(false);
                                break;
                        }
                    }
                }
                catch (Azure.RequestFailedException ex)
                {
                    submitError = ex;
                }
                catch (AggregateException agg)
                {
                    // An AggregateException is only logged. submitError stays null, so none of
                    // this group's messages is re-enqueued.
                    foreach (var inner in agg.Flatten().InnerExceptions)
                    {
                        if (inner is Azure.RequestFailedException rfe)
                        {
                            if (rfe.Status == 404)
                            {
                                _logger.LogWarning("Blob {Uri} already gone (404).", rfe.Message);
                            }
                        }
                        else
                        {
                            _logger.LogError(inner, "Unexpected exception in batch delete.");
                        }
                    }
                }
                // A RequestFailedException from creating or submitting the batch leaves no
                // per-blob status, so every message in the group is written back for retry.
                if (submitError is Azure.RequestFailedException azEx)
                {
                    _logger.LogError(azEx, "Batch delete submission failed; will retry all.");

                    // Re-enqueue the entire group
                    foreach (var item in grp)
                    {
                        await _deleteWriter.WriteAsync(item, ct).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure for the group, including a failed re-enqueue, is logged and
                // counted in the errors metric. The group's messages are not re-enqueued, and the
                // next group is still processed.
                _logger.LogError(ex, "Error during batch delete of {Count} blobs", grp.Count());
                BlobProcessingMetrics.IncrementErrors();
            }
        }
    }
}
