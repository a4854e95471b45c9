using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// JSON body that carries an atom id with purge and forced-restart settings. Property AtomId is
/// written under the JSON name id.
/// </summary>
public class AtomUpdate
{
    [JsonPropertyName("id")]
    public Guid AtomId { get; set; }

    [JsonPropertyName("purgeHistoryDays")]
    public int PurgeHistoryDays { get; set; }

    [JsonPropertyName("purgeImmediate")]
    public bool PurgeImmediate { get; set; }

    [JsonPropertyName("forceRestartTime")]
    public long ForceRestartTime { get; set; }
}
