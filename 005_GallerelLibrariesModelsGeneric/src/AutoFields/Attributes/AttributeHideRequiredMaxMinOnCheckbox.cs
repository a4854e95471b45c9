using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [hide="myCheckbox",required="myCheckbox",max="myCheckbox",min="myCheckbox"]
public class AttributeHideRequiredMaxMinOnCheckbox : IAttribute
{
	/// <summary>
	/// While the checkbox is on, the field is hidden; while it is off, the field is required.
	/// </summary>
	public AttributeHideRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
	{
		// An empty focus expression is still written to the JSON.
		NgFocus = "";
		NgRequired = "!$data." + checkbox;
		NgHide = "$data." + checkbox;
		Max = max;
		Min = min;
	}

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }

	[JsonProperty("ngHide")]
	public string NgHide { get; set; }

	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }

	[JsonProperty("max")]
	public long Max { get; set; }

	[JsonProperty("min")]
	public long Min { get; set; }
}
