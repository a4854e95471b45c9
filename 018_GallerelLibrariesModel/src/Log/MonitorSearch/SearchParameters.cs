/*
 * Input for a monitor search: a correlation id, a From–To window, the log databases and resources
 * to search, filter groups, grouping and ordering keys, and paging through Page and NumberOfItems.
 */
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log.MonitorSearch;

public class SearchParameters
{
	public Guid CorrelationId { get; set; }
	public DateTimeOffset From { get; set; }
	public DateTimeOffset To { get; set; }

	public List<LogDatabase> LogDatabases { get; set; }
	public List<SearchResources> Resources { get; set; }
	public List<FilterGroup> FilterGroups { get; set; }
	public List<SearchGroupBy> GroupBy { get; set; }
	public List<SearchOrderBy> OrderBy { get; set; }
	public int Page { get; set; }
	public int NumberOfItems { get; set; }
}
