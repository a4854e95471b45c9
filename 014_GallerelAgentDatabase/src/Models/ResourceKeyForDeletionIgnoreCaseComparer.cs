/*
 * Compares resource deletion keys by ResourceName, CategoryType and ApplicationName, ignoring case
 * under ordinal rules, through one shared comparer instance. Keys that differ only in letter case
 * therefore count as the same resource in hash sets and dictionaries.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.Models
{
    public sealed class ResourceKeyForDeletionIgnoreCaseComparer : IEqualityComparer<ResourceKeyForDeletion>
    {
        // Singleton instance
        public static readonly ResourceKeyForDeletionIgnoreCaseComparer Instance = new ResourceKeyForDeletionIgnoreCaseComparer();

        /// <summary>
        /// The private constructor forces callers to use Instance, and the comparer holds no state.
        /// </summary>
        private ResourceKeyForDeletionIgnoreCaseComparer()
        {
        }

        public bool Equals(ResourceKeyForDeletion x, ResourceKeyForDeletion y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return
                string.Equals(x.ResourceName, y.ResourceName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.CategoryType, y.CategoryType, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.ApplicationName, y.ApplicationName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null fields hash as empty text so hashing does not throw on them, and case-insensitive
        /// hashing keeps "Db" and "DB" in the same bucket, as Equals requires.
        /// </summary>
        public int GetHashCode(ResourceKeyForDeletion obj)
        {
            // .NET 10: Prefer HashCode.Combine(...) for stable, cheap combination. //https://learn.microsoft.com/en-us/dotnet/api/system.hashcode.combine?view=net-10.0
            return HashCode.Combine(
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ResourceName ?? string.Empty),
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.CategoryType ?? string.Empty),
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ApplicationName ?? string.Empty));
        }
    }
}
