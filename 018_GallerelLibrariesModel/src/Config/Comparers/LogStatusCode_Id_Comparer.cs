#nullable enable
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>LogStatusCode</c> with only Id.
/// </summary>
public class LogStatusCode_Id_Comparer : IEqualityComparer<LogStatusCode>
{
    /// <inheritdoc/>
    public bool Equals(LogStatusCode? x, LogStatusCode? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // Only the id is compared, so records with edited content still match.
        return x.LogStatusCodeId == y.LogStatusCodeId;
    }

    /// <inheritdoc/>
    public int GetHashCode(LogStatusCode obj)
    {
        // Hash uses only the id to stay consistent with Equals.
        return obj.LogStatusCodeId.GetHashCode();
    }
}
