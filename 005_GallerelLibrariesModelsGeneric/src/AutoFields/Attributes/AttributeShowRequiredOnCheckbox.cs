/*
 * Shows a field and makes it required by one checkbox expression on $data, negated with "!" when
 * invertCheckboxValue is true.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="myCheckbox",required="myCheckbox"]
public class AttributeShowRequiredOnCheckbox : IAttribute
{
	public AttributeShowRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
	{
		NgFocus = "";
		if (invertCheckboxValue)
		{
			NgShow = "!" + "$data." + checkbox;
		}
		else
		{
			NgShow = "" + "$data." + checkbox;
		}
		// Copied after the branch, so the inversion applies to both expressions.
		NgRequired = NgShow;
	}

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }

	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }
}
