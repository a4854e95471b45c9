using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

/// <summary>
/// Either BlobStorageConnectionString or the AppRegistration values together with
/// StorageAccountName supply the credentials. Which one is used depends only on
/// AppRegistration.UseAppRegistration.
/// </summary>
public class BlobStorageConfiguration : LogSourceConfig
{
    /// <summary>
    /// Optional flag to disable the validation check for container access rights.
    /// </summary>
    public bool DisableCheckAccessRights { get; set; }

    /// <summary>
    /// Optional setting to remove empty Azure Storage Blobs (0 bytes) during processing.
    /// </summary>
    public bool RemoveEmptyBlobs { get; set; }

    /// <summary>
    /// Optional App Registration settings used to authenticate against the container.
    /// </summary>
    public AppRegistrationConfiguration AppRegistration { get; set; } = new();

    /// <summary>
    /// Connections string for access to Blob Storage in Azure.
    /// Only required when UseAppRegistration is false (SAS/shared key authentication).
    /// Not needed for Client Secret authentication.
    /// </summary>
    [Protect]
    public string BlobStorageConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Container name where messages are stored in Azure.
    /// </summary>
    public string ContainerName { get; set; } = string.Empty;

    /// <summary>
    /// Backout Blob Container Name.
    /// </summary>
    public string BackoutContainerName { get; set; } = String.Empty;

    /// <summary>
    /// Azure Storage Account Name.
    /// Required when UseAppRegistration is true (constructs blob endpoint URL with .blob.core.windows.net suffix).
    /// Not needed when using Connection String for WindowsAzure BlobStorage (SAS authentication).
    /// </summary>
    public string StorageAccountName { get; set; } = String.Empty;
}
