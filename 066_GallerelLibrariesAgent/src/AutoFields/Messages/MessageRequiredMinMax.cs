/*
 * Carries three message texts, serialized under the keys required, min and max. The constructor
 * takes them as required, min, max, which is not the max-then-min order used by the bound
 * attributes.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Messages;

public class MessageRequiredMinMax : IMessage
{
	public MessageRequiredMinMax()
	{
	}

	public MessageRequiredMinMax(string required, string min, string max)
	{
		Required = required;
		Min = min;
		Max = max;
	}

	[JsonPropertyName("required")]
	public string Required { get; set; }

	[JsonPropertyName("min")]
	public string Min { get; set; }

	[JsonPropertyName("max")]
	public string Max { get; set; }
}
