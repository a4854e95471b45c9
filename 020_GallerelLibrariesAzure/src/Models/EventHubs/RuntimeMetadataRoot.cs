namespace Gallerel.Libraries.Azure.Models.EventHubs;

/// <summary>
/// Object with all runtimeinformation on the EventHub.
/// </summary>
public class RuntimeMetadataRoot
{
    /// <summary>
    /// Gets or sets PartitionDescription.
    /// </summary>
    public PartitionDescription PartitionDescription { get; set; }
}
