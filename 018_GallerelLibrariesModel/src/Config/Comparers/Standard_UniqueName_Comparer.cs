using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Standar (Uniqueness)equality comparer.
/// </summary>
public class Standard_UniqueName_Comparer
	: IEqualityComparer<IStandardItem>
{
	/// <summary>
	/// Evaluates if object x is equal to object y
	///	The comparison is based on name
	/// </summary>
	/// <param name="x">A object of Type Standar.</param>
	/// <param name="y">A object of Type Standar.</param>
	/// <returns></returns>
	public virtual bool Equals(IStandardItem x, IStandardItem y)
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
	/// Calculates a hash code of the object Standard.
	/// </summary>
	/// <param name="obj">A object of Type Standard.</param>
	/// <returns></returns>
	public virtual int GetHashCode(IStandardItem obj)
	{
		if (obj is null)
		{
			return 0;
		}

		// If name is not set
		if (obj.Name == null)
		{
			return -1;
		}

		// Lowering the name matches the case-insensitive Equals, so names that differ only in case
		// share a hash.
		return obj.Name.ToLower().GetHashCode();
	}
}
