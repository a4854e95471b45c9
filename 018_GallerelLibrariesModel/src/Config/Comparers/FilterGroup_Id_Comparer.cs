/*
 * Provides an Id comparer inherited unchanged and FilterGroup_Data_Comparer. The data comparer
 * ignores Id and matches groups on parent group, logical operator, message view, map, display
 * order and restriction type. Its GetHashCode mixes the same six fields and starts from the
 * logical operator rather than a constant seed.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class FilterGroup_Id_Comparer : Standard_Id_Comparer
    {
        // Nothing specific in here.
        // The default Standard_Id_Comparer is used to compare Id.
    }

    public class FilterGroup_Data_Comparer : IEqualityComparer<FilterGroup>
    {
        public bool Equals(FilterGroup x, FilterGroup y)
        {
            // Two nulls count as equal; Id is never read.
            if (x == null && y == null)
                return true;

            // Ignore Id

            if (x.ParentFilterGroupId != y.ParentFilterGroupId)
                return false;

            if (x.LogicalOperatorId != y.LogicalOperatorId)
                return false;

            if (x.MessageViewId != y.MessageViewId)
                return false;

            if (x.MapId != y.MapId)
                return false;

            if (x.DisplayOrder != y.DisplayOrder)
                return false;

            if (x.RestrictionType != y.RestrictionType)
                return false;

            return true;
        }

        public int GetHashCode(FilterGroup obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                // Ignore Id

                var hash = obj.LogicalOperatorId.GetHashCode();
                // A null parent id adds -1 instead of its value; in Equals, two null ids still
                // compare equal because nullable != treats them that way.
                hash = (hash * 16777619) ^ (obj.ParentFilterGroupId.HasValue ? obj.ParentFilterGroupId.GetHashCode() : -1);
                hash = (hash * 16777619) ^ (obj.MessageViewId.HasValue ? obj.MessageViewId.GetHashCode() : -1);
                hash = (hash * 16777619) ^ (obj.MapId.HasValue ? obj.MapId.GetHashCode() : -1);
                // Display order is part of both checks, so reordering groups makes them unequal.
                hash = (hash * 16777619) ^ obj.DisplayOrder.GetHashCode();
                hash = (hash * 16777619) ^ obj.RestrictionType.GetHashCode();

                return hash;
            }
        }
    }
}
