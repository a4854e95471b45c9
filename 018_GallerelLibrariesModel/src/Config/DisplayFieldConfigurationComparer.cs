using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class DisplayFieldConfigurationComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;DisplayFieldConfiguration&gt;" />
    public class DisplayFieldConfigurationComparer : IEqualityComparer<DisplayFieldConfiguration>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="DisplayFieldConfiguration" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="DisplayFieldConfiguration" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(DisplayFieldConfiguration x, DisplayFieldConfiguration y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return x.DisplayFieldConfigurationId == y.DisplayFieldConfigurationId;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(DisplayFieldConfiguration obj)
        {
            // Configurations without an id all hash to 0 and compare equal; obj must not be null.
            return obj.DisplayFieldConfigurationId.GetHashCode();
        }
    }
}
