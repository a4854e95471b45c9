/*
 * Supplies equality comparers for Article: one inherited unchanged, one by Title ignoring case,
 * and Article_Data_Comparer, which treats two articles as equal when their scalar fields match
 * exactly and their tags form the same set of names. The data comparer reuses one static
 * ArticleTag_Name_Comparer for both the tag set check in Equals and the tag hash in GetHashCode,
 * which keeps the two consistent.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class Article_Id_Comparer : Standard_Id_Comparer
    {
        // This class can be used as an equality comparer for Article.
    }

    public class Article_Title_Comparer : IEqualityComparer<Article>
    {
        public bool Equals(Article x, Article y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return string.Compare(x.Title, y.Title, true) == 0;
        }

        public int GetHashCode(Article obj)
        {
            if (obj == null)
                return 0;

            if (obj.Title == null)
                return -1;

            return obj.Title.ToLower().GetHashCode();
        }
    }

    public class Article_Data_Comparer : IEqualityComparer<Article>
    {
        /// <summary>
        /// A shared, stateless instance; holding it static avoids creating a comparer on every
        /// call.
        /// </summary>
        static readonly ArticleTag_Name_Comparer TagComparer = new();

        public bool Equals(Article x, Article y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // Strings are compared ordinally and case-sensitively here, unlike
            // Article_Title_Comparer, so titles "News" and "news" make the articles differ.
            if (string.Equals(x.Title, y.Title, StringComparison.Ordinal)
            && string.Equals(x.Slug, y.Slug, StringComparison.Ordinal)
            && x.DocumentType == y.DocumentType
            && string.Equals(x.Content, y.Content, StringComparison.Ordinal)
            && x.ContentType == y.ContentType
            && x.DocumentProfileId == y.DocumentProfileId
            && x.StartDate == y.StartDate
            && x.EndDate == y.EndDate
            && x.ReviewDate == y.ReviewDate
            && x.IsDeleted == y.IsDeleted
            && x.IsActive == y.IsActive)

            {
                // A null tag list counts as empty, so null and an empty list compare equal.
                var dbArtTags = x.ArticleTags ?? Enumerable.Empty<ArticleTag>();
                var newArtTags = y.ArticleTags ?? Enumerable.Empty<ArticleTag>();

                // Two Except calls test set equality ignoring case and duplicates: tags [News,
                // news] against [NEWS] leave nothing in either direction, so the articles match.
                if (!dbArtTags.Except(newArtTags, TagComparer).Any() &&
                     !newArtTags.Except(dbArtTags, TagComparer).Any())

                    return true;
            }

            return false;
        }

        public int GetHashCode(Article obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                var hash = (int)2166136261;
                var articleTagHash = 0;

                if (obj.ArticleTags != null)
                {
                    // Distinct tag hashes XORed together give a hash that ignores order and
                    // duplicates, matching the set test in Equals; without Distinct, [News, news]
                    // would cancel to 0 while [NEWS] would not.
                    var uniqueTags = obj.ArticleTags.Select(TagComparer.GetHashCode).Distinct();
                    foreach (int tagHash in uniqueTags)
                    {
                        articleTagHash = articleTagHash ^ tagHash;
                    }
                }

                hash = (hash * 16777619) ^ articleTagHash;
                // A null string adds -2, so a missing value still mixes into the hash instead of
                // throwing.
                hash = (hash * 16777619) ^ (obj.Title?.GetHashCode() ?? -2);
                hash = (hash * 16777619) ^ (obj.Slug?.GetHashCode() ?? -2);
                hash = (hash * 16777619) ^ obj.DocumentType.GetHashCode();
                hash = (hash * 16777619) ^ (obj.Content?.GetHashCode() ?? -2);
                hash = (hash * 16777619) ^ obj.ContentType.GetHashCode();
                hash = (hash * 16777619) ^ obj.DocumentProfileId.GetHashCode();
                hash = (hash * 16777619) ^ obj.StartDate.GetHashCode();
                hash = (hash * 16777619) ^ obj.EndDate.GetHashCode();
                hash = (hash * 16777619) ^ obj.ReviewDate.GetHashCode();
                hash = (hash * 16777619) ^ obj.IsDeleted.GetHashCode();
                hash = (hash * 16777619) ^ obj.IsActive.GetHashCode();

                return hash;
            }
        }
    }
}
