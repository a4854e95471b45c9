using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomValueComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;CustomValue&gt;" />
    public class CustomValueComparer : IEqualityComparer<CustomValue>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="CustomValue" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="CustomValue" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CustomValue x, CustomValue y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return x.CustomValueId == y.CustomValueId;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(CustomValue obj)
        {
            // Values that have not been saved all have a null id, hash to 0 and compare equal, so
            // a set keeps only one of them.
            return obj.CustomValueId.GetHashCode();
        }
    }

    /// <summary>
    /// Class CustomValueNameComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;CustomValue&gt;" />
    public class CustomValueNameComparer : IEqualityComparer<CustomValue>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="CustomValue" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="CustomValue" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CustomValue x, CustomValue y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return string.Compare(x.Value, y.Value,true) == 0;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(CustomValue obj)
        {
            // Equality here is on Value, not on an id, compared case-insensitively in the current
            // culture; a null Value throws in this hash.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Value);
        }
    }
}
