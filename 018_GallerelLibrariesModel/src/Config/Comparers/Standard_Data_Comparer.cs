using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Standar equality comparer.
/// </summary>
public class Standard_Data_Comparer
	: IEqualityComparer<IStandardItem>
{
	/// <summary>
	/// Evaluates if object x is equal to object y
	///	The comparison is based on name, description, website, IsDeleted and IsActive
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

		// Check if IsDeleted if equal between x and y (IsDeleted is boolean class type).
		if (x.IsDeleted != y.IsDeleted)
		{
			return false;
		}

		// Check if IsActive if equal between x and y (IsActive is boolean class type).
		if (x.IsActive != y.IsActive)
		{
			return false;
		}

		// All checks passed.
		return true;
	}

	/// <summary>
	/// Calculates a hash code of the object Standard.
	/// </summary>
	/// <param name="obj">A object of Type Standard.</param>
	/// <returns></returns>
	public virtual int GetHashCode(IStandardItem obj)
	{
		if (obj is not null)
		{
			// The offset basis needs unchecked because the literal is larger than int.MaxValue.
			var hash = unchecked((int)2166136261);

			hash = (hash * 16777619) ^ (obj.Name is null ? -1 : obj.Name.GetHashCode());
			hash = (hash * 16777619) ^ (obj.Description is null ? -2 : obj.Description.GetHashCode());
			hash = (hash * 16777619) ^ (obj.WebSite is null ? -3 : obj.WebSite.GetHashCode());
			// IsDeleted and IsActive are mixed in too, so items that differ only in state usually
			// hash apart, which matches Equals.
			hash = (hash * 16777619) ^ obj.IsDeleted.GetHashCode();
			hash = (hash * 16777619) ^ obj.IsActive.GetHashCode();

			return hash;
		}

		return 0;
	}
}
