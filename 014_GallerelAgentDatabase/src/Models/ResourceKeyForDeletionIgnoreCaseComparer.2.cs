using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Database.Models;

/// <summary>
///     Provides a case-insensitive equality comparer for ResourceKeyForDeletion.
/// </summary>
public sealed class ResourceKeyForDeletionIgnoreCaseComparer : IEqualityComparer<ResourceKeyForDeletion>
{
    /// <summary>
    ///     Singleton instance of the comparer.
    /// </summary>
    public static readonly ResourceKeyForDeletionIgnoreCaseComparer Instance = new();

    /// <summary>
    /// Private so that Instance is the only comparer; callers share it instead of allocating new
    /// ones.
    /// </summary>
    private ResourceKeyForDeletionIgnoreCaseComparer()
    {
    }

    /// <summary>
    ///     Determines whether two ResourceKeyForDeletion instances are equal (case-insensitive).
    /// </summary>
    /// <param name="x">The first instance.</param>
    /// <param name="y">The second instance.</param>
    /// <returns>True if the instances are equal; otherwise, false.</returns>
    public bool Equals(ResourceKeyForDeletion? x, ResourceKeyForDeletion? y)
    {
        // Covers two nulls and the same instance without comparing fields.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        // All three fields must match ignoring case; a null field equals only another null field,
        // which GetHashCode keeps consistent by hashing null as empty.
        return string.Equals(x.ResourceName, y.ResourceName, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(x.CategoryType, y.CategoryType, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(x.ApplicationName, y.ApplicationName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     Returns the hash code for the specified ResourceKeyForDeletion instance (case-insensitive).
    /// </summary>
    /// <param name="obj">The object instance.</param>
    /// <returns>A hash code.</returns>
    public int GetHashCode(ResourceKeyForDeletion obj)
    {
        // Null fields hash like empty strings, so keys differing only in letter case land in the
        // same bucket as Equals requires.
        var hash1 = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ResourceName ?? string.Empty);
        var hash2 = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.CategoryType ?? string.Empty);
        var hash3 = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ApplicationName ?? string.Empty);

        return HashCode.Combine(hash1, hash2, hash3);
    }
}
