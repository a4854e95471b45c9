/*
 * Defines a plain required flag with an empty ngFocus, plus a subclass that adds numeric max and
 * min bounds. Required stays false until a caller sets it.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeRequiredMaxMin : AttributeRequired
{
	[JsonPropertyName("max")]
	public long Max { get; set; }

	[JsonPropertyName("min")]
	public long Min { get; set; }
}

public class AttributeRequired : IAttribute
{
	public AttributeRequired()
	{
		this.NgFocus = "";
	}

	[JsonPropertyName("required")]
	public bool Required { get; set; }

	[JsonPropertyName("ngFocus")]
	public string NgFocus { get; set; }
}
