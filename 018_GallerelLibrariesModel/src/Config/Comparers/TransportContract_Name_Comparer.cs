/*
 * Matches transport contracts by name, ignoring case. The hash uses the lowercased name, so names
 * that differ only in case hash alike.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>TransportContract</c> by name, case-insensitive.
/// </summary>
public class TransportContract_Name_Comparer : IEqualityComparer<TransportContract?>
{
    /// <inheritdoc/>
    public bool Equals(TransportContract? x, TransportContract? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // The third argument, true, makes the comparison case-insensitive, and two null names
        // match.
        return string.Compare(x.Name, y.Name, true) == 0;
    }

    /// <inheritdoc/>
    public int GetHashCode(TransportContract? obj)
    {
        if (obj is null)
            return 0;

        // -1 marks a null name, kept apart from the 0 used for a null object.
        if (obj.Name is null)
            return -1;

        return obj.Name.ToLower().GetHashCode();
    }
}
