/*
 * Atom update response: the AtomUpdate data plus the '@type' JSON property, mapped with
 * Newtonsoft.Json.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests;

using Newtonsoft.Json;

/// <summary>
/// AtomUpdateResponse
/// </summary>
public class AtomUpdateResponse : AtomUpdate
{
    [JsonProperty("@type")]
    public string Type { get; set; }
}
