/*
 * Matches CustomField objects by whatever Standard_UniqueName_Comparer compares plus the set of
 * selected value strings, ignoring every other part of each value. Equals requires the two value
 * sets to match in both directions. GetHashCode XORs the hashes of distinct values, so order and
 * duplicates do not change it.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Name and ValueTypes.
    /// Should not be used to compare Id
    /// </summary>
    public class CustomField_InItem_Comparer : Standard_UniqueName_Comparer, IEqualityComparer<CustomField>
    {
        public virtual bool Equals(CustomField x, CustomField y)
        {
            if (!base.Equals(x, y))
                return false;

            // Values match on Value alone and case-sensitively, so differing descriptions or flags
            // do not make the fields unequal.
            var customValueComparer = new CustomValue_SelectedValue_Comparer();

            var customValuesToExcludeFromX = x.CustomValues.Except(y.CustomValues, customValueComparer);
            var customValuesToExcludeFromY = y.CustomValues.Except(x.CustomValues, customValueComparer);

            // For example, values [A, A, B] against [B, A] leave nothing in either Except, so the
            // fields match.
            if (customValuesToExcludeFromX.Count() > 0 ||
                    customValuesToExcludeFromY.Count() > 0)
                return false;

            return true;
        }

        public int GetHashCode(CustomField obj)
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
