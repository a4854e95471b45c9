/*
 * Compares custom metadata in full. It checks the base standard fields, then DataType, then
 * RepositoryTypes, then the set of child CustomValues matched by CustomValue_Data_Comparer without
 * the value type. Each child's FileBase64 is therefore always compared and its type never is.
 * GetHashCode mixes the same parts on top of the base hash.
 */
using Gallerel.Libraries.Model.Config;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.Comparers;
/// <summary>
/// Provides an equality comparer for <see cref="CustomMetaData"/> objects that compares all properties including
/// DataType, RepositoryTypes and CustomValues children collection.
/// </summary>
/// <remarks>
/// This comparer compares all CustomMetaData properties including the RepositoryTypes and the collection of CustomValues.
/// This is used for comprehensive comparison when detecting changes between instances.
/// </remarks>
public class CustomMetaData_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<CustomMetaData>
{
    /// <summary>
    /// Determines whether two CustomMetaData instances are equal by comparing all properties including CustomValues.
    /// </summary>
    /// <param name="x">CustomMetaData 1.</param>
    /// <param name="y">CustomMetaData 2.</param>
    /// <returns>True if both CustomMetaData instances and all their properties are equal; false otherwise.</returns>
    public new bool Equals(CustomMetaData x, CustomMetaData y)
    {
        // Two nulls count as equal before the base comparer is consulted.
        if (x == null && y == null)
            return true;

        if (base.Equals(x, y) == false)
            return false;

        // DataType and RepositoryTypes are each compared as whole values with !=, after the base
        // comparison has passed.
        if (x.DataType != y.DataType)
            return false;

        if (x.RepositoryTypes != y.RepositoryTypes)
            return false;

        // Passing false leaves the child's type id out of the match and makes FileBase64 count for
        // every value.
        var comparer = new CustomValue_Data_Comparer(false);

        // Compare all children in CustomValues ICollection.
        var existInXNotInY = x.CustomValues.Except(y.CustomValues, comparer);
        var existInYNotInX = y.CustomValues.Except(x.CustomValues, comparer);

        // Except uses the comparer's hashing, so duplicates and order are ignored; a value present
        // on only one side makes the entries unequal.
        if (existInXNotInY.Count() > 0 || existInYNotInX.Count() > 0)
            return false;

        return true;
    }

    /// <summary>
    /// Returns a hash code for the specified CustomMetaData instance, including DataType, RepositoryTypes and all CustomValues properties.
    /// </summary>
    /// <param name="obj">CustomMetaData instance.</param>
    /// <returns>Hash code.</returns>
    public new int GetHashCode(CustomMetaData obj)
    {
        if (obj != null)
        {
            // We have to create specific GetHashCode for all objects that will be saved in HashSet
            // Otherwise duplicates occurs even if Equals are using specific Comparer...
            var baseHash = base.GetHashCode(obj);

            // A null entry hashes to 0; otherwise the base hash is the starting point.
            var thisHash = baseHash;

            // RepositoryTypes is folded in before DataType, the reverse of the order in which
            // Equals checks them; the order only affects the resulting number.
            thisHash = unchecked((thisHash * 16777619) ^ obj.RepositoryTypes.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ obj.DataType.GetHashCode());

            var comparer = new CustomValue_Data_Comparer(false);

            // Each child's hash comes from the same comparer settings as in Equals.
            foreach (var itemHash in obj.CustomValues.Select(item => comparer.GetHashCode(item)).Distinct())
            {
                thisHash = unchecked(thisHash + itemHash);
            }

            return thisHash;
        }
        return 0;
    }
}
