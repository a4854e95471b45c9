/*
 * Stores a field's type as a plain string, and FieldType offers an enum view of that string; only
 * the string form is serialized to JSON.
 */
using Gallerel.Libraries.Agent.Dtos.Mustache.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.Dtos.Mustache;

[Serializable]
public class FieldDto : IField
{
	private string _fieldType;

	public string Name { get; set; }
	public string Description { get; set; }
	public string Type
	{
		get
		{
			return this._fieldType;
		}
		set
		{
			this._fieldType = value;
		}
	}

	[JsonIgnore]
	public FieldTypeDto FieldType
	{
		get
		{
			FieldTypeDto response = default;

			// Matching ignores case, and an unknown or null string gives the enum's default value.
			_ = Enum.TryParse(_fieldType, true, out response);

			return response;
		}
		set
		{
			// Writes the lower-cased enum name, so a later read parses it back to the same value.
			_fieldType = Enum.GetName(typeof(FieldTypeDto), value).ToLower();
		}
	}
}
