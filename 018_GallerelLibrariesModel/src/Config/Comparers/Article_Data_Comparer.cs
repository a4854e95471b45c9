/*
 * Compares two articles by content: title, slug, document type, body, content type, profile, start
 * and end dates, deleted and active flags, and the set of tags matched through Tag_Name_Comparer.
 * Equals tests the scalar fields first and only reads the tags when all of them agree. GetHashCode
 * mixes the same fields and an order-free tag hash into one FNV-style value. Articles that Equals
 * accepts therefore hash alike. One shared static Tag_Name_Comparer serves both methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compare Article data only. BUT avoid compare CreatedBy/ChangedBy/Created/Changed!
    /// </summary>
    public class Article_Data_Comparer : IEqualityComparer<Article>
    {
        // Single instance of Tag_Name_Comparer to use in the EqualityComparer
        // to avoid creating a new instance each time the comparer is used
        private static readonly Tag_Name_Comparer TagComparer = new Tag_Name_Comparer();

        /// <summary>
        /// Strings are compared ordinally and case-sensitively, so 'Guide' and 'guide' differ here,
        /// although Article_Title_Comparer would match them.
        /// </summary>
        public bool Equals(Article x, Article y)
        {
            // Two references to one object, or two nulls, are equal at once; a single null side is
            // unequal.
            if (ReferenceEquals(x, y))
                return true;

            // Handle null cases
            if (x == null || y == null)
                return false;
            // Only these data is currently being used when comparing Articles.
            var result =
                String.Equals(x.Title, y.Title, StringComparison.Ordinal)
                && String.Equals(x.Slug, y.Slug, StringComparison.Ordinal)
                && (x.DocumentType == y.DocumentType)
                && String.Equals(x.Content, y.Content, StringComparison.Ordinal)
                && (x.ContentType == y.ContentType)
                && (x.DocumentProfileId == y.DocumentProfileId)
                && (x.StartDate == y.StartDate)
                && (x.EndDate == y.EndDate) // Note! 9999-12-31 may not be equal to Null. Null = Infinity in future!
                && (x.IsDeleted == y.IsDeleted)
                && (x.IsActive == y.IsActive)
                      ;

            // Check tags separately
            if (result)
            {
                // A null tag list counts as empty, so null and an empty list are equal. Except
                // yields distinct elements, so the two one-way differences compare the tags as
                // sets: [A, A, B] and [B, A] are equal, and order never matters.
                var tagsX = x.Tags ?? Enumerable.Empty<Tag>();
                var tagsY = y.Tags ?? Enumerable.Empty<Tag>();

                // Check if all tags in tagsX are in tagsY using the same comparer
                return !tagsX.Except(tagsY, TagComparer).Any() &&
                      !tagsY.Except(tagsX, TagComparer).Any();
            }

            // At least one of the compared properties differs
            return false;
        }

        /// <summary>
        /// Returns a hash code for the specified Article instance, taking into account both the article's own properties
        /// and the hash codes of its associated tags.
        /// </summary>
        /// <remarks>The hash code is computed using a combination of the hash codes from the article's
        /// properties and the hash codes of its tags, ensuring that articles with the same tags and properties produce
        /// the same hash code. This method is suitable for use in hash-based collections such as dictionaries or
        /// sets.</remarks>
        /// <param name="obj">The Article instance for which to compute the hash code. Can be null.</param>
        /// <returns>A 32-bit signed integer hash code for the specified Article, or 0 if the instance is null.</returns>
        public int GetHashCode(Article obj)
        {
            if (obj == null)
                return 0;

            // Tag hashes pass through Distinct before the XOR, so a repeated tag, which Equals
            // ignores, does not cancel itself out. Codes 5, 5 and 3 give 5 ^ 3 = 6 rather than 3.
            // A null list leaves 0, the same as an empty one.
            var tagsHash = 0; // Since obj.Tags can be null we need a separate tagHash to begin with

            // Calculate combined hash from all tags
            if (obj.Tags != null)
                foreach (var hash in obj.Tags.Select(TagComparer.GetHashCode).Distinct())
                    tagsHash ^= hash; // XOR to combine hashes because order doesn't matter

            // 2166136261 is larger than int.MaxValue, so the cast needs unchecked. Each following
            // step multiplies by 16777619 and XORs in one field, and unchecked lets the product
            // wrap instead of throwing in a checked build.
            var thisHash = unchecked((int)2166136261);
            thisHash = unchecked((thisHash * 16777619) ^ tagsHash);
            thisHash = unchecked((thisHash * 16777619) ^ (obj.Title != null ? obj.Title.GetHashCode() : -2)); // -2 so that Title = null shows up with a different hash code 
            thisHash = unchecked((thisHash * 16777619) ^ (obj.Slug != null ? obj.Slug.GetHashCode() : -2));
            thisHash = unchecked((thisHash * 16777619) ^ obj.DocumentType.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ (obj.Content != null ? obj.Content.GetHashCode() : -2));
            thisHash = unchecked((thisHash * 16777619) ^ obj.ContentType.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ obj.DocumentProfileId.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ obj.StartDate.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ obj.EndDate.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ obj.IsDeleted.GetHashCode());
            // The fields read here are exactly those compared in Equals, and they enter in a fixed
            // order. Swapping the values of two fields therefore changes the result.
            thisHash = unchecked((thisHash * 16777619) ^ obj.IsActive.GetHashCode());

            // Now the base hash includes the combined tag hash
            return thisHash;
        }
    }
}
