#nullable enable
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>LogStatusCode</c> with only Status property.
/// </summary>
public class LogStatusCode_LogStatus_Comparer : IEqualityComparer<LogStatusCode>
{
    /// <inheritdoc/>
    public bool Equals(LogStatusCode? x, LogStatusCode? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // Matches on the status value alone, so codes with different ids or descriptions count as
        // equal.
        return x.LogStatus == y.LogStatus;
    }

    /// <inheritdoc/>
    public int GetHashCode(LogStatusCode obj)
    {
        // Hashes the status only, keeping it in line with Equals.
        return obj.LogStatus.GetHashCode();
    }
}
