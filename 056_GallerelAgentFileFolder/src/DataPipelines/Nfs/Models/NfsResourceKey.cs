namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;

/// <summary>
/// Identifies a monitoring resource / location by configuration properties.
/// Used as a dictionary key to track per-resource state (e.g. LocationIsActive).
/// </summary>
/// <param name="MonitorType">The monitor type identifier (e.g. "NFS").</param>
/// <param name="ApplicationId">The Gallerel application identifier from configuration.</param>
/// <param name="CategoryId">The Gallerel category identifier from configuration.</param>
/// <param name="ConfigurationName">The configuration name identifying this location.</param>
public sealed record NfsResourceKey(
    string MonitorType,
    string ApplicationId,
    string CategoryId,
    string ConfigurationName) : IComparable<NfsResourceKey>
{
    /// <summary>
    /// Compares this instance to another instance using ordinal case-insensitive
    /// comparison on each field in sequence.
    /// </summary>
    /// <param name="other">The other instance to compare against.</param>
    /// <returns>
    /// A value less than zero if this instance precedes <paramref name="other"/>,
    /// zero if they are equal, or a value greater than zero if this instance follows.
    /// </returns>
    public int CompareTo(NfsResourceKey? other)
    {
        // Any instance sorts after null, so nulls come first in an ordered collection.
        if (other is null)
        {
            return 1;
        }

        // Fields are compared in declaration order, so keys group by monitor type, then
        // application, category and configuration name. This comparison ignores case while the
        // generated record equality does not: "nfs" and "NFS" compare as zero here but are
        // distinct keys in a Dictionary.
        var result = string.Compare(this.MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase);
        if (result != 0)
        {
            return result;
        }

        result = string.Compare(this.ApplicationId, other.ApplicationId, StringComparison.OrdinalIgnoreCase);
        if (result != 0)
        {
            return result;
        }

        result = string.Compare(this.CategoryId, other.CategoryId, StringComparison.OrdinalIgnoreCase);
        if (result != 0)
        {
            return result;
        }

        return string.Compare(this.ConfigurationName, other.ConfigurationName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns a string suitable for log messages and diagnostics.
    /// </summary>
    /// <returns>A formatted display string without trailing whitespace.</returns>
    public override string ToString() => $"{this.MonitorType}>>>{this.ApplicationId}>>>{this.CategoryId}>>>{this.ConfigurationName}";
}
