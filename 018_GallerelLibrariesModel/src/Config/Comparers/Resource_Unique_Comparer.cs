using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Resource uniqueness equality comparer.
/// </summary>
public class Resource_Unique_Comparer
	: IEqualityComparer<IResource>
{
	/// <summary>
	/// Evaluates if object x is equal to object y.
	///	The comparison is based on all properties of Resource-class except Id.
	/// </summary>
	/// <param name="x">A object of Type Resource.</param>
	/// <param name="y">A object of Type Resource.</param>
	/// <returns>true if the object x is equal to object y.</returns>
	public bool Equals(IResource x, IResource y)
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

		// MonitorAgent comparison
		if (x.MonitorAgent != y.MonitorAgent)
		{
			// Two distinct agent instances count as equal when their MonitorAgentId matches, so
			// only the id decides equality.
			if (x.MonitorAgent.MonitorAgentId != y.MonitorAgent.MonitorAgentId)
			{
				return false;
			}
		}

		// Category comparison
		if (x.Category == null && y.Category != null || x.Category != null && y.Category == null)
		{
			return false;
		}

		// Both sides are non-null here, since the check above already rejected a case where only
		// one side is null.
		if (x.Category is not null && y.Category is not null)
		{
			if (x.Category != y.Category)
			{
				// Category instances that differ by reference still match on an equal CategoryId.
				if (x.Category.CategoryId != y.Category.CategoryId)
				{
					return false;
				}
			}
		}

		// Application comparison
		if (x.Application == null && y.Application != null || x.Application != null && y.Application == null)
		{
			return false;
		}

		if (x.Application is not null && y.Application is not null)
		{
			if (x.Application != y.Application)
			{
				// Application instances that differ by reference still match on an equal
				// ApplicationId.
				if (x.Application.ApplicationId != y.Application.ApplicationId)
				{
					return false;
				}
			}
		}

		// Check if Name property is equal between x and y (name is string class type).
		if (string.Compare(x.Name, y.Name, true) != 0)
		{
			return false;
		}

		// All checks passed.
		return true;
	}

	/// <summary>
	/// Calculates a hash code of the object Resource.
	/// </summary>
	/// <param name="obj">A object of Type Resource.</param>
	/// <returns>The hash code.</returns>
	public int GetHashCode(IResource obj)
	{
		if (obj is not null)
		{
			var hash = unchecked((int)2166136261);

			// FNV-style mixing: each field multiplies the running hash by 16777619 and then XORs
			// it in, so the order of fields changes the result. Lowering the name matches the
			// case-insensitive comparison in Equals.
			hash = (hash * 16777619) ^ obj.Name.ToLower().GetHashCode();
			hash = (hash * 16777619) ^ obj.MonitorAgent.MonitorAgentId.GetHashCode();
			// Negative markers stand for a missing Category (-2) or Application (-3), so they hash
			// apart from each other and from a present id.
			hash = (hash * 16777619) ^ (obj.Category is null ? -2 : obj.Category.CategoryId.GetHashCode());
			hash = (hash * 16777619) ^ (obj.Application is null ? -3 : obj.Application.ApplicationId.GetHashCode());

			return hash;
		}

		return 0;
	}
}
