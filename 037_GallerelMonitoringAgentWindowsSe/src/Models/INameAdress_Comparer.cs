/*
 * Treats two name/address pairs as equal when both Name and Address match ignoring case, so they
 * can key hash sets and dictionaries.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;
using System;
using System.Collections.Generic;
namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
	public class INameAdress_Comparer : IEqualityComparer<INameAddress>
	{
		public bool Equals(INameAddress x, INameAddress y)
		{
			// Covers both being null.
			if (object.ReferenceEquals(x, y)) return true;
			if (x == null || y == null) return false;
			return (String.Compare(x.Name, y.Name, true) == 0 && String.Compare(x.Address, y.Address, true) == 0);
		}
		public int GetHashCode(INameAddress obj)
		{
			// Hashes the joined text ignoring case, so equal pairs hash alike; "ab"+"c" and
			// "a"+"bc" also collide.
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name + obj.Address);
		}
	}
}
