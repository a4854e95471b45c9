using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Comparer for two SearchFields.
	/// </summary>
	[Obsolete("Use SearchField_Id_Comparer instead", true)]
	public class SearchFieldComparer : IEqualityComparer<SearchField>
	{
		/// <summary>
		/// Compare two SearchFields.
		/// </summary>
		public bool Equals(SearchField x, SearchField y)
		{
			//Check whether the compared objects reference the same data.
			if (Object.ReferenceEquals(x, y))
				return true;

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
				return false;

			//Check whether the Search Field ids are equal.
			return x.SearchFieldId == y.SearchFieldId;
		}
		/// <summary>
		/// Get Hashcode for SearchField.
		/// </summary>
		public int GetHashCode(SearchField obj)
		{
			return (obj.SearchFieldId == null ? 0 : obj.SearchFieldId.GetHashCode());
		}
	}
}
