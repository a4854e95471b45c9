/*
 * Drains DeleteMessage items from a channel and deletes their blobs with Azure Storage batch
 * requests. ExecuteAsync waits for data, takes up to 256 messages and passes them to
 * ProcessBatchAsync, which groups them by BlobBatchClient and submits one batch per group.
 * Statuses 202, 204 and 404 invoke the message's OnDeleteComplete; any other status, or a failure
 * of the whole group, writes messages back through the injected writer. Errors are logged and do
 * not end the loop; only channel completion or cancellation does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs.Specialized;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.BackgroundServices;

public class DeleteBackgroundService : BackgroundService
{
    private readonly ChannelReader<DeleteMessage> _reader;
    private readonly ILogger<DeleteBackgroundService> _logger;
    /// <summary>
    /// Caps how many messages one round takes; it also presizes the buffer, so the list never grows
    /// while filling.
    /// </summary>
    private readonly int _batchSize = 256;
    private readonly ChannelWriter<DeleteMessage> _deleteWriter;

    public DeleteBackgroundService(
        ChannelWriter<DeleteMessage> deleteChannelWriter,
        ChannelReader<DeleteMessage> deleteChannelReader,
        ILogger<DeleteBackgroundService> logger)
    {
        _reader = deleteChannelReader;
        _deleteWriter = deleteChannelWriter;
        _logger = logger;

        _logger.LogDebug("DeleteBackgroundService initialized with batch size {BatchSize}", _batchSize);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogDebug("DeleteBackgroundService started");

        // Ends when WaitToReadAsync returns false, which happens once the channel is completed and
        // empty. This call sits outside the try, so a cancelled stoppingToken throws out of
        // ExecuteAsync.
        while (await _reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
        {
            try
            {
                // TryRead stops early once the channel is momentarily empty, so a round takes
                // between 1 and 256 messages; with 300 waiting, the first round takes 256 and the
                // next takes 44.
                var buffer = new List<DeleteMessage>(_batchSize);

                // drain up to batchSize items
                while (buffer.Count < _batchSize && _reader.TryRead(out var msg))
                    buffer.Add(msg);

                // The buffer can still be empty if TryRead finds nothing after WaitToReadAsync
                // returned true, for example when another reader took the items first.
                if (buffer.Count > 0)
                {
                    _logger.LogDebug("Processing delete batch with {Count} message(s)", buffer.Count);
                    try
                    {
                        await ProcessBatchAsync(buffer, stoppingToken).ConfigureAwait(false);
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

    /// <summary>
    /// Each BlobBatchClient group is handled inside its own try, so a failure in one group does not
    /// stop the groups after it.
    /// </summary>
    private async Task ProcessBatchAsync(IEnumerable<DeleteMessage> batch, CancellationToken ct)
    {
        // split into one group per container/client
        var groups = batch.GroupBy(m => m.StorageBlobType.BatchClient);
        
        _logger.LogDebug("Batch split into {GroupCount} group(s) by BatchClient", groups.Count());

        foreach (var grp in groups)
        {
            try
            {
                BlobBatchClient client = grp.Key;
                // extract the URIs for THIS group (already filtered by the GroupBy)
                Uri[] uris = grp
                    .Select(m => m.StorageBlobType.StorageBlob.Uri)
                    .ToArray();
                
                _logger.LogDebug("Processing group with {Count} blob(s) using BatchClient", grp.Count());
                
                // single round‐trip
                _logger.LogDebug("Calling DeleteBlobsAsync for {BlobCount} blobs", uris.Length);
                try
                {
                    using BlobBatch blobBatch = client.CreateBatch();
                    // DeleteBlob only queues a sub-request and returns a Response whose Status can
                    // be read after SubmitBatchAsync completes. Because uris was built in the
                    // group's order, responses[k] belongs to the k-th message of the group.
                    Response[] responses = uris
                        .Select(u => blobBatch.DeleteBlob(u, Azure.Storage.Blobs.Models.DeleteSnapshotsOption.IncludeSnapshots))
                        .ToArray();
                    // Passing throwOnAnyFailure false stops individual sub-request failures from
                    // throwing, so each outcome is read from its own Response below.
                    await client
                        .SubmitBatchAsync(blobBatch, throwOnAnyFailure: false, ct)
                        .ConfigureAwait(false);
                
                    _logger.LogDebug("DeleteBlobsAsync completed, processing {ResponseCount} responses", responses.Length);
                
                    // record each result
                    int i = 0;
                
                    // This walks the group in the same order as uris, so the counter i pairs each
                    // message with its own response.
                    foreach (var msg in grp)
                    {
                        switch (responses[i++].Status)
                        {
                            case 202:
                            case 204:
                                msg.OnDeleteComplete?.Invoke();
                            
                                _logger.LogDebug("Successfully deleted blob {Uri}", msg.StorageBlobType.StorageBlob.Uri);
                                break;
                            
                            // A 404 is treated as completion too, so OnDeleteComplete runs and the
                            // message is not sent back.
                            case 404: // "already deleted" is NOT an error
                                _logger.LogWarning("Blob {Uri} already deleted (404 - not found)", 
                                    msg.StorageBlobType.StorageBlob.Uri);
                                msg.OnDeleteComplete?.Invoke();
                                break;
                            
                            // Any other status, for example 403 or 500, writes the message back
                            // through _deleteWriter; it is attempted again whenever the loop reads
                            // it, with no attempt limit.
                            default: // still an error—retry later
                            {
                                // The switch already advanced i, so the current message's response
                                // is at i - 1.
                                int status = responses[i - 1].Status;
                                _logger.LogError("Delete({Uri}) returned {Status}; retrying later.", msg.StorageBlobType.StorageBlob.Uri, status);
                            
                                // requeue so we try again
                                await _deleteWriter.WriteAsync(msg, ct).ConfigureAwait(false);
                            
                                _logger.LogDebug("Requeued blob {Uri} for retry due to status {Status}", 
                                    msg.StorageBlobType.StorageBlob.Uri, status);
                                break;
                            }
                        }
                    }
                }
                catch (RequestFailedException ex)
                {
                    // Entire batch failed—log & requeue them all
                    _logger.LogError(ex, "Batch delete submission failed; will retry all {Count} message(s).", grp.Count());

                    // A RequestFailedException from this block leaves the per-message outcomes
                    // unknown, so every message of the group is written back.
                    foreach (var msg in grp)
                    {
                        await _deleteWriter.WriteAsync(msg, ct).ConfigureAwait(false);
                    }
                    
                    _logger.LogWarning("Requeued {Count} delete message(s) for retry after RequestFailedException", grp.Count());
                }
                catch (AggregateException ae)
                {
                    // batch call where Azure couldn’t deserialize subrequest responses:
                    _logger.LogError(ae, "Batch delete encountered aggregate failures; will retry all {Count} message(s).", grp.Count());

                    // Flatten unwraps nested AggregateExceptions, so each inner failure gets its
                    // own log entry before the group is written back.
                    foreach (var e in ae.Flatten().InnerExceptions)
                    {
                        _logger.LogError(e, "Inner exception in batch delete.");
                    }

                    foreach (var msg in grp)
                    {
                        await _deleteWriter.WriteAsync(msg, ct).ConfigureAwait(false);
                    }
                    
                    _logger.LogWarning("Requeued {Count} delete message(s) for retry after AggregateException", grp.Count());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error during batch delete of {Count} blob(s); will retry all.", grp.Count());

                // This catches any other exception from the group, including one thrown while
                // writing messages back above, and writes the whole group back; the remaining
                // groups still run.
                foreach (var msg in grp)
                {
                    await _deleteWriter.WriteAsync(msg, ct).ConfigureAwait(false);
                }
                
                _logger.LogWarning("Requeued {Count} delete message(s) for retry after unexpected exception", grp.Count());
            }
        }
    }
}
