using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Settings.Comparers
{
	/// <summary>
	/// Compares only SubscriptionId, TenantId, DisplayName and Enabled, with strings matched
	/// case-sensitively. All other properties are ignored.
	/// </summary>
	public class SubscriptionSettingsComparer : IEqualityComparer<SubscriptionSettings>
	{
		public bool Equals(SubscriptionSettings x, SubscriptionSettings y)
		{
			// If both are null, they're equal
			if (x == null && y == null)
				return true;

			// If one is null but not the other, they're not equal
			if (x == null || y == null)
				return false;

			// Needs to be complete to compare!
			// Do not include all public properties in comparison!
			return x.SubscriptionId == y.SubscriptionId &&
				   x.TenantId == y.TenantId &&
				   x.DisplayName == y.DisplayName &&
				   x.Enabled == y.Enabled;
		}

		/// <summary>
		/// Hashes the same four properties that Equals compares, so equal objects hash alike.
		/// Change both together.
		/// </summary>
		public int GetHashCode(SubscriptionSettings obj)
		{
			// Generate a unique hash code based ALL on the relevant properties
			return System.HashCode.Combine(
				obj.SubscriptionId,
				obj.TenantId,
				obj.DisplayName,
				obj.Enabled);
		}
	}
}
