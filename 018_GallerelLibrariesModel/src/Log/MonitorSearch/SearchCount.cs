/*
 * Number of items a monitor search found in one log database.
 */
namespace Gallerel.Libraries.Model.Log.MonitorSearch;

public class SearchCount
{
	public long TotalNumberOfItemsAvailable { get; set; }
	public int LogDatabaseId { get; set; }
}
