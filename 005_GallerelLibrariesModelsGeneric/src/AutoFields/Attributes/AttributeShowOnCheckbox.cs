/*
 * Shows a field while the named checkbox is set, using the ngShow expression "$data." plus the
 * checkbox name.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="myCheckbox"]
public class AttributeShowOnCheckbox : IAttribute
{
	public AttributeShowOnCheckbox(string checkbox)
	{
		NgShow = "$data." + checkbox;
	}

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }
}
