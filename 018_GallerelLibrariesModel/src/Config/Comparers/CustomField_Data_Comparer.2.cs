/*
 * Compares CustomField objects by the inherited data fields plus SingleValue, value type, plugin
 * GUID for plugin types, and the set of custom values. Values are matched with
 * CustomValue_Data_Comparer in type-aware mode. GetHashCode folds in the same pieces and combines
 * the value hashes by XOR, so their order does not matter.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class CustomField_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<CustomField>
    {
        public CustomField_Data_Comparer() : base()
        {
        }

        public bool Equals(CustomField x, CustomField y)
        {
            if (!base.Equals(x, y))
                return false;

            if (x.SingleValue != y.SingleValue)
                return false;

            // After this check both type ids are equal, so the plugin branch below runs for both
            // sides or neither; for example, id 100 compares GUIDs and id 5 does not.
            if (x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
                return false;

            // Only compare Plugin GUID when Custom Fields is of type plugin.
            if (x.ValueType.CustomFieldTypeId > 99 || y.ValueType.CustomFieldTypeId > 99)
            {
                if ((x.ValueType.PluginGUID == null) != (y.ValueType.PluginGUID == null))
                    return false;

                if (x.ValueType.PluginGUID != y.ValueType.PluginGUID)
                    return false;
            }

            // Passing true makes the value comparison include each value's type id and, for
            // attachments, its file content.
            var customValueComparer = new CustomValue_Data_Comparer(true);

            var customValuesToExcludeFromX = x.CustomValues.Except(y.CustomValues, customValueComparer);
            var customValuesToExcludeFromY = y.CustomValues.Except(x.CustomValues, customValueComparer);

            // A value present on one side but not the other, checked both ways, makes the fields
            // unequal; duplicates and order are ignored.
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

                hash = (hash * 16777619) ^ obj.SingleValue.GetHashCode();

                // Plugin types hash by GUID and other types by type id, mirroring which of the two
                // decides equality in Equals.
                if (obj.ValueType.CustomFieldTypeId > 99)
                    hash = (hash * 16777619) ^ obj.ValueType.PluginGUID.GetHashCode();
                else
                    hash = (hash * 16777619) ^ obj.ValueType.CustomFieldTypeId.GetHashCode();

                var customValueComparer = new CustomValue_Data_Comparer(true);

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
