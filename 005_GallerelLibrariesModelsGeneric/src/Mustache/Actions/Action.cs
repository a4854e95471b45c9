using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;

namespace Gallerel.Libraries.Models.Generic.Mustache.Actions
{
	/// <summary>
	/// An action an agent offers, with the fields it takes.
	/// </summary>
	public class Action
	{
		public Guid ActionId { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string Method { get; set; }
		public List<Field> Fields { get; set; }
	}
}
