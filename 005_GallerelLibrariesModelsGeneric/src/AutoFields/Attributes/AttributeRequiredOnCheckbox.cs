/*
 * Makes a field required depending on a checkbox on $data, or on its negation when
 * invertCheckboxValue is true.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [required="myCheckbox"]
public class AttributeRequiredOnCheckbox : IAttribute
{
	public AttributeRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
	{
		NgFocus = "";
		// E.g. "skip" gives "!$data.skip" when inverted and "$data.skip" otherwise.
		if (invertCheckboxValue)
			NgRequired = "!$data." + checkbox;
		else
			NgRequired = "" + "$data." + checkbox;
	}

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }

	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }
}
