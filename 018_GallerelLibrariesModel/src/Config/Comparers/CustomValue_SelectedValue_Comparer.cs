/*
 * Compares custom values by their Value text alone, case-sensitively, to match the selected values
 * of a field or metadata entry. Ids, descriptions, files and flags are ignored. GetHashCode hashes
 * the same text, so hashed lookups agree with Equals.
 */
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="CustomValue"/>
/// objects that is explicitly designed for comparing SelectedValues in a CustomField.
/// </summary>
public class CustomValue_SelectedValue_Comparer : IEqualityComparer<CustomValue>
{
    /// <summary>
    /// Determines whether two CustomValue objects are equal by comparing their Value properties in a case-sensitive
    /// manner.
    /// </summary>
    /// <remarks>
    /// <para>This method compares only the Value properties of the CustomValue objects, ignoring other
    /// properties.</para>
    /// <para>This comparer is explicitly designed for comparing SelectedValues in a CustomField.</para>
    /// </remarks>
    /// <param name="x">The first CustomValue instance to compare. Can be null.</param>
    /// <param name="y">The second CustomValue instance to compare. Can be null.</param>
    /// <returns>true if the Value properties of both instances are equal; otherwise, false.</returns>
    public bool Equals(CustomValue x, CustomValue y)
    {
        // Two references to one object, or two nulls, are equal at once; a single null is unequal.
        // The culture-aware, case-sensitive compare treats 'Yes' and 'yes' as different and two
        // null Values as equal.
        if (ReferenceEquals(x, y))
            return true;

        // Handle null cases
        if (x == null || y == null)
            return false;

        // Compare only the Name/Value property
        return string.Compare(x.Value, y.Value, false) == 0;
    }

    /// <summary>
    /// Returns the hash code for the specified CustomValue instance, using only its Value property.
    /// </summary>
    /// <param name="obj">The CustomValue instance for which to compute the hash code. Can be null.</param>
    /// <returns>The hash code for the Value property, 0 if the instance is null, or -1 if its Value is null.</returns>
    public int GetHashCode(CustomValue obj)
    {
        if (obj == null)
            return 0;

        // A null Value hashes to -1 on every instance, so values that Equals treats as equal
        // because both are null land in the same bucket.
        if (obj.Value == null)
            return -1;

        // Hash only the Name/Value property
        return obj.Value.GetHashCode();
    }
}
