namespace Gallerel.Libraries.Azure.Models.EventHubs;

/// <summary>
/// Object that represents the status of an Eventhub.
/// </summary>
public class EventHubStatus
{
    /// <summary>
    /// Gets or sets the EventHub status.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("status")]
    public string Status { get; set; }
}
