using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomFieldTypeComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;CustomFieldType&gt;" />
    public class CustomFieldTypeComparer : IEqualityComparer<CustomFieldType>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="CustomFieldType" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="CustomFieldType" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CustomFieldType x, CustomFieldType y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return x.CustomFieldTypeId == y.CustomFieldTypeId;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(CustomFieldType obj)
        {
            // All unsaved types with a null CustomFieldTypeId hash to 0 and compare equal, so they
            // collapse into one entry in a set.
            return obj.CustomFieldTypeId.GetHashCode();
        }
    }

    /// <summary>
    /// Class CustomFieldTypeNameComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;CustomFieldType&gt;" />
    public class CustomFieldTypeNameComparer : IEqualityComparer<CustomFieldType>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="CustomFieldType" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="CustomFieldType" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CustomFieldType x, CustomFieldType y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return string.Compare(x.Name, y.Name,true) == 0;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(CustomFieldType obj)
        {
            // Uses the same current-culture, case-insensitive rule as string.Compare(..., true) in
            // Equals; a null Name throws here.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }

    /// <summary>
    /// Class CustomFieldTypeGUIDComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;CustomFieldType&gt;" />
    public class CustomFieldTypeGUIDComparer : IEqualityComparer<CustomFieldType>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="CustomFieldType" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="CustomFieldType" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CustomFieldType x, CustomFieldType y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return x.PluginGUID == y.PluginGUID;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(CustomFieldType obj)
        {
            // Types without a PluginGUID all hash to 0 and compare equal to each other, so they
            // are treated as one plugin.
            return obj.PluginGUID.GetHashCode();
        }
    }
}
