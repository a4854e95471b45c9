/*
 * Shows a field only while a checkbox is truthy. Checkbox X gives ngShow "$data.X".
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeShowOnCheckbox : IAttribute
{
	public AttributeShowOnCheckbox(string checkbox)
	{
		this.NgShow = "$data." + checkbox;
	}

	[JsonPropertyName("ngShow")]
	public string NgShow { get; set; }
}
