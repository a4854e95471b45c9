using Azure;
using Azure.Storage.Blobs;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource.LogProcessor;

public class BlobLogProcessor(ILogger<BlobLogProcessor> logger, IOptionsMonitor<SettingsModel> settings, LogEventValidationService validator) : LogProcessorBase<AzureBlobStorageSourceConfiguration>(logger, settings, s => s.BlobContainers, validator)
{
    public override SourceType HandledType => SourceType.BlobContainer;

    /// <summary>
    ///     Asynchronously extracts the payload from the specified blob and returns it as a string.
    ///     
    ///     Reads the content of the blob specified in the <paramref name="message" /> parameter and returns it as a string.
    ///         Returns an empty string if the blob cannot be read or if an exception occurs.
    /// </summary>
    /// <param name="message">The message containing the blob to read.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The content of the blob as a string or an empty string if the blob cannot be read.</returns>
    protected override async Task<string> ExtractPayloadAsync(UnionType message, CancellationToken token)
    {
        // The blob is read through its in-process client; errors are logged with StorageBlob.Name
        // instead.
        BlobClient? blobClient = message.StorageBlobType.InProcessBlobClient;

        try
        {
            // Both the stream and the reader are disposed whether reading succeeds or fails.
            await using var stream = await blobClient.OpenReadAsync(cancellationToken: token);
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync(token);
        }
        catch (RequestFailedException ex) when (ex.Status == 404)
        {
            // A 404 is only a warning because the blob may already have been removed by an earlier
            // acknowledgement.
            _logger.LogWarning("Blob {BlobName} not found (404). It may have been deleted already.", blobClient.Name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read blob {BlobName}", message.StorageBlobType.StorageBlob.Name);
        }

        // Every failure collapses to an empty string, so callers cannot tell a missing blob from
        // an empty one.
        return string.Empty;
    }
}
