using System;

namespace Gallerel.Plugin.SearchField.Formula.Extensions;

/// <summary>
/// Extension methods for Enumerables and Collections.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Creates a hashset from the provided enumerable.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source">Values as IEnumerable</param>
    /// <param name="comparer">Comparer for which HashSet Class </param>
    /// <returns>HashSet of extracted values.</returns>
    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer)
    {
        // Fails fast on a null source instead of inside the HashSet constructor.
        if (source is null)
            throw new ArgumentNullException(nameof(source));

        return new HashSet<T>(source, comparer);
    }
}
