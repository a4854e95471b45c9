/*
 * Adds max and min bounds to the required flag; both stay 0 unless assigned.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [required="" max="0" min="0"]
public class AttributeRequiredMaxMin : AttributeRequired
{
	[JsonProperty("max")]
	public long Max { get; set; }

	[JsonProperty("min")]
	public long Min { get; set; }
}
