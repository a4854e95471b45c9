/*
 * Required flag with an empty focus expression; Required starts false and must be set to mark the
 * field.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [required=""]
public class AttributeRequired : IAttribute
{
	public AttributeRequired()
	{
		NgFocus = "";
	}

	[JsonProperty("required")]
	public bool Required { get; set; }

	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }
}
