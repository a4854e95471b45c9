using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Settings.Comparers
{
	/// <summary>
	/// Two resource groups match on Name and Enabled alone, and string == compares the names
	/// case-sensitively.
	/// </summary>
	public class ResourceGroupSettingsComparer : IEqualityComparer<ResourceGroupSettings>
	{
		public bool Equals(ResourceGroupSettings x, ResourceGroupSettings y)
		{
			// If both are null, they're equal
			if (x == null && y == null)
				return true;

			// If one is null but not the other, they're not equal
			if (x == null || y == null)
				return false;

			// Needs to be complete to compare!
			// Do not include all public properties in comparison!
			return x.Name == y.Name &&
				   x.Enabled == y.Enabled;
		}

		/// <summary>
		/// Hashes the same two fields as Equals. Keep the two in step.
		/// </summary>
		public int GetHashCode(ResourceGroupSettings obj)
		{
			// Generate a unique hash code based ALL on the relevant properties
			return System.HashCode.Combine(
				obj.Name,
				obj.Enabled);
		}
	}
}
