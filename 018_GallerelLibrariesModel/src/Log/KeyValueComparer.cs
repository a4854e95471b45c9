using Gallerel.Libraries.Model.Log.Interfaces;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Equality uses Value only, so pairs with different keys but the same value compare equal. Two
    /// null values are equal and hash to 0.
    /// </summary>
    public class KeyValueComparer : IEqualityComparer<KeyValue>
    {
        public bool Equals(KeyValue x, KeyValue y)
        {
            //Check whether the compared objects reference the same data.

            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.

            if (x is null || y is null)
                return false;

            //Check whether the products' properties are equal.

            return x.Value == y.Value;
        }

        public int GetHashCode(KeyValue obj)
        {
            return obj.Value?.GetHashCode() ?? 0;
        }
    }
}
