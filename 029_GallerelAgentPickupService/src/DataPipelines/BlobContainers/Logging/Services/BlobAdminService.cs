/*
 * Checks, builds and uses Azure Blob container clients for the pickup logging pipeline.
 * CheckContainerAccess proves create and delete rights by writing and then removing a throwaway
 * blob. MoveBlobAsync copies a blob into a backout container and deletes the source only after the
 * copy has finished. CreateBlobContainerClient authenticates either with a client-secret
 * credential against the account's blob endpoint or with a connection string. Credentials are
 * shared through a thread-safe cache keyed by a hash of the authentication settings, and
 * CleanupCredentialCache drops entries whose key matches none of the configurations passed to it.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;

using Azure;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Services;

/// <inheritdoc />
public class BlobAdminService : IBlobAdminService
{
    private readonly ILogger<BlobAdminService> _logger;
    private readonly ISettingsHashService _settingsHashService;
    /// <summary>
    /// Maps the hash from GetCacheKey to a credential, so configurations with identical
    /// authentication settings reuse one ClientSecretCredential.
    /// </summary>
    private readonly ConcurrentDictionary<string, ClientSecretCredential> _credentialCache = new();

    public BlobAdminService(ISettingsHashService hashService, ILogger<BlobAdminService> logger)
    {
        _settingsHashService = hashService;
        _logger = logger;
        _logger.LogDebug("BlobContainerHelper initialized");
    }

    /// <summary>
    /// Returns true when the name is blank or when the upload-then-delete round trip succeeds, and
    /// false when either call fails. A missing container throws instead, because the existence
    /// check sits outside the try block.
    /// </summary>
    public async Task<bool> CheckContainerAccess(BlobContainerClient blobContainerClient, string containerName, CancellationToken stoppingToken)
    {
        _logger.LogDebug("Checking container access for {ContainerName}", containerName);

        if (string.IsNullOrWhiteSpace(containerName))
        {
            _logger.LogDebug("Container name is empty, skipping access check");
            return true;
        }

        // Response<bool> converts implicitly to its Value, so the negation tests whether the
        // container exists.
        Response<bool> exists = await blobContainerClient.ExistsAsync(stoppingToken);

        if (!exists)
        {
            throw new Exception($"Container '{containerName}' not found.");
        }

        _logger.LogDebug("Container {ContainerName} exists, performing access validation", containerName);

        // Create test Blob
        string blobName = $"{BlobConstants.ACCESSCHECKGALLERELPICKUPSERVICEPREFIX}{Guid.NewGuid():N}.tmpremoveme";

        // Upload and delete share one try block, so a container that accepts writes but refuses
        // deletes still fails the check. If the delete fails, the test blob may remain in the
        // container.
        try
        {
            _logger.LogDebug("Uploading test blob {BlobName} to container {ContainerName}", blobName, containerName);
            // The blob name is the constant prefix, then a GUID in N format (32 hex digits, no
            // hyphens), then the .tmpremoveme suffix, so each check writes a distinct name.
            await blobContainerClient.UploadBlobAsync(blobName, new BinaryData("This Blob was created for the purpose of validating proper access rights to create and delete Blobs from this Container using the Gallerel Pickup Logging Service. You can safely remove it.0"), stoppingToken);

            _logger.LogDebug("Deleting test blob {BlobName} from container {ContainerName}", blobName, containerName);
            // IncludeSnapshots removes any snapshots together with the base blob, so the check
            // leaves nothing behind.
            await blobContainerClient.DeleteBlobAsync(blobName, DeleteSnapshotsOption.IncludeSnapshots, null, stoppingToken);

            _logger.LogDebug("Container access check successful for {ContainerName}", containerName);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"There is a problem to validate access, write, or perform a delete operation on the specified Blob Storage {containerName}");
        }

        return false;
    }

    /// <summary>
    /// Returns false without throwing when no backout container is configured, when its client is
    /// null, or when the copy or delete fails. sourceBlob must be non-null, because its name is
    /// logged before the try block.
    /// </summary>
    public async Task<bool> MoveBlobAsync(
        BlobContainerClient backoutBlobContainerClient,
        BlobClient sourceBlob,
        BlobStorageConfiguration blobStorageConfiguration,
        CancellationToken stoppingToken)
    {
        _logger.LogDebug("MoveBlobAsync called for blob {BlobName} to backout container {BackoutContainer}", sourceBlob.Name, blobStorageConfiguration.BackoutContainerName);
        try
        {
            // If no backout container function is required, then just exit the method
            if (string.IsNullOrWhiteSpace(blobStorageConfiguration.BackoutContainerName) || backoutBlobContainerClient == null)
            {
                _logger.LogWarning("Backout container name is not specified in the configuration or the backoutBlobContainerClient is missing from the _containerClients");
                return false;
            }

            // Get a reference to the target Blob in Backout Container
            _logger.LogDebug("Getting target blob client for {BlobName} in backout container", sourceBlob.Name);
            // The target keeps the source's name, so a blob with the same name that is already in
            // the backout container is replaced by the copy.
            BlobClient targetBlob = backoutBlobContainerClient.GetBlobClient(sourceBlob.Name);

            // Move the file to Backout Blob Container
            _logger.LogDebug("Starting copy operation from {SourceUri} to backout container", sourceBlob.Uri);
            // StartCopyFromUriAsync only starts the copy, so the move waits for the copy to finish
            // before the source is deleted.
            CopyFromUriOperation copyOperation = await targetBlob.StartCopyFromUriAsync(sourceBlob.Uri, cancellationToken: stoppingToken);
            await copyOperation.WaitForCompletionAsync(stoppingToken);

            // Delete Source Blob
            _logger.LogDebug("Deleting source blob {BlobName} after copy", sourceBlob.Name);
            // DeleteIfExists treats an already missing source as success rather than as an error.
            await sourceBlob.DeleteIfExistsAsync(DeleteSnapshotsOption.None, cancellationToken: stoppingToken);

            _logger.LogDebug("Moved blob {blobName} to backout container {containerName}", sourceBlob.Name, blobStorageConfiguration.BackoutContainerName);

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to move blob {blobName} to backout container {containerName}", sourceBlob.Name, blobStorageConfiguration.BackoutContainerName);
            return false;
        }
    }

    /// <summary>
    /// Creates a BlobContainerClient based on configuration. If App Registration is enabled, the values of Tenant ID, Client ID,
    /// Client Secret, and Storage Account Name are used to authenticate with Azure Blob Storage.
    /// Otherwise, the Blob Storage Connection String is used.
    /// </summary>
    /// <param name="config">Blob Storage Configuration - Container Name and Authentication Settings</param>
    /// <param name="containerName">Container Name is the name of the Container to use for sourcedata.</param>
    /// <returns>BlobContainerClient</returns>
    public BlobContainerClient CreateBlobContainerClient(BlobStorageConfiguration config, string containerName)
    {
        _logger.LogDebug("Creating BlobContainerClient for container {ContainerName}, UseAppRegistration: {UseAppRegistration}", containerName, config.AppRegistration.UseAppRegistration);
        
        if (config.AppRegistration.UseAppRegistration)
        {
            // Logs only whether each setting is present, never the values themselves.
            _logger.LogDebug("Using App Registration authentication (TenantId present: {HasTenant}, ClientId present: {HasClient}, HostName present: {HasHost})",
                !string.IsNullOrWhiteSpace(config.AppRegistration.TenantId),
                !string.IsNullOrWhiteSpace(config.AppRegistration.ClientId),
                !string.IsNullOrWhiteSpace(config.StorageAccountName));
            
            // Comes from the credential cache, so repeated calls with the same settings share one
            // credential.
            ClientSecretCredential credentials = this.GetCredentials(config);
            var fullUrl = $"https://{config.StorageAccountName}.blob.core.windows.net";

            _logger.LogDebug("Creating BlobContainerClient with endpoint {Endpoint}", fullUrl);
            
            return new BlobContainerClient(
                new Uri($"{fullUrl}/{containerName}"),
                credentials);
        }
        else
        {
            _logger.LogDebug("Using SAS connection string authentication");
            return new BlobContainerClient(config.BlobStorageConnectionString, containerName);
        }
    }

    /// <summary>
    /// Under contention, ConcurrentDictionary.GetOrAdd may run the factory more than once. Only one
    /// result is stored and returned to every caller.
    /// </summary>
    private ClientSecretCredential GetCredentials(BlobStorageConfiguration config)
    {
        var cacheKey = this.GetCacheKey(config);

        return this._credentialCache.GetOrAdd(cacheKey, _ =>
        {
            _logger.LogDebug("Creating new ClientSecretCredential for cache key (TenantId_ClientId hash)");
            return new ClientSecretCredential(
                config.AppRegistration.TenantId,
                config.AppRegistration.ClientId,
                config.AppRegistration.ClientSecret);
        });
    }

    /// <summary>
    /// Removes cached credentials that are no longer present in the configurations to prevent memory leaks.
    /// </summary>
    /// <param name="configs">Active configurations to retain credentials for.</param>
    public void CleanupCredentialCache(ImmutableList<BlobStorageConfiguration> configs)
    {
        // Builds keys for every passed configuration, including connection-string ones that are
        // never stored, which do no harm here. Passing an empty list clears the whole cache.
        var activeKeys = configs.Select(this.GetCacheKey).ToHashSet();
        // Takes a snapshot of the stale keys first, so removal works on a fixed list rather than
        // on the live key collection.
        var keysToRemove = this._credentialCache.Keys.Except(activeKeys).ToList();

        foreach (var key in keysToRemove)
        {
            _logger.LogDebug("Removing cached credential for key (TenantId_ClientId hash)");
            // TryRemove simply returns false if another caller already removed the key, so the
            // result is discarded.
            this._credentialCache.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// The key covers the connection string, tenant, client, secret and the flag. Changing any of
    /// them, such as a rotated secret, yields a new key and a fresh credential, and the old entry
    /// is dropped on the next cleanup. A null AppRegistration contributes null fields instead of
    /// throwing.
    /// </summary>
    private string GetCacheKey(BlobStorageConfiguration config)
    {
        return this._settingsHashService.ComputeHash((
            BlobStorageConnectionString: config.BlobStorageConnectionString,
            TenantId: config.AppRegistration?.TenantId,
            ClientId: config.AppRegistration?.ClientId,
            ClientSecret: config.AppRegistration?.ClientSecret,
            UseAppRegistration: config.AppRegistration?.UseAppRegistration
        ));
    }
}
