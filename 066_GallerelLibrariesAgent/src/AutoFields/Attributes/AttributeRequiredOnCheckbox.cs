/*
 * Makes a field required depending on a checkbox, with an empty ngFocus. Checkbox X gives
 * ngRequired "$data.X", or "!$data.X" when invertCheckboxValue is true, so the field is then
 * required while the box is off.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeRequiredOnCheckbox : IAttribute
{
	public AttributeRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
	{
		this.NgFocus = "";
		if (invertCheckboxValue)
		{
			this.NgRequired = "!$data." + checkbox;
		}
		else
		{
			this.NgRequired = "$data." + checkbox;
		}
	}

	[JsonPropertyName("ngRequired")]
	public string NgRequired { get; set; }

	[JsonPropertyName("ngFocus")]
	public string NgFocus { get; set; }
}
