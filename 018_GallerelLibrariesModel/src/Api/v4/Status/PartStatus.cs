using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Api.v4.Status;

/// <summary>
/// Part status object that contains a monitoring status for each part.
/// </summary>
public class PartStatus
{
	/// <summary>
	/// Is this part a promoted part.
	/// </summary>
	public bool IsPromoted { get; set; }

	/// <summary>
	/// The current status, remains NULL until first batch of data is received.
	/// </summary>
	public PartStatusCode Status { get; set; }

	/// <summary>
	/// Output text message.
	/// </summary>
	public string Message { get; set; }

	/// <summary>
	/// Optional Count to present along with Status.
	/// </summary>
	public int Count { get; set; }

	/// <summary>
	/// Optional Link to open if this part get clicked. Client-side must handle Link click.
	/// </summary>
	[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string Link { get; set; }
}
