/*
 * Treats applications as equal when Name and Description match exactly, case-sensitive, ignoring
 * ids and every other field.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Compare configuration data between <see cref="Application"/> items.
/// </summary>
public class ApplicationDataComparer : IEqualityComparer<Application>
{
    public bool Equals(Application x, Application y)
    {
        // Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        // Check whether any of the compared objects is null.
        if (x == null || y == null)
        {
            return false;
        }

        // Check conditions...

        if (string.Compare(x.Name, y.Name, ignoreCase: false) != 0)
        {
            return false;
        }

        // A null Description equals only null; null against an empty string counts as different.
        if (string.Compare(x.Description, y.Description, ignoreCase: false) != 0)
        {
            return false;
        }

        return true;
    }

    public int GetHashCode(Application obj)
    {
        // Throws when obj or its Name is null.
        return obj.Name.GetHashCode();
    }
}
