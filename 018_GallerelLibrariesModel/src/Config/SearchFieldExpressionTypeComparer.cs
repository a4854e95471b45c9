using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Using the Search Field Expression Type Id to compare
	/// </summary>
	public class SearchFieldExpressionTypeComparer : IEqualityComparer<SearchFieldExpressionType>
	{
		/// <summary>
		/// Compare two SearchFieldExpressionType.
		/// </summary>
		public bool Equals(SearchFieldExpressionType x, SearchFieldExpressionType y)
		{
			//Check whether the compared objects reference the same data.
			if (Object.ReferenceEquals(x, y))
				return true;

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
				return false;

			//Check whether the Search Field Expression Type ids are equal.
			return x.SearchFieldExpressionTypeId == y.SearchFieldExpressionTypeId;
		}
		/// <summary>
		/// Get Hashcode for SearchFieldExpressionType.
		/// </summary>
		public int GetHashCode(SearchFieldExpressionType obj)
		{
			return (obj.SearchFieldExpressionTypeId == null ? 0 : obj.SearchFieldExpressionTypeId.GetHashCode());
		}
	}

	/// <summary>
	/// Using the SearchFieldExpressionType Assembly GUID to compare
	/// </summary>
	public class SearchFieldExpressionTypeGUIDComparer : IEqualityComparer<SearchFieldExpressionType>
	{
		/// <summary>
		/// Compare two SearchFieldExpressionType.
		/// </summary>
		public bool Equals(SearchFieldExpressionType x, SearchFieldExpressionType y)
		{
			//Check whether the compared objects reference the same data.
			if (Object.ReferenceEquals(x, y))
				return true;

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
				return false;

			//Check whether the Assembly GUIDs are equal.
			return x.Assembly.PluginGUID == y.Assembly.PluginGUID;
		}
		/// <summary>
		/// Get Hashcode for SearchFieldExpressionType.
		/// </summary>
		public int GetHashCode(SearchFieldExpressionType obj)
		{
			return obj.Assembly.PluginGUID.GetHashCode();
		}
	}
}
