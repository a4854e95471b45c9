/*
 * Compares custom fields in full. It checks the standard fields through the base comparer, then
 * SingleValue, then the field type id, then the plugin GUID for plugin types, then the set of
 * child CustomValues matched by CustomValue_Data_Comparer with the value type included.
 * GetHashCode takes the same path, using the plugin GUID in place of the type id when the id is
 * above 99.
 */
using Gallerel.Libraries.Model.Config;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="CustomField"/> objects that compares all properties including
/// CustomFieldType and CustomValues children collection.
/// </summary>
/// <remarks>
/// This comparer compares all CustomField properties including the ValueType reference and the collection of CustomValues.
/// This is used for comprehensive comparison when detecting changes between instances.
/// </remarks>
public class CustomField_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<CustomField>
{
    /// <summary>
    /// Determines whether two CustomField instances are equal by comparing all properties including CustomValues.
    /// </summary>
    /// <param name="x">CustomField 1.</param>
    /// <param name="y">CustomField 2.</param>
    /// <returns>True if both CustomField instances and all their properties are equal; false otherwise.</returns>
    public new bool Equals(CustomField x, CustomField y)
    {
        // The base comparison decides first; any difference there ends the method before the
        // field-specific properties are read.
        if (base.Equals(x, y) == false)
            return false;

        if (x.SingleValue != y.SingleValue)
            return false;


        if (x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
            return false;

        // Type ids above 99 take the plugin branch. The ids are already equal here, so both sides
        // enter it together. A GUID missing on only one side makes the fields unequal.
        if (x.ValueType.CustomFieldTypeId > 99 || y.ValueType.CustomFieldTypeId > 99)
        {
            if ((x.ValueType.PluginGUID == null) != (y.ValueType.PluginGUID == null))
                return false;

            if (x.ValueType.PluginGUID != y.ValueType.PluginGUID)
                return false;
        }



        // Passing true makes each child's type id part of the match, and its FileBase64 as well
        // when that id is 2.
        var comparer = new CustomValue_Data_Comparer(true);

        // Compare all children in CustomValues ICollection.
        var existInXNotInY = x.CustomValues.Except(y.CustomValues, comparer);
        var existInYNotInX = y.CustomValues.Except(x.CustomValues, comparer);

        // Except goes through the comparer's hash set, so duplicates and order are ignored: values
        // {a, b} and {b, a, a} match. Count() is what enumerates the lazy Except results.
        if (existInXNotInY.Count() > 0 || existInYNotInX.Count() > 0)
            return false;

        return true;
    }

    /// <summary>
    /// Returns a hash code for the specified CustomField instance, including CustomFieldType and all CustomValues properties.
    /// </summary>
    /// <param name="obj">CustomField instance.</param>
    /// <returns>Hash code.</returns>
    public new int GetHashCode(CustomField obj)
    {
        if (obj != null)
        {
            var thisHash = base.GetHashCode(obj);

            thisHash = unchecked((thisHash * 16777619) ^ obj.SingleValue.GetHashCode());

            // For plugin types the GUID hash replaces the type id, mirroring the GUID check in
            // Equals.
            if (obj.ValueType.CustomFieldTypeId > 99)
                thisHash = unchecked((thisHash * 16777619) ^ obj.ValueType.PluginGUID.GetHashCode());
            else
                thisHash = unchecked((thisHash * 16777619) ^ obj.ValueType.CustomFieldTypeId.GetHashCode());

            var comparer = new CustomValue_Data_Comparer(true);

            // Each child's hash is folded in using the same comparer settings as Equals.
            int childHash = 0;
            foreach (var item in obj.CustomValues.Distinct(comparer))
            {
                childHash = unchecked(childHash + comparer.GetHashCode(item));
            }
            thisHash = unchecked((thisHash * 16777619) ^ childHash);

            return thisHash;
        }
        return 0;
    }
}
