using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi;

/// <summary>
/// Each field holds text rather than a number, so it can carry patterns. ViewsHelper reads "*" as
/// any value, "a-b" as a range and "x/n" as a step of n, e.g. hours "8-17/2".
/// </summary>
public class Schedule
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    [JsonPropertyName("minutes")]
    public string Minutes { get; set; }

    [JsonPropertyName("hours")]
    public string Hours { get; set; }

    [JsonPropertyName("daysOfWeek")]
    public string DaysOfWeek { get; set; }

    [JsonPropertyName("daysOfMonth")]
    public string DaysOfMonth { get; set; }

    [JsonPropertyName("months")]
    public string Months { get; set; }

    [JsonPropertyName("years")]
    public string Years { get; set; }
}
