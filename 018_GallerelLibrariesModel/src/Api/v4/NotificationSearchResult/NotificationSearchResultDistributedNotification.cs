using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Api.v4.NotificationSearchResult;

/// <summary>
/// A DistributedNotification that is the result of a search.
/// </summary>
public class NotificationSearchResultDistributedNotification : DistributedNotification
{
	/// <summary>
	/// EventLogDatabaseId where this event was logged.
	/// </summary>

	public int LogDatabaseId { get; set; }
}
