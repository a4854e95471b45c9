namespace Gallerel.MonitoringAgent.WindowsServer.Models;

using System;
using System.Collections.Generic;

using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;

/// <summary>
/// Two items are equal when both Name and Address match ignoring case, so a set or lookup holds one
/// entry per such pair.
/// </summary>
public class INameAddress_Comparer : IEqualityComparer<INameAddress>
{
	public bool Equals(INameAddress x, INameAddress y)
	{
		//Check whether the compared objects reference the same data.
		if (ReferenceEquals(x, y)) return true;

		//Check whether any of the compared objects is null.
		if (x is null || y is null)
			return false;

		return String.Compare(x.Name, y.Name, true) == 0 &&
			   String.Compare(x.Address, y.Address, true) == 0;
	}

	public int GetHashCode(INameAddress obj)
	{
		// Hashing the joined string with ignore-case keeps equal items on one hash; "ab"+"c" and
		// "a"+"bc" also collide, which is allowed.
		return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name + obj.Address);
	}
}
