/*
 * Reads each blob's content as text for the shared log processing base class, and builds the
 * lookup of blob container configurations keyed by ConfigurationId. The payload comes from the
 * in-process blob client carried on the message, so the blob must already be in that state when
 * ExtractPayloadAsync runs.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Processor for handling log data from Azure Blob Container sources.
/// Reads blob content and routes to API.
/// </summary>
public class BlobContainersDataProcessor : LogDataProcessorBase<BlobStorageConfiguration>
{
    public BlobContainersDataProcessor(
        ILogger<BlobContainersDataProcessor> logger,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        LogEventValidationService validator,
        HandlerFactory handlerFactory)
        : base(logger, settings, logDatabaseService, logApiService, validator, handlerFactory)
    {
        logger.LogDebug("BlobContainersDataProcessor initialized");
    }

    public override SourceType HandledType => SourceType.BlobContainer;

    /// <inheritdoc/>
    protected override async Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken token)
    {
        _logger.LogDebug("Extracting payload from Blob: {BlobName}", message.BlobStorageMessageType?.StorageBlob?.Name);

        // Use the in-process blob client (already moved to InProcess)
        var blobClient = message.BlobStorageMessageType!.InProcessBlobClient;

        try
        {
            // Reading from position 0 returns the whole blob.
            await using var stream = await blobClient.OpenReadAsync(0, cancellationToken: token);
            using var reader = new StreamReader(stream);

            // A cancellation exception is caught by the general handler below, so a cancelled read
            // also ends with an empty string.
            return await reader.ReadToEndAsync(token);
        }
        catch (Azure.RequestFailedException ex) when (ex.Status == 404)
        {
            // A 404 is only a warning, since the blob may already be gone.
            _logger.LogWarning("Blob {BlobName} not found (404). It may have been deleted already.", blobClient.Name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read blob {BlobName}", message.BlobStorageMessageType.StorageBlob.Name);
        }

        // Missing, unreadable and cancelled blobs all yield an empty payload.
        return string.Empty;
    }

    protected override Dictionary<Guid, BlobStorageConfiguration> GetConfigurationDictionary(Logging loggingConfiguration)
    {
        _logger.LogDebug("Getting configuration dictionary for BlobContainers with {Count} configurations", loggingConfiguration.BlobContainers.Count);

        // ToDictionary throws if two configurations share a ConfigurationId.
        return loggingConfiguration.BlobContainers.ToDictionary(c => c.ConfigurationId);
    }
}
