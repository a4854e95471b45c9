/*
 * Describes a code editor field with the fixed codemirror field type, a label and a mode string
 * stored unchanged. Its type string is the enum member's name and cannot be assigned.
 */
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;
public class SchemaCodemirror : Schema
{
	public SchemaCodemirror(string property, string label, string description, string mode)
	{
		this.property = property;
		this.fieldType = FieldType.codemirror;
		this.label = label;
		this.description = description;
		this.mode = mode;
	}

	public override string property { get; set; }

	public override string type
	{
		get { return Enum.GetName(this.fieldType); }
		set { throw new NotSupportedException(); }
	}

	public override string description { get; set; }

	[JsonIgnore]
	public FieldType fieldType { get; set; }

	public string label { get; set; }
	public string mode { get; set; }
}
