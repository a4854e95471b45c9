/*
 * Equality comparer for categories that compares Name and Description, both case-sensitive, with
 * String.Compare. The hash is taken from Name alone, so categories that share a name but differ in
 * description fall into the same bucket, and Equals then tells them apart.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Custom comparer for the <see cref="Category"/> class.
/// </summary>
public class CategoryDataComparer : IEqualityComparer<Category>
{
   /// <summary>
   /// Determines if the objects are equal or unequal.
   /// </summary>
   /// <param name="x">First object.</param>
   /// <param name="y">Second object.</param>
   /// <returns><c>true</c> if objects are equal. Otherwise <c>false</c>.</returns>
   public bool Equals(Category? x, Category? y)
   {
      //Check whether the objects are the same object.
      if (ReferenceEquals(x, y))
         return true;

      //Check whether the properties are equal.
      if (x is null || y is null)
         return false;

      //Name
      if (String.Compare(x.Name, y.Name, ignoreCase: false) != 0)
         return false;

      //Description
      if (String.Compare(x.Description, y.Description, ignoreCase: false) != 0)
         return false;

      // Reached only when both Name and Description match exactly. For example, "Orders" and
      // "orders" are not equal under this comparer.
      return true;
   }

   /// <summary>
   /// Hash function.
   /// </summary>
   /// <param name="obj">See <see cref="Category"/>.</param>
   /// <returns>Hashcode for ID.</returns>
   public int GetHashCode([DisallowNull] Category obj)
   {
      //Get hash code for the Name field if it is not null.
      int hashName = obj.Name.GetHashCode();

      //Calculate the hash code for the Category.
      return hashName;
   }
}
