using Gallerel.Libraries.Agent.Settings.Validate;
using Gallerel.Agent.NonEvents.Services;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Represents a unique key for a monitored resource.
/// Serializes Value Object-style but stores as string in JSON.
/// </summary>
[JsonConverter(typeof(ResourceKeyJsonConverter))]
public sealed record ResourceKey(string MonitorType, string Application, string Name, int CategoryId) : IComparable<ResourceKey>
{
    /// <summary>
    /// Gets the human-readable category name for logging and error messages.
    /// </summary>
    public string CategoryName => CategoryTypeService.NameOf(CategoryId);

    /// <summary>
    /// Convert ResourceKey to string representation for logging and JSON serialization.
    /// </summary>
    /// <returns>String in format "{MonitorType}>>>{Application}>>>{Name}>>>{CategoryId}"</returns>
    public override string ToString() => $"{MonitorType}>>>{Application}>>>{Name}>>>{CategoryId}";

    /// <summary>
    /// Compare two ResourceKey instances.
    /// </summary>
    public int CompareTo(ResourceKey? other)
    {
        // Any key sorts after null, so null entries come first in a sorted list.
        if (other is null) return 1;

        // Order is MonitorType, Application, Name, then CategoryId. The strings use the same
        // ignore-case rule as Equals, so two keys that compare as 0 are also equal.
        var cmp = string.Compare(this.MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase);

        if (cmp is not 0)
        {
            return cmp;
        }

        cmp = string.Compare(this.Application, other.Application, StringComparison.OrdinalIgnoreCase);

        if (cmp is not 0)
        {
            return cmp;
        }

        cmp = string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);

        if (cmp is not 0)
        {
            return cmp;
        }

        // CategoryId breaks ties numerically. Keys that differ only by category are distinct, for
        // example ("T","App","N",1) sorts before ("T","App","N",2).
        return this.CategoryId.CompareTo(other.CategoryId);
    }

    /// <summary>
    /// Equality is case-insensitive on the monitor type, application and name.
    /// </summary>
    public bool Equals(ResourceKey? other) =>
    other is not null &&
    string.Equals(MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase) &&
    string.Equals(Application, other.Application, StringComparison.OrdinalIgnoreCase) &&
    string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
    CategoryId == other.CategoryId;

    /// <summary>
    /// Each string is hashed with the ignore-case comparer so keys equal under Equals share a hash.
    /// For example, "App" and "APP" land in the same bucket. Changing one method without the other
    /// breaks dictionary lookups.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(
    StringComparer.OrdinalIgnoreCase.GetHashCode(MonitorType),
    StringComparer.OrdinalIgnoreCase.GetHashCode(Application),
    StringComparer.OrdinalIgnoreCase.GetHashCode(Name),
    CategoryId);
}
