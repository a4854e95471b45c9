/*
 * Blob storage administration contract built on Azure Blob SDK clients: it checks access to a
 * container, moves a blob using a backout container client, builds container clients from a
 * BlobStorageConfiguration, and cleans up a credential cache given a list of configurations.
 */
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Abstractions;

public interface IBlobAdminService
{
    Task<bool> CheckContainerAccess(BlobContainerClient blobContainerClient, string containerName, CancellationToken stoppingToken);
    Task<bool> MoveBlobAsync(BlobContainerClient backoutBlobContainerClient, BlobClient sourceBlob, BlobStorageConfiguration blobStorageConfiguration, CancellationToken stoppingToken);
    BlobContainerClient CreateBlobContainerClient(BlobStorageConfiguration config, string containerName);
    void CleanupCredentialCache(ImmutableList<BlobStorageConfiguration> configs);
}
