/*
 * Carries an event's two tracking ids, read from and written to JSON under camelCase names, with
 * value equality: two instances are equal when both ids match by ordinal, case-sensitive string
 * comparison, and the hash combines the same two ids so equal instances hash alike.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

public class Correlation : IEquatable<Correlation?>
{
    /// <summary>
    /// Action Tracking Id
    /// </summary>
    [JsonPropertyName("actionTrackingId")]
    public string? ActionTrackingId { get; set; }

    /// <summary>
    /// Client Tracking Id
    /// </summary>
    [JsonPropertyName("clientTrackingId")]
    public string? ClientTrackingId { get; set; }

    public override bool Equals(object? obj)
    {
        return this.Equals(obj as Correlation);
    }

    public bool Equals(Correlation? other)
    {
        return other != null &&
               this.ActionTrackingId == other.ActionTrackingId &&
               this.ClientTrackingId == other.ClientTrackingId;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(this.ActionTrackingId, this.ClientTrackingId);
    }

    /// <summary>
    /// EqualityComparer's default handles nulls: two nulls are equal, one null is not, and
    /// otherwise Equals(Correlation) decides.
    /// </summary>
    public static bool operator ==(Correlation left, Correlation right)
    {
        return EqualityComparer<Correlation>.Default.Equals(left, right);
    }

    public static bool operator !=(Correlation left, Correlation right)
    {
        return !(left == right);
    }
}
