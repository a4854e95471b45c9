/*
 * Adds an optional ignore timestamp, read through the converter so that blank strings become null.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.Settings;

public class SpecificEntityWithIgnoreDateTimeUtc : SpecificEntityWithDeliveryLimit
{
    [JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
    public DateTimeOffset? IgnoreDateTimeUtc { get; set; }

    public bool? OnlyIgnoreDateTimeUtcSet { get; set; }
}
