/*
 * Treats two INameAddress items as the same when both Name and Address match, ignoring case.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models;

public class NameAddressComparer : IEqualityComparer<INameAddress>
{
	public bool Equals(INameAddress x, INameAddress y)
	{
		if (x == y) return true;
		if (x == null || y == null) return false;
		return string.Compare(x.Name, y.Name, true) == 0 && string.Compare(x.Address, y.Address, true) == 0;
	}

	public int GetHashCode(INameAddress obj)
	{
		// The hash comes from the joined Name and Address, so pairs that Equals accepts always
		// hash alike. Splits such as "ab"+"c" and "a"+"bc" share a hash, but Equals still tells
		// them apart.
		return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name + obj.Address);
	}
}
