namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for the Azure Event Hubs log source, including connection, storage, and consumer settings.
/// </summary>
public class EventHubsVm : LogSourceConfigVm
{
    /// <summary>
    /// Gets or sets the event hub connection string.
    /// </summary>
    public string EventHubConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the storage account key.
    /// </summary>
    public string StorageAccountKey { get; set; }

    /// <summary>
    /// Gets or sets the event hub name.
    /// </summary>
    public string EventHubName { get; set; }

    /// <summary>
    /// Gets or sets the storage container name.
    /// </summary>
    public string StorageContainerName { get; set; }

    /// <summary>
    /// Gets or sets the storage account name.
    /// </summary>
    public string StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the consumer group.
    /// </summary>
    public string ConsumerGroup { get; set; }
}
