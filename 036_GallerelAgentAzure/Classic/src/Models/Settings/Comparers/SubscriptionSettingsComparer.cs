/*
 * Defines equality for SubscriptionSettings by display name and database subscription id, so LINQ
 * Distinct or hash-based collections can collapse duplicate entries; Distinct groups items by
 * GetHashCode before calling Equals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Utils = Gallerel.Libraries.Common.Generic.Strings;

namespace Gallerel.Agent.Azure.Models.Settings.Comparers
{
	/// <example>
	/// ObservableCollection&lt;SubscriptionSettings&gt; uniqueList = new ObservableCollection&lt;SubscriptionSettings&gt;(tempList.Distinct(new SubscriptionSettingsComparer()));
	/// or
	/// IEnumerable&lt;SubscriptionSettings&gt; uniqueList = tempList.Distinct(new SubscriptionSettingsComparer());
	/// </example>
	public class SubscriptionSettingsComparer : IEqualityComparer<SubscriptionSettings>
    {
        #region IEqualityComparer<SubscriptionSettings> Members

        public bool Equals(SubscriptionSettings x, SubscriptionSettings y)
        {
            // Also covers both arguments being null, which count as equal.
            if ((object)x == (object)y) return true;

            if (x == null || y == null) return false;

            // Display name is checked first, so the id comparison runs only when names match.
            if (!Utils.Compare(x.DisplayName, y.DisplayName, true)) return false;

            return Utils.Compare(x.DatabaseSubscriptionId, y.DatabaseSubscriptionId, true);
        }

		public int GetHashCode(SubscriptionSettings obj)
		{
			if (obj != null)
			{
				unchecked // Overflow is fine, just wrap
				{
					int hash = obj.DisplayName == null ? 0 : System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.DisplayName);
					// The first hash is multiplied before XOR, so swapping the two values usually
					// changes the result; a null field contributes 0.
					hash = (hash * 16777619) ^ (obj.DatabaseSubscriptionId == null ? 0 : System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.DatabaseSubscriptionId));

					return hash;
				}

			}
			// Null settings all hash to 0.
			return 0;
		}
		#endregion
	}
}
