using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Table Value.
/// </summary>
public class TableValue
{
	/// <summary>
	/// Gets or sets the Index.
	/// </summary>
	[JsonPropertyName("i")]
	public int Index { get; set; }

	/// <summary>
	/// Gets or sets the Value.
	/// </summary>
	[JsonPropertyName("val")]
	public string Value { get; set; }
}
