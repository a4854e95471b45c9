/*
 * Threshold settings for a range of days within a month. ConfigurationId gets a fresh Guid
 * whenever an instance is created without a stored value, so an entry keeps the same Id across
 * loads only if that Id is saved with it.
 */
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models.Settings;

public class MonthlyInterval : IIdentifiedConfiguration
{
    /// <inheritdoc />
    public Guid ConfigurationId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// An empty JSON string reads as null, meaning no clear time.
    /// </summary>
    [JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
    public DateTimeOffset? ClearDateTime { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// New entries are enabled unless the JSON sets false.
    /// </summary>
    public bool Enabled { get; set; } = true;

    public int EndDay { get; set; }

    public required MinMax Error { get; set; }

    public string? NameFromView { get; set; }

    public int StartDay { get; set; }

    public required MinMax Warning { get; set; }
}
