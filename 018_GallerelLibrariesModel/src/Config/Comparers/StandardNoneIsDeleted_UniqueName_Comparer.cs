using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// StandarNoneIsDeleted (Uniqueness)equality comparer.
/// </summary>
public class StandardNoneIsDeleted_UniqueName_Comparer
	: IEqualityComparer<IStandardNoneIsDeletedItem>
{
	/// <summary>
	/// Evaluates if object x is equal to object y
	///	The comparison is based on name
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
		if (string.Compare(x.Name, y.Name, true) != 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Calculates a hash code of the object StandarNoneIsDeleted.
	/// </summary>
	/// <param name="obj">A object of Type StandarNoneIsDeleted.</param>
	/// <returns></returns>
	public virtual int GetHashCode(IStandardNoneIsDeletedItem obj)
	{
		// A null item hashes to 0, which fits Equals treating only two nulls as equal.
		if (obj is null)
		{
			return 0;
		}

		// If name is not set
		if (obj.Name == null)
		{
			// A missing name gets -1, and every unnamed item shares that bucket.
			return -1;
		}

		// The lowered name keeps the hash in step with the case-insensitive Name compare, so "Abc"
		// and "ABC" land in the same bucket.
		return obj.Name.ToLower().GetHashCode();
	}
}
