/*
 * Supplies three equality comparers for ArticleTag: one inherited with no members of its own, one
 * matching tags by Name ignoring case, and one matching only the IsDeleted and IsActive flags. The
 * two comparers with their own code treat the same reference or two nulls as equal and a single
 * null as unequal, and each GetHashCode depends on just the fields its Equals reads.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class ArticleTag_Id_Comparer : Standard_Id_Comparer
    {
        // This class can be used as an equality comparer for ArticleTag.
    }

    public class ArticleTag_Name_Comparer : IEqualityComparer<ArticleTag>
    {
        public bool Equals(ArticleTag x, ArticleTag y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return string.Compare(x.Name, y.Name, true) == 0;
        }

        public int GetHashCode(ArticleTag obj)
        {
            if (obj == null)
                return 0;

            if (obj.Name == null)
                return -1;

            // Lower-casing keeps the hash equal for names that Equals matches ignoring case, such
            // as "News" and "NEWS".
            return obj.Name.ToLower().GetHashCode();
        }
    }

    public class ArticleTag_Data_Comparer : IEqualityComparer<ArticleTag>
    {
        public bool Equals(ArticleTag x, ArticleTag y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            if (x.IsDeleted != y.IsDeleted)
                return false;

            if (x.IsActive != y.IsActive)
                return false;

            return true;
        }

        public int GetHashCode(ArticleTag obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                // The flags are mixed by multiply-then-XOR inside unchecked, so overflow wraps
                // instead of throwing.
                var hash = (int)2166136261;

                hash = (hash * 16777619) ^ obj.IsDeleted.GetHashCode();
                hash = (hash * 16777619) ^ obj.IsActive.GetHashCode();

                return hash;
            }
        }
    }
}
