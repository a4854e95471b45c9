/*
 * Input for a notification search: a correlation id and From–To window, the log databases, alarms,
 * monitor views and notification status codes that narrow it, then grouping, ordering and paging
 * through Page and NumberOfItems.
 */
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log.NotificationSearch;

public class SearchParameters
{
	public Guid CorrelationId { get; set; }
	public DateTimeOffset From { get; set; }
	public DateTimeOffset To { get; set; }

	public List<LogDatabase> LogDatabases { get; set; }
	public List<Alarm> Alarms { get; set; }
	public List<MonitorView> MonitorViews { get; set; }
	public List<NotificationStatusCode> StatusCodes { get; set; }
	public List<SearchGroupBy> GroupBy { get; set; }
	public List<SearchOrderBy> OrderBy { get; set; }
	public int Page { get; set; }
	public int NumberOfItems { get; set; }
}
