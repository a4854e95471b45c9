using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi;

/// <summary>
/// Links a process and an atom, both by Guid, to their schedule entries and retry settings. Unlike
/// those two ids, its own id is kept as a plain string rather than a Guid.
/// </summary>
public class ProcessSchedule
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    [JsonPropertyName("Schedule")]
    public Schedule[] Schedule { get; set; }

    [JsonPropertyName("Retry")]
    public ScheduleRetry Retry { get; set; }

    [JsonPropertyName("processId")]
    public Guid ProcessId { get; set; }

    [JsonPropertyName("atomId")]
    public Guid AtomId { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; }
}
