/*
 * A customer with names and a list of installations, never null after construction.
 */
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models.Settings
{
	public class Customer
	{
		public Customer()
		{
			Installations = new List<Installation>();
		}

		public string Name { get; set; }

		public string ShortName { get; set; }

		public List<Installation> Installations { get; set; }
	}
}
