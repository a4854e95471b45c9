using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Events are equal when their EventIds match, whatever their other fields hold. Distinct and
    /// HashSet therefore remove duplicates by id.
    /// </summary>
    public class EventComparer : IEqualityComparer<Event>
    {
        public bool Equals(Event x, Event y)
        {
            //Check whether the compared objects reference the same data.

            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the products' properties are equal.
            return x.EventId == y.EventId;
        }

        public int GetHashCode(Event obj)
        {
            return obj.EventId.GetHashCode();
        }
    }
}
