/*
 * Compares CustomMetaData objects by the inherited data fields plus DataType, RepositoryTypes and
 * the set of custom values. Two nulls are equal before any base call is made. Values are compared
 * with CustomValue_Data_Comparer without type checking, and GetHashCode mixes the same fields with
 * an order-free XOR of distinct value hashes.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class CustomMetaData_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<CustomMetaData>
    {
        public CustomMetaData_Data_Comparer() : base()
        {
        }

        public bool Equals(CustomMetaData x, CustomMetaData y)
        {
            if (x == null && y == null)
                return true;

            if (!base.Equals(x, y))
                return false;

            if (x.DataType != y.DataType)
                return false;

            if (x.RepositoryTypes != y.RepositoryTypes)
                return false;

            // Passing false skips the value type id and compares FileBase64 for every value, not
            // only for attachments.
            var customValueComparer = new CustomValue_Data_Comparer(false);

            var customValuesToExcludeFromX = x.CustomValues.Except(y.CustomValues, customValueComparer);
            var customValuesToExcludeFromY = y.CustomValues.Except(x.CustomValues, customValueComparer);

            // Any value missing from either side makes the metadata unequal; the counts of
            // duplicates are not compared.
            if (customValuesToExcludeFromX.Count() > 0 ||
                    customValuesToExcludeFromY.Count() > 0)
                return false;

            return true;
        }

        public int GetHashCode(CustomMetaData obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                var hash = base.GetHashCode(obj);

                // RepositoryTypes and DataType enter the hash in the reverse of their Equals
                // order, which does not affect consistency.
                hash = (hash * 16777619) ^ obj.RepositoryTypes.GetHashCode();
                hash = (hash * 16777619) ^ obj.DataType.GetHashCode();

                var customValueComparer = new CustomValue_Data_Comparer(false);

                // The distinct values are combined without regard to order, matching the set
                // comparison in Equals.
                var valuesHash = 0;
                foreach (var customValue in obj.CustomValues.Distinct(customValueComparer))
                {
                    valuesHash ^= customValueComparer.GetHashCode(customValue);
                }
                hash = (hash * 16777619) ^ valuesHash;

                return hash;
            }
        }
    }
}
