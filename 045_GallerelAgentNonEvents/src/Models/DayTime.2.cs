/*
 * Pairs a day of the week with a time string, serialized through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.Agent.NonEvents.Models;

public class DayTime
{
    [JsonProperty("dayOfWeek")]
    public DayOfWeek DayOfWeek { get; set; }

    [JsonProperty("time")]
    public string Time { get; set; }
}
