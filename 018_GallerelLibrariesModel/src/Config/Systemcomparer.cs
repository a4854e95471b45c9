/*
 * Equality by SystemId alone; one null system is never equal to a non-null one. Two unsaved
 * systems whose ids are both null compare equal.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   public class SystemComparer: IEqualityComparer<System> {
      public bool Equals(System x, System y) {
			if (ReferenceEquals(x, y)) {
				return true;
			}
			if ((x == null) || (y == null)) {
				return false;
			}

         return x.SystemId == y.SystemId;
      }

      public int GetHashCode(System obj) {
         return obj.SystemId.GetHashCode();
      }
   }
}
