/*
 * Models the correlation block of a runtime log record and compares two blocks by their action and
 * client tracking ids.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the Correlation.
/// </summary>
public class Correlation : IEquatable<Correlation>
{
    /// <summary>
    /// Gets or sets the ActionTrackingId.
    /// </summary>
    [JsonPropertyName("actionTrackingId")]
    public string ActionTrackingId { get; set; }
    /// <summary>
    /// Gets or sets the ClientTrackingId.
    /// </summary>
    [JsonPropertyName("clientTrackingId")]
    public string ClientTrackingId { get; set; }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        var returnValue = Equals(obj as Correlation);
        return returnValue;
    }

    /// <inheritdoc/>
    public bool Equals(Correlation other)
    {
        // Both ids compare with string ==, which is ordinal and case-sensitive, so "Abc" and "abc"
        // differ; two null ids count as equal.
        var returnValue = other is not null &&
               ActionTrackingId == other.ActionTrackingId &&
               ClientTrackingId == other.ClientTrackingId;
        return returnValue;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Hashes the same two ids with the default string hash, so instances that are equal under
        // Equals land in the same bucket of a set or dictionary.
        var returnValue = HashCode.Combine(ActionTrackingId, ClientTrackingId);
        return returnValue;
    }

    /// <inheritdoc/>
    public static bool operator ==(Correlation left, Correlation right)
    {
        // The default comparer treats two nulls as equal and one null as unequal before it reaches
        // the typed Equals.
        var returnValue = EqualityComparer<Correlation>.Default.Equals(left, right);
        return returnValue;
    }

    /// <inheritdoc/>
    public static bool operator !=(Correlation left, Correlation right)
    {
        var returnValue = !(left == right);
        return returnValue;
    }
}
