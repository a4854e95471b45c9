using Newtonsoft.Json;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Search result containing tracking details with optional context, endpoint, and configuration metadata for rendering.
/// </summary>
[Serializable]
public class SearchResult
{
	/// <summary>
	/// Gets or sets the event.
	/// </summary>
	public Log.Event Event { get; set; }

	/// <summary>
	/// Gets or sets the message type.
	/// </summary>
	public MessageType MessageType { get; set; }

	/// <summary>
	/// Gets or sets the end point.
	/// </summary>
	public EndPoint EndPoint { get; set; }

	/// <summary>
	/// Gets or sets the message data part.
	/// </summary>
	public Log.MessageDataPart MessageDataPart { get; set; }

	/// <summary>
	/// Gets or sets the integrations.
	/// </summary>
	public IList<Integration> Integrations { get; set; }

	/// <summary>
	/// Gets or sets the services.
	/// </summary>
	public IList<Service> Services { get; set; }

	/// <summary>
	/// Gets or sets the systems.
	/// </summary>
	public IList<System> Systems { get; set; }

	/// <summary>
	/// Gets or sets the contracts.
	/// </summary>
	public IList<Contract> Contracts { get; set; }

	/// <summary>
	/// Gets or sets the transport contracts.
	/// </summary>
	public IList<TransportContract> TransportContracts { get; set; }

	/// <summary>
	/// Gets or sets the log agent.
	/// </summary>
	public LogAgent LogAgent { get; set; }

	/// <summary>
	/// Gets or sets the log database id.
	/// </summary>
	public int LogDatabaseId { get; set; }

	/// <summary>
	/// Gets or sets the search field values.
	/// </summary>
	public IList<Gallerel.Libraries.Model.Log.SearchFieldValue> SearchFieldValues { get; set; }

	/// <summary>
	/// Gets or sets the search field value.
	/// </summary>
	public Log.SearchFieldValue SearchFieldValue { get; set; }

	/// <summary>
	/// Gets or sets the grouping value to add before.
	/// </summary>
	public string GroupingValueToAddBefore { get; set; }

	/// <summary>
	/// Gets or sets the context.
	/// </summary>
	public IDictionary<string, string> Context { get; set; }
}

/// <summary>
/// Search result collection with total count of tracked events matching query.
/// </summary>
[Serializable]
public class SearchResults
{
	/// <summary>
	/// Gets or sets the search result.
	/// </summary>
	public List<SearchResult> SearchResult { get; set; }

	/// <summary>
	/// Gets or sets the total number of tracked events.
	/// </summary>
	public Int64 TotalNumberOfTrackedEvents { get; set; }
}
