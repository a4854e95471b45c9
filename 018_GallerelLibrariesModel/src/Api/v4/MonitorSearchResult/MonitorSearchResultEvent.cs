using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Api.v4.MonitorSearchResult;

/// <summary>
/// An Event that is the result of a search.
/// </summary>
public class MonitorSearchResultEvent : MonitorEvent
{
	/// <summary>
	/// LogDatabaseId where this event was logged.
	/// </summary>
	public int LogDatabaseId { get; set; }
}
