using System.Collections.Generic;

using Gallerel.Libraries.Plugins.Core.Alarms;

namespace Gallerel.Plugin.Alarm.EventLog.Helpers
{
    /// <summary>
    /// Class to custom comparisons
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IEqualityComparer&lt;Gallerel.Libraries.Plugins.Core.Alarms.LightResource&gt;" />
    public class Resource_Id_Comparer : IEqualityComparer<LightResource>
    {
        #region Equality members

        /// <summary>
        /// Equalss the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public bool Equals(LightResource x, LightResource y)
        {
            // Same instance, including both null, counts as equal before any null check is needed.
            if (ReferenceEquals(x, y)) return true;
            // A null paired with a non-null resource is never equal, so ResourceId is only read on
            // non-null values.
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;

            // Identity is the resource id alone; two resources with different other fields but the
            // same id count as one.
            return x.ResourceId == y.ResourceId;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public int GetHashCode(LightResource obj)
        {
            // Hashes only the id to stay consistent with Equals; a null argument throws here,
            // unlike Equals.
            return obj.ResourceId.GetHashCode();
        }

        #endregion
    }
}
