/*
 * Compares lists of group key values element by element with ordinal string comparison, so order
 * and case both matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.NonEvents.Services
{
    internal sealed class GroupValuesComparer : IEqualityComparer<IReadOnlyList<string>>
    {
        public static GroupValuesComparer Instance { get; } = new();

        public bool Equals(IReadOnlyList<string> x, IReadOnlyList<string> y) =>
            ReferenceEquals(x, y) || (x != null && y != null && x.SequenceEqual(y, StringComparer.Ordinal));

        public int GetHashCode(IReadOnlyList<string> values)
        {
            var hash = new HashCode();
            foreach (var value in values)
            {
                hash.Add(value, StringComparer.Ordinal);
            }
            // The count is mixed in after the elements, and the same ordinal rule as Equals keeps
            // hashes consistent for equal lists.
            hash.Add(values.Count);
            return hash.ToHashCode();
        }
    }
}
