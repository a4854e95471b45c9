/*
 * Describes a repeating group: a list of child schemas plus a model template for each new item,
 * using the repeat field type. SchemaRepeatAttr adds a nullable attribute object, and
 * SchemaRepeatWithTestId adds an optional testId. Both pass their other arguments straight to the
 * base constructor.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaRepeat : Schema
{
	public SchemaRepeat(string propertyRepeatInTs, string labelRenderUi, string description, List<ISchema> children, object defaultValue)
	{
		this.property = propertyRepeatInTs;
		this.fieldType = FieldType.repeat;
		this.label = labelRenderUi;
		this.description = description;
		// The default value is serialized to JSON and its double quotes are swapped for single
		// quotes. For example, new { a = 1, b = "x" } becomes {'a':1,'b':'x'}.
		this.modelTemplate = JsonSerializer.Serialize(defaultValue).Replace("\"", "'").Replace('"', '\'');
		this.schema = children;
	}

	public override string property { get; set; }

	public override string type
	{
		get { return Enum.GetName(this.fieldType); }
		set { throw new NotSupportedException(); }
	}

	[JsonIgnore]
	public FieldType fieldType { get; set; }

	public string label { get; set; }

	public override string description { get; set; }

	public string modelTemplate { get; set; }

	public List<ISchema> schema { get; set; }
}

public class SchemaRepeatAttr : SchemaRepeat
{
	public IAttribute? attr { get; set; }

	public SchemaRepeatAttr(string property, string label, string description, List<ISchema> schema, object modelTemplate, IAttribute attr)
		: base(property, label, description, schema, modelTemplate)
	{
		this.attr = attr;
	}
}

public class SchemaRepeatWithTestId : SchemaRepeat
{
	public SchemaRepeatWithTestId(
		string repeatProperty,
		string label,
		string description,
		List<ISchema> children,
		object defaultValue,
		string? testId = null)
		: base(repeatProperty, label, description, children, defaultValue)
	{
		this.testId = testId;
	}
	public string? testId { get; set; }
}
