/*
 * Defines input schema nodes whose type string is the name of a caller-chosen FieldType, such as
 * text, password or number. SchemaInputAttr adds an attribute under the JSON key attr and an empty
 * message object under msgs. SchemaInputAttrMsgs takes both values from the caller under the same
 * lowercase names. Its subclasses add a required testId or a placeholder.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaInput : Schema
{
	public SchemaInput(string property, FieldType fieldType, string label, string description)
	{
		this.property = property;
		this.fieldType = fieldType;
		this.label = label;
		this.description = description;
	}

	public override string property { get; set; }

	public override string type
	{
		get { return Enum.GetName(this.fieldType); }
		// Assigning type throws NotSupportedException. The value is always derived from fieldType,
		// so FieldType.password gives "password".
		set { throw new NotSupportedException(); }
	}

	[JsonIgnore]
	public FieldType fieldType { get; set; }

	public string label { get; set; }

	public override string description { get; set; }
}

public class SchemaInputAttr : SchemaInput
{
	public SchemaInputAttr(string property, FieldType fieldType, string label, string description, IAttribute attribute) : base(
		property, fieldType, label, description)
	{
		this.Attribute = attribute;
		// msgs is set at construction to an IMessage with no members. Its private setter keeps
		// code outside the class from replacing it.
		this.Message = new IMessage();
	}

	[JsonPropertyName("attr")]
	public IAttribute Attribute { get; set; }

	[JsonPropertyName("msgs")]
	public IMessage Message { get; private set; }
}

public class SchemaInputAttrMsgs : SchemaInput
{
	public SchemaInputAttrMsgs(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs) : base(
		property, fieldType, label, description)
	{
		this.attr = attr;
		this.msgs = msgs;
	}

	public IAttribute attr { get; set; }
	public IMessage msgs { get; set; }
}

public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
{
	public SchemaInputAttrMsgsWithTestId(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs, string testId) : base(
		property, fieldType, label, description, attr, msgs)
	{
		this.testId = testId;
	}
	public string testId { get; set; }
}

public class SchemaInputPlaceholderAttrMsgs : SchemaInputAttrMsgs
{
	public SchemaInputPlaceholderAttrMsgs(string property, FieldType fieldType, string label, string description, string placeholder, IAttribute attr, IMessage msgs) : base(
		property, fieldType, label, description, attr, msgs)
	{
		this.placeholder = placeholder;
	}

	public string placeholder { get; set; }
}
