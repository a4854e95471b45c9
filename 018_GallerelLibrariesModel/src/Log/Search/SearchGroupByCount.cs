/*
 * Per-database counts from a log search, plus the total number of groups.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log.Search;

public class SearchGroupByCount
{
	public List<SearchCount> SearchCount { get; set; }
	public long TotalNumberOfGroupsAvailable { get; set; }
}
