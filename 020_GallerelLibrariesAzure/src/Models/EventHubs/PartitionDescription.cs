using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.EventHubs;

/// <summary>
/// Model that represents an Event Hub Partition.
/// </summary>
public class PartitionDescription
{
    /// <summary>
    /// Gets or sets xmlns.
    /// </summary>
    [JsonProperty("@xmlns")]
    public string Xmlns { get; set; }

    /// <summary>
    /// Gets or sets xmlns:i.
    /// </summary>
    [JsonProperty("@xmlns:i")]
    public string XmlnsI { get; set; }

    /// <summary>
    /// Gets or sets the size in bytes.
    /// </summary>
    public string SizeInBytes { get; set; }

    /// <summary>
    /// Gets or sets the begin sequence number.
    /// </summary>
    public string BeginSequenceNumber { get; set; }

    /// <summary>
    /// Gets or sets the end sequence number.
    /// </summary>
    public string EndSequenceNumber { get; set; }

    /// <summary>
    /// Gets or sets the incoming bytes per second.
    /// </summary>
    public string IncomingBytesPerSecond { get; set; }

    /// <summary>
    /// Gets or sets the outgoing bytes per second.
    /// </summary>
    public string OutgoingBytesPerSecond { get; set; }


    /// <summary>
    /// Gets or sets the last enqueued offset.
    /// </summary>
    public string LastEnqueuedOffset { get; set; }

    /// <summary>
    /// Gets or sets the last enqueued time UTC.
    /// </summary>
    public System.DateTime LastEnqueuedTimeUtc { get; set; }
}
