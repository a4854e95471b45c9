using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Infrastructure.Exceptions;

namespace Gallerel.Agent.PickupService.Sources.BlobContainers.Helpers;

/// <summary>
/// Stateless apart from the logger, so one instance can be shared across containers.
/// </summary>
public class BlobContainerHelper(ILogger<BlobContainerHelper> logger)
{

    /// <summary>
    ///     Checks if a blob container exists and validates that we have read, write, and delete rights. Will upload and delete
    ///     a
    ///     small blob to test rights.
    /// </summary>
    /// <param name="blobContainerClient">The blob container client.</param>
    /// <param name="containerName">The container name.</param>
    /// <param name="stoppingToken">The stopping token.</param>
    /// <returns>True/False if the container has valid rights and exists.</returns>
    /// <exception cref="ContainerNotFoundException"></exception>
    public async Task<bool> CheckContainerAccess(BlobContainerClient blobContainerClient, string? containerName,
        CancellationToken stoppingToken)
    {
        // No container name means there is nothing to check, and the check counts as passed.
        if (string.IsNullOrWhiteSpace(containerName))
        {
            return true;
        }

        // A missing container throws instead of returning false, so callers must handle both
        // outcomes.
        if (await blobContainerClient.ExistsAsync(stoppingToken) == false)
        {
            throw new ContainerNotFoundException(containerName);
        }

        // A fresh Guid in "N" format (32 hex digits, no dashes) keeps concurrent checks from
        // colliding on the same name. The fixed prefix marks leftover test blobs.
        var uploadTestBlobName = $"{Constants.ACCESSCHECKGALLERELPICKUPSERVICEPREFIX}{Guid.NewGuid():N}.tmpremoveme";

        // Upload and delete together prove write and delete rights. If the delete fails, the test
        // blob stays behind.
        try
        {
            //-------------------------------------------------
            // Try upload test BLOB to container
            //-------------------------------------------------
            await blobContainerClient.UploadBlobAsync(
                uploadTestBlobName,
                new BinaryData("This Blob was created for the purpose of validating proper access rights to create and delete Blobs from this Container using the Gallerel Pickup Logging Service. You can safely remove it.0"),
                stoppingToken);

            // Try to delete the same BLOB from container
            await blobContainerClient.DeleteBlobAsync(
                uploadTestBlobName,
                snapshotsOption: DeleteSnapshotsOption.IncludeSnapshots,
                cancellationToken: stoppingToken);

            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation, is reported as false rather than thrown.
            logger.LogError(ex, "There is a problem to validate access, write, or perform a delete operation on the specified Blob Storage " + containerName);
        }

        return false;
    }

    /// <summary>
    /// Moves a blob to backout container when processing fails.
    /// Required to move failing multi-part blobs to backout container.
    /// </summary>
    /// <param name="backoutBlobContainerClient">The container client for the backout container.</param>
    /// <param name="sourceBlob">The source blob to move.</param>
    /// <param name="blobStorageConfiguration">Configuration containing backout container name.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    /// <returns>True if successfully moved to backout container, false otherwise.</returns>
    public async Task<bool> MoveBlobAsync(BlobContainerClient? backoutBlobContainerClient, BlobClient sourceBlob, 
        AzureBlobStorageSourceConfiguration blobStorageConfiguration,
        CancellationToken stoppingToken)
    {
        try
        {
            // Without a backout target the blob is left in place and false is returned.
            if (string.IsNullOrWhiteSpace(blobStorageConfiguration.BackoutContainerName) || backoutBlobContainerClient == null)
            {
                logger.LogWarning(
                    "Backout container name is not specified in the configuration or the backoutBlobContainerClient is missing from the _containerClients");
                return false;
            }
            
            // Server-side copy - most efficient method
            var destinationBlob = backoutBlobContainerClient.GetBlobClient(sourceBlob.Name);
            // StartCopyFromUriAsync only starts the copy, so wait for it to finish before the
            // source is deleted.
            var copyOperation = await destinationBlob.StartCopyFromUriAsync(sourceBlob.Uri, cancellationToken: stoppingToken);
            await copyOperation.WaitForCompletionAsync(stoppingToken);

            // Delete from source
            await sourceBlob.DeleteIfExistsAsync(cancellationToken: stoppingToken);

            // The destination keeps the source blob name, so an earlier backout blob with the same
            // name is overwritten.
            logger.LogDebug("Moved blob {blobName} to backout container {containerName}", 
                sourceBlob.Name, blobStorageConfiguration.BackoutContainerName);

            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,"Failed to move blob {blobName} to backout container {containerName}",
                sourceBlob.Name, blobStorageConfiguration.BackoutContainerName);
            // Every failure becomes false. The source blob may already have been copied but not
            // deleted.
            return false;
        }
    }
}
