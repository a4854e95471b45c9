/*
 * Settings for a blob container source, built on the shared log source config. The connection
 * string carries the Protect attribute, the names default to empty and the flags default to false.
 */
using Gallerel.Agent.Core;

namespace Gallerel.Agent.PickupService.Core.Models;

public class AzureBlobStorageSourceConfiguration : LogSourceConfig {
    [Protect]
    public string BlobStorageConnectionString { get; set; } = string.Empty;

    public string ContainerName { get; set; } = string.Empty;

    public string BackoutContainerName { get; set; } = string.Empty;

    public bool DisableCheckAccessRights { get; set; }

    public bool RemoveEmptyBlobs { get; set; }
}
