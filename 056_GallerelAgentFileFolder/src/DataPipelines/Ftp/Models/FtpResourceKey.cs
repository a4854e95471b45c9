using System;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;

/// <summary>
/// Unique identifier for an FTP resource.
/// </summary>
public sealed record FtpResourceKey(
    string MonitorType,
    string ApplicationId,
    string CategoryId,
    string ConfigurationName) : IComparable<FtpResourceKey>
{
    /// <summary>
    /// Compares this FTP resource key with another for sorting purposes.
    /// </summary>
    /// <param name="other">The FTP resource key to compare with this instance.</param>
    /// <returns>
    /// A signed integer that indicates the relative order of the objects being compared:
    /// Less than zero if this instance precedes other, zero if they are equal, 
    /// greater than zero if this instance follows other.
    /// </returns>
    public int CompareTo(FtpResourceKey? other)
    {
        // Null sorts before every key.
        if (other is null)
        {
            return 1;
        }

        // Keys are ordered by monitor type, then application id, then category id, then name, each
        // case-insensitive. Ids are strings, so "10" sorts before "9". Keys differing only in case
        // compare as 0, although record equality still treats them as different.
        int result = string.Compare(MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase);

        if (result != 0)
        {
            return result;
        }

        result = string.Compare(ApplicationId, other.ApplicationId, StringComparison.OrdinalIgnoreCase);

        if (result != 0)
        {
            return result;
        }

        result = string.Compare(CategoryId, other.CategoryId, StringComparison.OrdinalIgnoreCase);

        if (result != 0)
        {
            return result;
        }

        return string.Compare(ConfigurationName, other.ConfigurationName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns a string representation of this FTP resource key.
    /// </summary>
    public override string ToString()
    {
        // Fields are joined with ">>>", e.g. "Ftp>>>3>>>12>>>Inbox".
        return $"{MonitorType}>>>{ApplicationId}>>>{CategoryId}>>>{ConfigurationName}";
    }
}
