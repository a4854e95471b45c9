/*
 * Threshold settings for part of a week, bounded by Start and End day times or by a
 * FloatingTimeSpan string, with Type holding its kind. ConfigurationId gets a fresh Guid unless
 * the JSON supplies one.
 */
using System;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models.Settings;

public class PartialInterval : IIdentifiedConfiguration
{
    /// <inheritdoc />
    public Guid ConfigurationId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// An empty JSON string reads as null, meaning no clear date.
    /// </summary>
    [JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
    public DateTimeOffset? ClearDate { get; set; }

    public DaysOfWeek DaysOfWeek { get; set; }
    public string? DisplayName { get; set; }

    public DayTime? End { get; set; }

    public MinMax Error { get; set; }

    public string? FloatingTimeSpan { get; set; }

    public string? NameFromView { get; set; }

    public DayTime? Start { get; set; }

    public PartialIntervalType Type { get; set; }

    public MinMax Warning { get; set; }
}
