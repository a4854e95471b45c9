/*
 * Number of items a log search found in one log database.
 */
namespace Gallerel.Libraries.Model.Log.Search;

public class SearchCount
{
	public long TotalNumberOfItemsAvailable { get; set; }
	public int LogDatabaseId { get; set; }
}
