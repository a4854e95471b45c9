using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Comparer for two SearchFieldConfigurations.
	/// </summary>
	public class SearchFieldConfigurationComparer : IEqualityComparer<SearchFieldConfiguration>
	{
		/// <summary>
		/// Compare two SearchFieldConfigurations.
		/// </summary>
		public bool Equals(SearchFieldConfiguration x, SearchFieldConfiguration y)
		{
			//Check whether the compared objects reference the same data.
			if (Object.ReferenceEquals(x, y))
				return true;

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
				return false;

			//Check whether the Search Field ids are equal.
			return x.SearchField.SearchFieldId == y.SearchField.SearchFieldId;
		}
		/// <summary>
		/// Get Hashcode for SearchField.
		/// </summary>
		public int GetHashCode(SearchFieldConfiguration obj)
		{
			return (obj.SearchField.SearchFieldId == null ? 0 : obj.SearchField.SearchFieldId.GetHashCode());
		}
	}
}
