/*
 * Input for a log event search: a correlation id and From–To window, the log databases, transport
 * contracts, message types, endpoints and log agents to search, two sets of filter groups,
 * grouping and ordering keys, display choices for event comments, search fields and columns,
 * paging, an optional interchange id and a route summary.
 */
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log.Search;

public class SearchParameters
{
	public Guid CorrelationId { get; set; }
	public DateTimeOffset From { get; set; }
	public DateTimeOffset To { get; set; }

	public List<LogDatabase> LogDatabases { get; set; }
	public List<TransportContract> TransportContracts { get; set; }
	public List<MessageType> MessageTypes { get; set; }
	public List<EndPoint> EndPoints { get; set; }
	public List<LogAgent> LogAgents { get; set; }
	public List<FilterGroup> FilterGroups { get; set; }
	public List<FilterGroup> PostGroupFilterGroups { get; set; }
	public List<int> OnlyServiceIdsByTransportContract { get; set; }
	public List<SearchGroupBy> GroupBy { get; set; }
	public List<SearchOrderBy> OrderBy { get; set; }
	public List<EventComment> EventCommentsToDisplay { get; set; }
	public int? NumberOfEventComments { get; set; }
	public List<SearchField> SearchFieldsToDisplay { get; set; }
	public int? NumberOfSearchFieldValues { get; set; }
	public int Page { get; set; }
	public int NumberOfItems { get; set; }
	public List<DisplayField> Columns { get; set; }
	/// <summary>
	/// Never null on a new instance; its From and To both start at 0.
	/// </summary>
	public SearchGroupCountFilter GroupCountFilter { get; set; } = new() { From = 0, To = 0 };
	public bool GroupHeaderLastEvent { get; set; }
	public bool DisplayGroupSummary { get; set; }
	public Guid? LocalInterchangeId { get; set; }
	public LogSearchRouteSummary Route { get; set; }
}

public class LogSearchRouteSummary
{
	public LogSearchOwnServerExtent Extent { get; set; }
	/// <summary>
	/// All three lists start empty, so HasNames can sum their counts unless a caller assigns null.
	/// </summary>
	public List<string> OnOwnServer { get; set; } = [];
	public List<string> ThroughLinkedServer { get; set; } = [];
	public List<string> OnConfigurationServer { get; set; } = [];
	/// <summary>
	/// True when any list holds a name; for example counts of 0, 2 and 0 sum to 2, giving true.
	/// </summary>
	public bool HasNames => OnOwnServer.Count + ThroughLinkedServer.Count + OnConfigurationServer.Count > 0;
}
