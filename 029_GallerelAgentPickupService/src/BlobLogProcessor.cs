#region

using System;
using Azure;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Sources.Base;

#endregion

/// <summary>
/// BlobLogProcessor class, Process incoming Blobs from Azure Blob Storage.
/// This class is a LogProcessorBase implementation for processing log events from Azure Blob Storage.
/// It extracts payloads from Blob client, validates them, and forwards valid log events to the configured log destinations.
/// </summary>
public class BlobLogProcessor(
    ILogger<BlobLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    Gallerel.Agent.PickupService.Infrastructure.Services.LogEventValidationService validator)
    : LogProcessorBase<AzureBlobStorageSourceConfiguration>(
        logger: logger,
        settings: settings,
        configurationSelector: m => m.BlobContainers,
        validator)
{
    /// <summary>
    /// Links this processor to blob messages; it must match BlobHandler.HandledType so both act on
    /// the same source type.
    /// </summary>
    public override SourceType HandledType => SourceType.BlobContainer;

    /// <summary>
    /// Extracts the payload from the Blob client.
    /// </summary>
    /// <param name="message">The UnionType message containing the Blob client.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Task of string: The extracted payload, or empty string when not found or on error.</returns>
    protected override async Task<string> ExtractPayloadAsync(UnionType message, CancellationToken token)
    {
        // Content is read from the in-process copy, not from the originally listed blob.
        var blobClient = message.StorageBlobType.InProcessBlobClient;

        try
        {
            // Use OpenReadAsync to read the blob content in a streaming fashion, which is more efficient than downloading the entire content at once, especially for large blobs.
            await using var stream = await blobClient.OpenReadAsync(cancellationToken: token);
            using var reader = new StreamReader(stream);
            // Reads the whole blob into one string, so memory use grows with blob size even though
            // the download is streamed.
            return await reader.ReadToEndAsync(token);
        }
        catch (RequestFailedException ex) when (ex.Status == 404)
        {
            // A missing blob is logged as a warning rather than an error and then returns empty,
            // the same as any other failure.
            _logger.LogWarning(
                "Blob {BlobName} not found (404). It may have been deleted already.",
                blobClient.Name);
        }
        catch (Exception ex)
        {
            // Handle the case where the blob is not found (which can happen if it was moved to the backout container by another process) or other exceptions
            _logger.LogError(ex,
                "Failed to read blob {BlobName}",
                message.StorageBlobType.StorageBlob.Name);
        }

        // Both failure paths end here. Callers get an empty string, not an exception, so a read
        // failure looks like an empty payload.
        return string.Empty;
    }
}
