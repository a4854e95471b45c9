namespace Gallerel.Libraries.Model.Api.v4.MonitorSearchResult;

/// <summary>
/// Total number of items available for given search for LogDatabase.
/// </summary>
public class MonitorSearchCountLogDatabase
{
	/// <summary>
	/// The total number of items available.
	/// </summary>
	public long TotalNumberOfItemsAvailable { get; set; }

	/// <summary>
	/// LogDatabaseId, where the search was performed.
	/// </summary>
	public int LogDatabaseId { get; set; }
}
