/*
 * Equality comparer that treats two resources as holding the same data when Name, Description,
 * LogText, StatusCode and ErrorCode all match. GetHashCode joins the same five values into one
 * string, so resources that compare equal hash alike.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// ResourceDataComparer
/// </summary>
public class ResourceDataComparer : IEqualityComparer<Resource>
{
    /// <summary>
    /// Equals
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public bool Equals(Resource x, Resource y)
    {
        if (Object.ReferenceEquals(x, y)) return true;

        if (x == null || y == null)
            return false;

        // Compare properties...

        if (String.CompareOrdinal(x.Name, y.Name) != 0) return false;
        // Null and empty are treated as equal for Description and LogText, but not for Name, where
        // null only equals null.
        if (String.CompareOrdinal(x.Description ?? "", y.Description ?? "") != 0) return false;
        if (String.CompareOrdinal(x.LogText ?? "", y.LogText ?? "") != 0) return false;
        if (x.StatusCode != y.StatusCode) return false;
        if (x.ErrorCode != y.ErrorCode) return false;

        return true;
    }

    /// <summary>
    /// GetHashCode
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int GetHashCode(Resource obj)
    {
        return String.Join("", [obj.Name, obj.Description ?? "", obj.LogText ?? "", obj.StatusCode.ToString(), obj.ErrorCode.ToString()]).GetHashCode();
    }
}
