/*
 * Equality comparer that treats two articles as the same when their titles match regardless of
 * case. It can be passed to LINQ set operations and hashed collections.
 */
using Gallerel.Libraries.Model.Config;

using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Article"/>
/// objects that determines equality based on their Title property.
/// </summary>
public class Article_Title_Comparer : IEqualityComparer<Article>
{
    /// <summary>
    /// Determines whether two Article instances are equal by comparing their Title properties.
    /// </summary>
    /// <param name="x">The first Article instance to compare.</param>
    /// <param name="y">The second Article instance to compare.</param>
    /// <returns>
    /// true if both Article instances have equal Title strings (case-insensitive);
    /// false otherwise.
    /// </returns>
    public bool Equals(Article x, Article y)
    {
        // The reference check also makes two nulls equal; after it, one null side means unequal.
        // string.Compare with ignoreCase true uses the current culture and treats two null titles
        // as equal, so 'Intro' and 'INTRO' match.
        if (ReferenceEquals(x, y))
            return true;

        // Handle null cases
        if (x == null || y == null)
            return false;

        // Compare only the Title property
        return string.Compare(x.Title, y.Title, true) == 0;
    }

    /// <summary>
    /// Returns a hash code for the specified Article object based on its Title property.
    /// </summary>
    /// <remarks>The hash code is computed case-insensitively by converting the Title property to
    /// lowercase before hashing.</remarks>
    /// <param name="obj">The Article instance for which to return a hash code. Can be null.</param>
    /// <returns>A hash code for the specified Article, 0 if the instance is null, or -1 if its Title is null.</returns>
    public int GetHashCode(Article obj)
    {
        // A null article gets 0, so all null entries share one bucket, matching the rule that two
        // nulls are equal.
        if (obj == null)
            return 0;

        // Two articles with null titles are equal in Equals, and both get -1 here, which keeps the
        // hash in step with equality.
        if (obj.Title == null)
            return -1;


        // Hash only the Title property
        return obj.Title.ToLower().GetHashCode();
    }
}
