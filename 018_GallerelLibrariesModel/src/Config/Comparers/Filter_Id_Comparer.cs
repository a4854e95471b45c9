/*
 * Provides an Id comparer inherited unchanged and Filter_Data_Comparer. The data comparer ignores
 * Id and matches filters on their operator, field, group and order ids plus the Value and
 * Placeholder strings. GetHashCode mixes the same eleven fields in the same order, using -1 for
 * null nullable ids and for null strings.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class Filter_Id_Comparer : Standard_Id_Comparer
    {
        // Nothing specific in here.
        // The default Standard_Id_Comparer is used to compare Id.
    }

    public class Filter_Data_Comparer : IEqualityComparer<Filter>
    {
        public bool Equals(Filter x, Filter y)
        {
            // The same instance, or two nulls, is equal without any field being read.
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x == null && y == null)
                return true;

            // Ignore Id

            if (x.LogicalOperatorId != y.LogicalOperatorId)
                return false;

            // Nullable ids such as SearchFieldId compare equal when both are null and unequal when
            // only one is null.
            if (x.SearchFieldId != y.SearchFieldId)
                return false;

            if (x.EventDetailId != y.EventDetailId)
                return false;

            if (x.EventCommentId != y.EventCommentId)
                return false;

            if (x.MapifyFieldId != y.MapifyFieldId)
                return false;

            if (x.MathematicalOperatorId != y.MathematicalOperatorId)
                return false;

            if (x.PostGroupOperatorId != y.PostGroupOperatorId)
                return false;

            if (x.FilterGroupId != y.FilterGroupId)
                return false;

            if (x.DisplayOrder != y.DisplayOrder)
                return false;

            // Value and Placeholder compare case-sensitively, so "Error" and "error" give
            // different filters; two null strings are equal.
            if (string.Compare(x.Value, y.Value, false) != 0)
                return false;

            if (string.Compare(x.Placeholder, y.Placeholder, false) != 0)
                return false;

            return true;
        }

        public int GetHashCode(Filter obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                // Ignore Id

                var hash = obj.LogicalOperatorId.GetHashCode();
                // HasValue picks -1 for a missing id, so a missing id and an id of -1 hash alike,
                // yet Equals still tells them apart.
                hash = (hash * 16777619) ^ (obj.SearchFieldId.HasValue ? obj.SearchFieldId.GetHashCode() : -1);
                hash = (hash * 16777619) ^ (obj.EventDetailId.HasValue ? obj.EventDetailId.GetHashCode() : -1);
                hash = (hash * 16777619) ^ (obj.EventCommentId.HasValue ? obj.EventCommentId.GetHashCode() : -1);
                hash = (hash * 16777619) ^ (obj.MapifyFieldId.HasValue ? obj.MapifyFieldId.GetHashCode() : -1);
                hash = (hash * 16777619) ^ obj.MathematicalOperatorId.GetHashCode();
                hash = (hash * 16777619) ^ obj.PostGroupOperatorId.GetHashCode();
                hash = (hash * 16777619) ^ obj.FilterGroupId.GetHashCode();
                hash = (hash * 16777619) ^ obj.DisplayOrder.GetHashCode();
                hash = (hash * 16777619) ^ (obj.Value != null ? obj.Value.GetHashCode() : -1);
                hash = (hash * 16777619) ^ (obj.Placeholder != null ? obj.Placeholder.GetHashCode() : -1);

                return hash;
            }
        }
    }
}
