/*
 * Statistics container serialized with System.Text.Json, holding separate NonEvents and AckNaks
 * lists of entries, each with a name, last and maximum durations, schedule flags and a last run
 * time.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models;

public class DurationStatistics
{
    [JsonPropertyName("nonEvents")]
    public List<DurationStatistic> NonEvents { get; set; } = new();

    [JsonPropertyName("ackNaks")]
    public List<DurationStatistic> AckNaks { get; set; } = new();
}

public record DurationStatistic
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("measured")]
    public bool Measured { get; set; } = false;


    [JsonPropertyName("lastDuration")]
    public long LastDuration { get; set; } = 0;


    [JsonPropertyName("maxDuration")]
    public long MaxDuration { get; set; } = 0;  

    [JsonPropertyName("hasSchedule")]
    public bool HasSchedule { get; set; } = false;


    [JsonPropertyName("isFullInterval")]
    public bool IsFullInterval { get; set; } = false;

    [JsonPropertyName("hasPartialIntervals")]
    public bool HasPartialIntervals { get; set; } = false;

    [JsonPropertyName("hasMonthlyIntervals")]
    public bool HasMonthlyIntervals { get; set; } = false;

    [JsonPropertyName("lastRunAt")]
    public DateTime LastRunAt { get; set; } = DateTime.MinValue.ToUniversalTime();
}
