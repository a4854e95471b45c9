/*
 * Delegates both equality and hashing to Standard_UniqueName_Comparer, creating a new instance on
 * every call.
 */
using Gallerel.Libraries.Model.Config.Comparers;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   public class SystemNameComparer : IEqualityComparer<System> {
      public bool Equals(System x, System y) {
			return new Standard_UniqueName_Comparer().Equals(x,y);
		}

      public int GetHashCode(System obj) {
			return new Standard_UniqueName_Comparer().GetHashCode(obj);
		}
	}
}
