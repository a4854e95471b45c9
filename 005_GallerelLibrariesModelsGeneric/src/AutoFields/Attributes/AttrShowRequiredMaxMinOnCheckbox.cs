/*
 * Field attribute that shows a field and makes it required while a checkbox on $data is set. It
 * also carries numeric bounds, serialized under the ngShow, ngRequired, ngFocus, max and min
 * names.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="myCheckbox",required="myCheckbox",max="myCheckbox",min="myCheckbox"]
public class AttrShowRequiredMaxMinOnCheckbox : IAttribute
{
	/// <summary>
	/// E.g. checkbox "active", max 10, min 1 gives ngShow and ngRequired "$data.active"; max comes
	/// before min.
	/// </summary>
	public AttrShowRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
	{
		NgFocus = "";
		NgRequired = "$data." + checkbox;
		NgShow = "$data." + checkbox;
		Max = max;
		Min = min;
	}

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }

	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }

	[JsonProperty("max")]
	public long Max { get; set; }

	[JsonProperty("min")]
	public long Min { get; set; }
}
