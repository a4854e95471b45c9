using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Standar (Id)equality comparer.
/// </summary>
public class Standard_Id_Comparer
	: IEqualityComparer<IConfigItem>
{
	/// <summary>
	/// Evaluates if object x is equal to object y
	///	The comparison is based on ID
	/// </summary>
	/// <param name="x">A object of Type Standar.</param>
	/// <param name="y">A object of Type Standar.</param>
	/// <returns></returns>
	public virtual bool Equals(IConfigItem x, IConfigItem y)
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

		// Check if x-Id and y-Id are equal
		if (x.GetItemId() != y.GetItemId())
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
	public virtual int GetHashCode(IConfigItem obj)
	{
		if (obj is null)
		{
			return 0;
		}

		// If Id is not set
		if (obj.GetItemId() == null)
		{
			return -1;
		}

		return obj.GetItemId().GetHashCode();
	}
}
