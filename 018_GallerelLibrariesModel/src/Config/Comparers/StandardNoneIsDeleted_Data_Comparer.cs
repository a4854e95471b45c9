using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// StandarNoneIsDeleted equality comparer.
/// </summary>
public class StandardNoneIsDeleted_Data_Comparer
	: IEqualityComparer<IStandardNoneIsDeletedItem>
{
	/// <summary>
	/// Evaluates if object x is equal to object y
	///	The comparison is based on name, description, website
	/// </summary>
	/// <param name="x">A object of Type StandarNoneIsDeleted.</param>
	/// <param name="y">A object of Type StandarNoneIsDeleted.</param>
	/// <returns></returns>
	public virtual bool Equals(IStandardNoneIsDeletedItem x, IStandardNoneIsDeletedItem y)
	{
		// Check for reference equality
		if (ReferenceEquals(x, y))
		{
			return true;
		}

		// Check for null values
		if (x is null || y is null)
		{
			return false;
		}

		// Check if Name property is equal between x and y (name is string class type).
		if (string.Compare(x.Name, y.Name) != 0)
		{
			return false;
		}

		// Check if Description if equal between x and y (Description is string class type).
		if (string.Compare(x.Description, y.Description) != 0)
		{
			return false;
		}

		// Check if WebSite if equal between x and y (IWebSite is string class type).
		if (string.Compare(x.WebSite, y.WebSite) != 0)
		{
			return false;
		}

		// All checks passed.
		return true;
	}

	/// <summary>
	/// Calculates a hash code of the object StandarNoneIsDeleted.
	/// </summary>
	/// <param name="obj">A object of Type StandarNoneIsDeleted.</param>
	/// <returns></returns>
	public virtual int GetHashCode(IStandardNoneIsDeletedItem obj)
	{
		if (obj is not null)
		{
			// The FNV offset basis is cast unchecked because 2166136261 does not fit in an int.
			var hash = unchecked((int)2166136261);
			// Null fields get distinct markers (-1, -2, -3), so a null Name and a null Description
			// do not cancel out in the same way.
			hash = (hash * 16777619) ^ (obj.Name is null ? -1 : obj.Name.GetHashCode());
			hash = (hash * 16777619) ^ (obj.Description is null ? -2 : obj.Description.GetHashCode());
			hash = (hash * 16777619) ^ (obj.WebSite is null ? -3 : obj.WebSite.GetHashCode());

			return hash;
		}

		return 0;
	}
}
