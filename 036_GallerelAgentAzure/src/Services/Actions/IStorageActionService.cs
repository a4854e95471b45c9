/*
 * Declares the Storage operations that sit behind the actions, in two shapes. Changes and
 * downloads address a storage account by name plus subscriptionId and resourceGroupName, and
 * return a StorageActionResult. View-model reads take resourceName and applicationName and return
 * Task<object>. Each member takes an optional CancellationToken.
 */
using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// The Storage actions the actions controller calls.
/// </summary>
public interface IStorageActionService
{
    Task<StorageActionResult> PostMessageAsync(string storageAccountName, string queueName, string subscriptionId, string resourceGroupName, string messageContent, CancellationToken cancellationToken = default);
    Task<StorageActionResult> DeleteStorageItemAsync(string storageAccountName, string itemPath, string subscriptionId, string resourceGroupName, string? categoryName = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// formData is an optional string, so the three SaveSpecific methods receive the posted form
    /// unparsed.
    /// </summary>
    Task<StorageActionResult> SaveSpecificQueueAsync(string storageAccountName, string queueName, string subscriptionId, string resourceGroupName, string? formData = null, CancellationToken cancellationToken = default);
    Task<StorageActionResult> SaveSpecificFileAsync(string storageAccountName, string fileShareName, string subscriptionId, string resourceGroupName, string? formData = null, CancellationToken cancellationToken = default);
    Task<StorageActionResult> SaveSpecificBlobAsync(string storageAccountName, string blobContainerName, string subscriptionId, string resourceGroupName, string? formData = null, CancellationToken cancellationToken = default);
    Task<object> GetStorageDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetQueueDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetQueueEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    /// <summary>
    /// paginationParams is required here and typed as object, while GetFileDetailsViewModelAsync
    /// takes it as optional.
    /// </summary>
    Task<object> GetQueueListViewModelAsync(string resourceName, string applicationName, object paginationParams, CancellationToken cancellationToken = default);
    Task<object> GetBlobDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetBlobEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetFileDetailsViewModelAsync(string resourceName, string applicationName, object? paginationParams = null, CancellationToken cancellationToken = default);
    Task<object> GetFileShareEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deleting a queue message needs both messageId and popReceipt, passed together.
    /// </summary>
    Task<StorageActionResult> DeleteMessageAsync(string storageAccountName, string queueName, string subscriptionId, string resourceGroupName, string messageId, string popReceipt, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same parameters as DeleteStorageItemAsync, including the optional categoryName, so
    /// one item path can be downloaded or deleted with the same arguments.
    /// </summary>
    Task<StorageActionResult> DownloadStorageContentAsync(string storageAccountName, string itemPath, string subscriptionId, string resourceGroupName, string? categoryName = null, CancellationToken cancellationToken = default);
}
