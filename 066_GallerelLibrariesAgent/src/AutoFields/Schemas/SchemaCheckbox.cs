/*
 * Defines checkbox schema nodes. SchemaCheckbox always uses the checkbox field type.
 * SchemaCheckboxOverride lets the caller pick any FieldType and keeps it in a private,
 * JSON-ignored property whose only use is to feed the type string. SchemaCheckboxAttr adds one
 * attribute object under attr, and SchemaCheckboxOverrideWithTestId adds an optional testId that
 * stays null unless given. In every class the type getter returns the enum member's name, so
 * FieldType.checkbox becomes "checkbox", and the setter throws.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaCheckbox : Schema
{
	public SchemaCheckbox(string property, string label, string description)
	{
		this.property = property;
		this.fieldType = FieldType.checkbox;
		this.label = label;
		this.description = description;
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
}

/// <summary>
/// Inherits from SchemaCheckboxOverride rather than SchemaCheckbox, so the fieldType the caller
/// passes is kept instead of being forced to checkbox.
/// </summary>
public class SchemaCheckboxAttr : SchemaCheckboxOverride
{
	public SchemaCheckboxAttr(string property, FieldType fieldType, string label, string description, IAttribute attribute)
		: base(property, fieldType, label, description)
	{
		this.attr = attribute;
	}

	public IAttribute attr { get; set; }
}

public class SchemaCheckboxOverride : Schema
{
	public SchemaCheckboxOverride(string property, FieldType fieldType, string label, string description)
	{
		this.property = property;
		this.fieldType = fieldType;
		this.label = label;
		this.description = description;
	}

	public SchemaCheckboxOverride(string property, string label, string description)
	{
		this.property = property;
		this.fieldType = FieldType.checkbox;
		this.label = label;
		this.description = description;
	}

	public override string property { get; set; }

	public override string type
	{
		get => Enum.GetName(this.fieldType);
		set => throw new NotSupportedException();
	}

	public override string description { get; set; }

	[JsonIgnore]
	private FieldType fieldType { get; set; }

	public string label { get; set; }
}

public class SchemaCheckboxOverrideWithTestId : SchemaCheckboxOverride
{
	public SchemaCheckboxOverrideWithTestId(string property, string label, string description, string? testId = null)
		: base(property, label, description)
	{
		this.testId = testId;
	}
	public string? testId { get; set; }
}
