namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

/// <summary>
/// Message for delete channel. Enables batch deletion with original configuration preserved.
/// For in-flight model: Contains SourceConfigId for config lookup and StorageBlobType for timestamp info.
/// </summary>
/// <param name="SourceConfigId">Configuration ID for settings lookup (in-flight model).</param>
/// <param name="StorageBlobType">Blob storage info containing timestamp for batch processing.</param>
/// <param name="OnDeleteComplete">Callback to invoke after successful deletion (releases in-flight lock).</param>
public record DeleteMessage(
    Guid SourceConfigId,
    BlobStorageMessageType StorageBlobType,
    Action OnDeleteComplete);
