using System;
using Gallerel.Libraries.Models.Generic.Mustache.Fields.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.Mustache.Fields
{
	/// <summary>
	/// An input field of an agent action. Type carries the lowercase FieldType name on the wire.
	/// </summary>
	public class Field : IField
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string Type { get; set; }

		[JsonIgnore]
		public FieldType FieldType
		{
			get
			{
				// A null or unknown Type reads as Object.
				Enum.TryParse(Type, true, out FieldType result);
				return result;
			}
			set { Type = Enum.GetName(typeof(FieldType), value).ToLower(); }
		}
	}
}
