/*
 * Treats intervals as equal when Quantity and Unit match, ignoring id, description and audit
 * fields, so 1 Weeks and 7 Days differ. The hash is taken from text such as "5Minutes".
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   public class TimeIntervalValueComparer : IEqualityComparer<TimeInterval> {
      public bool Equals(TimeInterval x, TimeInterval y) {
         if (ReferenceEquals(x, y)) {
            return true;
         }

         if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) {
            return false;
         }

         return x.Quantity == y.Quantity && x.Unit == y.Unit;
      }

      public int GetHashCode(TimeInterval obj) {
         return (obj.Quantity + obj.Unit.ToString()).GetHashCode();
      }
   }
}
