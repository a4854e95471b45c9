using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Treats two fields as equal when their CustomFieldId matches. Two unsaved fields both have a
    /// null id, so they compare equal to each other.
    /// </summary>
    public class CustomFieldComparer : IEqualityComparer<CustomField>
    {
        public bool Equals(CustomField x, CustomField y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the compared objects' properties are equal.
            return x.CustomFieldId == y.CustomFieldId;
        }

        /// <summary>
        /// Nullable GetHashCode returns 0 for a null id, which matches Equals treating all null ids
        /// as one key.
        /// </summary>
        public int GetHashCode(CustomField obj)
        {
            // Throws NullReferenceException when obj itself is null, even though Equals accepts
            // null arguments.
            return obj.CustomFieldId.GetHashCode();
        }
    }

    /// <summary>
    /// Compares fields by name, ignoring case, using the current culture, so the result can differ
    /// from machine to machine.
    /// </summary>
    public class CustomFieldNameComparer : IEqualityComparer<CustomField>
    {
        public bool Equals(CustomField x, CustomField y)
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
        /// The hash uses the same current-culture, case-insensitive rule as Equals, so names that
        /// compare equal also hash equal.
        /// </summary>
        public int GetHashCode(CustomField obj)
        {
            // The StringComparer hash throws ArgumentNullException when Name is null.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }

    /// <summary>
    /// Class CustomField_NameComparer.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IEqualityComparer&lt;CustomField&gt;" />
    public class CustomField_NameComparer : IEqualityComparer<CustomField>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <see cref="CustomField" /> to compare.</param>
        /// <param name="y">The second object of type <see cref="CustomField" /> to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(CustomField x, CustomField y)
        {
            // Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            // Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            // Check whether the Name of Custom Field is the same... Ignore Case.
            return string.Compare(x.Name, y.Name,true) == 0;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(CustomField obj)
        {
            // A null Name throws here, so every field passed to this comparer needs a name.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }
}
