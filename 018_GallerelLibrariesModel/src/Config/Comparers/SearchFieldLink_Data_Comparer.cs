/*
 * Compares SearchFieldLink objects by the standard shared fields plus Order, and hashes the same
 * parts. The methods take SearchFieldLink and sit beside the base methods as overloads.
 */
#nullable enable
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire SearchFieldLink entity.
/// </summary>
public class SearchFieldLink_Data_Comparer : Standard_Data_Comparer
{
    /// <inheritdoc/>
    public bool Equals(SearchFieldLink? x, SearchFieldLink? y)
    {
        if (base.Equals(x, y) == false)
            return false;

        if (x.Order != y.Order)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(SearchFieldLink obj)
    {
        // Example: a base hash h and an Order of 2 give (h * 16777619) ^ 2, since an int hashes to
        // itself.
        if (obj is not null)
            return (base.GetHashCode(obj) * 16777619) ^ obj.Order.GetHashCode();

        return 0;
    }
}
