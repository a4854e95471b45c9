/*
 * Shows a field and makes it required while the named checkbox on $data is set; both expressions
 * are "$data." plus the checkbox name.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="myCheckbox",required="myCheckbox"]
public class AttrShowRequiredOnCheckbox : IAttribute
{
	public AttrShowRequiredOnCheckbox(string checkbox)
	{
		// Set to empty rather than left null, so it serializes as an empty string.
		NgFocus = "";
		NgRequired = "$data." + checkbox;
		NgShow = "$data." + checkbox;
	}

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }

	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }
}
