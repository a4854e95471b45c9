/*
 * Describes a guid field built on the placeholder input schema, adding a hidden flag. The
 * placeholder is stored by the base constructor and again on this class's own placeholder
 * property.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;
public class SchemaGuid : SchemaInputPlaceholderAttrMsgs
{
	public SchemaGuid(string property, string label, string description, string placeholder, bool hidden, IAttribute attr, IMessage msgs) : base(property, FieldType.guid, label, description, placeholder, attr, msgs)
	{
		this.placeholder = placeholder;
		this.hidden = hidden;
	}

	public string placeholder { get; set; }
	public bool hidden { get; set; }
}
