using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.NotificationSearchResult;

/// <summary>
/// Total number of items available for given search.
/// </summary>
public class NotificationSearchCount
{
	/// <summary>
	/// List of LogDatabases that was queried.
	/// </summary>
	public List<NotificationSearchCountLogDatabase> SearchCountInLogDatabases { get; set; }

	/// <summary>
	/// The total number of items available.
	/// </summary>
	public long TotalNumberOfItemsAvailable { get; set; }
}
