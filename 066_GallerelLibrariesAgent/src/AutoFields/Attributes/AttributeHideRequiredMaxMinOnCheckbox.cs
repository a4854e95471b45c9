using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeHideRequiredMaxMinOnCheckbox : IAttribute
{
	/// <summary>
	/// While the checkbox is on, the field is hidden; while it is off, the field is required.
	/// </summary>
	public AttributeHideRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
	{
		this.NgFocus = "";
		this.NgRequired = "!$data." + checkbox;
		this.NgHide = "$data." + checkbox;
		// max and min are long, so fractional bounds cannot be given here.
		this.Max = max;
		this.Min = min;
	}

	[JsonPropertyName("ngRequired")]
	public string NgRequired { get; set; }

	[JsonPropertyName("ngHide")]
	public string NgHide { get; set; }

	[JsonPropertyName("ngFocus")]
	public string NgFocus { get; set; }

	[JsonPropertyName("max")]
	public long Max { get; set; }

	[JsonPropertyName("min")]
	public long Min { get; set; }
}
