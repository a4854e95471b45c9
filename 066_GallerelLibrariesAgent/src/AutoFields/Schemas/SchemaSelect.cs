/*
 * Describes a select field using the select field type. Its options come from the list string, an
 * expression stored unchanged. The base class exposes attr and msgs as plain settable properties.
 * SchemaSelectAttr and SchemaSelectAttrMsgs redeclare them with new, and their constructors assign
 * the redeclared properties, leaving the base ones unset.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaSelect : Schema
{
	public SchemaSelect(string property, string label, string description, string options)
	{
		this.property = property;
		this.fieldType = FieldType.select;
		this.label = label;
		this.description = description;
		this.list = options;
	}

	public IAttribute attr { get; set; }
	public IMessage msgs { get; set; }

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

	public string list { get; set; }
}

public class SchemaSelectAttr : SchemaSelect
{
	public SchemaSelectAttr(string property, string label, string description, string options, IAttribute attr) : base(property, label, description, options)
	{
		this.attr = attr;
	}

	public new IAttribute attr { get; set; }
}

public class SchemaSelectAttrMsgs : SchemaSelect
{
	public SchemaSelectAttrMsgs(string property, string label, string description, string options, IAttribute attr, MessageRequired msgs) : base(property, label, description, options)
	{
		this.attr = attr;
		this.msgs = msgs;
	}

	public new IAttribute attr { get; set; }
	/// <summary>
	/// Narrows msgs to MessageRequired, so this variant accepts only a single required-message
	/// text.
	/// </summary>
	public new MessageRequired msgs { get; set; }
}
