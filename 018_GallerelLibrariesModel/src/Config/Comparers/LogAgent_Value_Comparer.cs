using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>LogAgent</c> where only the 'LogAgentValueId' property is compared.
/// </summary>
public class LogAgent_Value_Comparer : IEqualityComparer<LogAgent>
{
    /// <inheritdoc/>
    public bool Equals(LogAgent? x, LogAgent? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // Two agents are equal when they share a value id, even if every other field differs.
        return x.LogAgentValueId == y.LogAgentValueId;
    }

    /// <inheritdoc/>
    public int GetHashCode(LogAgent obj)
    {
        // Hashes only the value id so the hash matches Equals.
        return obj.LogAgentValueId.GetHashCode();
    }
}
