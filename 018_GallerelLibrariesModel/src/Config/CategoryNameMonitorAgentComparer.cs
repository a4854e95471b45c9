/*
 * Equality comparer that treats two categories as the same when they have the same MonitorAgentId
 * and the same name, ignoring case. Hash codes combine the agent id with a case-insensitive name
 * hash, so equal categories land in the same bucket in sets and dictionaries.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Custom comparer for the <see cref="Category"/> class.
/// </summary>
public class CategoryNameMonitorAgentComparer : IEqualityComparer<Category>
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

      // Check MonitorAgentId equality (NULL-safe)
      if (x.MonitorAgent?.MonitorAgentId != y.MonitorAgent?.MonitorAgentId)
         return false;

      // Check Name equality (case-insensitive)
      if (String.Compare(x.Name, y.Name, ignoreCase: true) != 0)
         return false;

      // Reached only when both the agent ids and the names match. For example, "Finance" and
      // "FINANCE" with agent id 3 are equal.
      return true;
   }

   /// <summary>
   /// Hash function.
   /// </summary>
   /// <param name="obj">See <see cref="Category"/>.</param>
   /// <returns>Hashcode for ID.</returns>
   public int GetHashCode([DisallowNull] Category obj)
   {
      // A null category hashes to 0 instead of throwing. A category with no MonitorAgent uses 0
      // for the agent part of the hash.
      if (obj == null)
         return 0;

      //Get hash code for the Name field if it is not null.
      int hashProductName = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name ?? string.Empty);

      //Get hash code for the MonitorAgentId field.
      int hashMonitorAgentId = obj.MonitorAgent?.MonitorAgentId ?? 0;

      //Calculate the hash code for the product.
      return HashCode.Combine(hashMonitorAgentId, hashProductName);
   }
}
