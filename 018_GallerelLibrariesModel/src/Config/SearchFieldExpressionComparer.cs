using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Comparer for two SearchFieldExpressions.
	/// </summary>
	public class SearchFieldExpressionComparer : IEqualityComparer<SearchFieldExpression>
	{
		/// <summary>
		/// Compare two SearchFieldExpressions.
		/// </summary>
		public bool Equals(SearchFieldExpression x, SearchFieldExpression y)
		{
			//Check whether the compared objects reference the same data.
			if (Object.ReferenceEquals(x, y))
				return true;

			//Check whether any of the compared objects is null.
			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
				return false;

			//Check whether the Search Field Expression ids are equal.
			return x.SearchFieldExpressionId == y.SearchFieldExpressionId;
		}
		/// <summary>
		/// Get Hashcode for SearchFieldExpression.
		/// </summary>
		public int GetHashCode(SearchFieldExpression obj)
		{
			return (obj.SearchFieldExpressionId == null ? 0 : obj.SearchFieldExpressionId.GetHashCode());
		}
	}
}
