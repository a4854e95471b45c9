/*
 * Per-database counts from a monitor search, plus the total number of groups.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log.MonitorSearch;

public class SearchGroupByCount
{
	public List<SearchCount> SearchCount { get; set; }
	public long TotalNumberOfGroupsAvailable { get; set; }
}
