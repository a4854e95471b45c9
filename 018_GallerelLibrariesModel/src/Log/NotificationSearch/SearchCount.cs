/*
 * Number of items a notification search found in one log database.
 */
namespace Gallerel.Libraries.Model.Log.NotificationSearch;

public class SearchCount
{
	public long TotalNumberOfItemsAvailable { get; set; }
	public int LogDatabaseId { get; set; }
}
