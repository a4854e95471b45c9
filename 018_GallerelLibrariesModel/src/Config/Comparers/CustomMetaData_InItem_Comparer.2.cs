/*
 * Matches CustomMetaData objects by whatever Standard_UniqueName_Comparer compares plus the set of
 * selected value strings. Each value set must contain the other's Value strings, compared
 * case-sensitively. GetHashCode XORs the hashes of distinct values, so order and duplicates leave
 * it unchanged.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class CustomMetaData_InItem_Comparer : Standard_UniqueName_Comparer, IEqualityComparer<CustomMetaData>
    {
        public virtual bool Equals(CustomMetaData x, CustomMetaData y)
        {
            if (!base.Equals(x, y))
                return false;

            // Only Value is compared, so values that differ just in description, website or flags
            // still count as the same.
            var customValueComparer = new CustomValue_SelectedValue_Comparer();

            var customValuesToExcludeFromX = x.CustomValues.Except(y.CustomValues, customValueComparer);
            var customValuesToExcludeFromY = y.CustomValues.Except(x.CustomValues, customValueComparer);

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

                var customValueComparer = new CustomValue_SelectedValue_Comparer();

                // The distinct values are combined without regard to order, matching the set
                // comparison in Equals.
                var valuesHash = 0;
                // Applying Distinct before the XOR stops [A, A] from cancelling to 0 while [A]
                // gives A's hash, since Equals treats both as the same set.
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
