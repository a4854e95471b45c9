using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Extensions;
using Gallerel.Agent.PickupService.Sources.BlobContainers.Helpers;
using System.Threading.Channels;

/// <summary>
/// BlobHandler Logic 
/// </summary>
public class BlobHandler : IErrorHandler, ILogAcknowledgementHandler
{
    /// <summary>
    /// Dependency Injected, Logging Interface
    /// </summary>
    private readonly ILogger<BlobHandler> _logger;

    /// <summary>
    /// Dependency Injected, Helper class, that moves Blobs to specified Container
    /// </summary>
    private readonly Gallerel.Agent.PickupService.Sources.BlobContainers.Helpers.BlobContainerHelper _helper;

    /// <summary>
    /// Dependency Injected, Delete Writer Properties to handle deletion of Blobs
    /// </summary>
    private readonly ChannelWriter<BlobContainersExtensions.DeleteMessage> _deleteWriter;
    
    /// <summary>
    /// Handled Sourcetype, AzureBlobStorage
    /// </summary>
    public SourceType HandledType => SourceType.BlobContainer;

    /// <summary>
    /// Dictionary, Configs for source Blobs
    /// </summary>
    private readonly Dictionary<Guid, AzureBlobStorageSourceConfiguration> _configs;

    /// <summary>
    /// BlobHandler Constructor.
    /// </summary>
    /// <param name="config">Settings</param>
    /// <param name="logger">ILogger BlobHandler logger</param>
    /// <param name="helper">Dependency Injected, Helper class, that moves Blobs</param>
    /// <param name="deleteChannel">Channel writer for delete operations</param>
    public BlobHandler(IOptionsMonitor<SettingsModel> config, ILogger<BlobHandler> logger,
        BlobContainerHelper helper, Channel<BlobContainersExtensions.DeleteMessage> deleteChannel)
    {  
        // Built once from the settings snapshot at construction, so blob sources added or changed
        // later are not seen here. ToDictionary throws if two blob containers share a
        // SourceConfigId.
        _configs = config.CurrentValue.BlobContainers.ToDictionary(c => c.SourceConfigId);
        _logger = logger;
        _helper = helper;
        _deleteWriter = deleteChannel.Writer;
    }

    /// <summary>
    /// HandleAckAsync, queues the Blob for deletion once the result has been sent
    /// </summary>
    /// <param name="message">UnionType.</param>
    /// <param name="token">CancellationToken.</param>
    /// <returns>Task.</returns>
    public async Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        // Deletion is queued rather than done inline. WriteAsync waits when a bounded channel is
        // full and throws on cancellation, so the acknowledgement can stall behind the delete
        // consumer.
        await _deleteWriter.WriteAsync(new BlobContainersExtensions.DeleteMessage(
            message.SourceConfigId,
            message.StorageBlobType), token);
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
        try
        {
            // The error text is only logged at Debug level here. It reaches Error level only if
            // the move itself fails.
            _logger.LogDebug(
                "HandleErrorAsync: Error processing {Blob}: {Error}",
                message.StorageBlobType.StorageBlob.FullName, error);

            // A message whose source id has no blob config is left where it is, with no backout
            // move and no log entry.
            if (!_configs.TryGetValue(message.SourceConfigId, out var config))
                return;
            
            await _helper.MoveBlobAsync(
                message.StorageBlobType.BackoutBlobContainerClient, 
                message.StorageBlobType.InProcessBlobClient,
                config,
                token);
        }
        catch(Exception ex)
        {
            // The exception is swallowed so a failed backout never propagates to the caller. The
            // blob stays in the in-process location.
            _logger.LogError(ex,
                "Error moving blob {Blob}: {Error}",
                message.StorageBlobType.StorageBlob.FullName, error);
            //  Do nothing, we have already logged the error
        }
    }
}
