using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Use <seealso cref="SearchField_Id_Comparer"/> instead.
/// </summary>
[Obsolete("Use SearchField_Id_Comparer instead", true)]
public class SearchFieldComparer : IEqualityComparer<SearchField>
{
	public bool Equals(SearchField x, SearchField y)
	{
		//Check whether the compared objects reference the same data. 
		if (ReferenceEquals(x, y)) return true;

		// Check whether any of the compared objects is null.
		if (x is null || y is null)
			return false;

		//Check whether the search field ids are equal. 
		return x.SearchFieldId == y.SearchFieldId;
	}

	/// <summary>
	/// Hashes only SearchFieldId, the same value Equals compares, so equal fields always share a
	/// hash; change both together.
	/// </summary>
	public int GetHashCode([DisallowNull] SearchField obj)
	{
		return obj.SearchFieldId.GetHashCode();
	}

}
