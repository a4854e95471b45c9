/*
 * Matches custom metadata as it sits inside an item. The entry must pass
 * Standard_UniqueName_Comparer, and its values must form the same set when compared by Value
 * alone. Descriptions, files and flags of the values are ignored. GetHashCode extends the base
 * hash with the hash of each value's Value.
 */
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="CustomMetaData"/>
/// objects that determines equality based on their Name property and selected values.
/// </summary>
public class CustomMetaData_InItem_Comparer : Standard_UniqueName_Comparer, IEqualityComparer<CustomMetaData>
{
    /// <summary>
    /// Determines whether two objects are equal by comparing their relevant properties.
    /// </summary>
    /// <param name="x">Object instance 1.</param>
    /// <param name="y">Object instance 2.</param>
    /// <returns>Success.</returns>
    /// <remarks>
    /// If the child objects are changed the instance objects will have ChangedBy and Changed set.
    /// Else, these properties are excluded since this comparer is used by multiple code sections where no child property
    /// sets ChangedBy  to specify the actual user that did the change. It's important not to set ChangedBy and Changed due
    /// to that we only want the changes to an object to be set. E.g. if a user changes Integration A (Parent object)'s child
    /// object EndPoint from B => C, then Integration A's ChangedBy and Changed is updated, but child EndPoints B and C are not.
    /// </remarks>
    public virtual bool Equals(CustomMetaData x, CustomMetaData y)
    {
        // The base comparison decides first; the CustomValues lists are read only when it passes.
        if (base.Equals(x, y) == false)
            return false;

        // CustomValue_SelectedValue_Comparer compares Value case-sensitively and ignores every
        // other property of a value.
        var comparer = new CustomValue_SelectedValue_Comparer();

        var existInXNotInY = x.CustomValues.Except(y.CustomValues, comparer);
        var existInYNotInX = y.CustomValues.Except(x.CustomValues, comparer);

        // Both one-way differences must be empty, so values are compared as sets. ['A', 'B'] and
        // ['B', 'A', 'A'] are equal, while ['A'] and ['a'] are not.
        if (existInXNotInY.Count() > 0 || existInYNotInX.Count() > 0)
            return false;

        return true;
    }

    /// <summary>
    /// Get Hash.
    /// </summary>
    /// <param name="obj">Object instance.</param>
    /// <returns>Hash code.</returns>
    public new int GetHashCode(CustomMetaData obj)
    {
        if (obj != null)
        {
            // A null entry hashes to 0; otherwise the base hash is the starting point.
            var thisHash = base.GetHashCode(obj);

            var comparer = new CustomValue_SelectedValue_Comparer();

            foreach (var item in obj.CustomValues.Distinct(comparer))
            {
                thisHash = unchecked(thisHash + comparer.GetHashCode(item));
            }

            return thisHash;
        }
        return 0;
    }
}
