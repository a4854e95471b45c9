/*
 * Equates search field values by Value alone, using ordinal case-sensitive comparison; two null
 * Values are equal, and a null Value hashes to 0.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log;

public class SearchFieldValueComparer : IEqualityComparer<SearchFieldValue>
{
	public bool Equals(SearchFieldValue x, SearchFieldValue y)
	{
		if (ReferenceEquals(x, y)) return true;
		if (x == null || y == null) return false;
		return x.Value == y.Value;
	}

	public int GetHashCode(SearchFieldValue obj)
	{
		return obj.Value?.GetHashCode() ?? 0;
	}
}
