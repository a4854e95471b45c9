/*
 * Equates values by the Value string alone, ordinal and case-sensitive, ignoring field and
 * message; two null Values match and hash to 0.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log;

public class UserDefinedFieldValueComparer : IEqualityComparer<UserDefinedFieldValue>
{
	public bool Equals(UserDefinedFieldValue x, UserDefinedFieldValue y)
	{
		if (ReferenceEquals(x, y)) return true;
		if (x == null || y == null) return false;
		return x.Value == y.Value;
	}

	public int GetHashCode(UserDefinedFieldValue obj)
	{
		return obj.Value?.GetHashCode() ?? 0;
	}
}
