using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Every property is [Required], so options validation, when enabled, rejects a config that leaves
/// any of them unset.
/// </summary>
public class EventHubSourceConfig : LogSourceConfig
{
    /// <summary>
    /// The Event Hub connection string from Windows Azure (Your Event Hub Namespace, not Event Hub)
    /// </summary>
    [Required]
    public string ConnectionString { get; set; } = null!;

    /// <summary>
    /// The event hub to listen to (Event Hub Instance from Event Hub Namespace).
    /// </summary>
    [Required]
    public string EventHubName { get; set; } = null!;

    /// <summary>
    /// The blob container name for storing checkpoint and lease information (usually an Azure Blob Storage Account with our Container).
    /// </summary>
    [Required]
    public string StorageContainerName { get; set; } = null!;

    /// <summary>
    /// The storage connection string.
    /// </summary>
    [Required]
    public string StorageConnectionString { get; set; } = null!;
}
