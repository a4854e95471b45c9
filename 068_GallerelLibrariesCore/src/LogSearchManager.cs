/*
 * Exposes log searches over logged message events by forwarding every call unchanged to one
 * LogSearch instance built in the constructor: single event details, search-field value matches
 * and counts, flat and lazy grouped searches with counts, related services and runtime trace
 * candidates. No method adds logic, caching or validation, so results, nulls and exceptions are
 * exactly those of LogSearch. The async methods return LogSearch's task directly rather than
 * awaiting it, and pass the caller's cancellation token straight through. The only state is that
 * context, created once per manager from the base class's connection string and user.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Derives from BaseManager only to obtain the connection string and current user; no other base
/// member is used here.
/// </summary>
public class LogSearchManager : BaseManager
{
	/// <summary>
	/// Single data-access context shared by all methods; it is created once and never replaced, so
	/// every call runs under the same connection string and user.
	/// </summary>
	private readonly LogSearch logSearchContext;

	public LogSearchManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
	{
		// Built from the base class's stored _connectionString and _currentUser rather than the
		// constructor arguments, so LogSearch receives whatever the base constructor keeps.
		logSearchContext = new LogSearch(_connectionString, _currentUser);
	}

	/// <summary>
	/// Returns a Flow Event.
	/// </summary>
	/// <param name="eventId">Global unique Event id.</param>
	/// <param name="logDatabase">The log database configuration object that contains LogDatabaseId and Service type.</param>
	/// <param name="numberOfSearchFieldValues">Number of search fields values to return (0 is all).</param>
	/// <returns>Flow Event details.</returns>
	public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase, int numberOfSearchFieldValues = 0)
	{
		// No range check on numberOfSearchFieldValues happens here; negative values reach
		// LogSearch untouched.
		return logSearchContext.FlowEvent(eventId, logDatabase, numberOfSearchFieldValues);
	}

	/// <summary>
	/// Gets filtering search value matches (e.g. search for Orders).
	/// </summary>
	/// <param name="queryParameters">Query Parameter object.</param>
	/// <returns>List of search field value matches.</returns>
	public List<FlowEventDetailsSearchFieldValue> FlowSearchFieldValues(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
	{
		return logSearchContext.FlowSearchFieldValues(queryParameters);
	}

	/// <summary>
	/// Get number of matches for given search parameters.
	/// </summary>
	/// <param name="queryParameters">Query Parameter object.</param>
	/// <returns>Number of rows returned.</returns>
	public int FlowSearchFieldValuesCount(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
	{
		// Takes the same query parameter type as FlowSearchFieldValues, so one object can be
		// passed to both to fetch the matches and their total.
		return logSearchContext.FlowSearchFieldValuesCount(queryParameters);
	}

	/// <summary>
	/// Performs a search in the log database.
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight search when the client disconnects.</param>
	/// <returns>List of search results.</returns>
	public virtual Task<List<FlowSearchResultEvent>> FlowSearchAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
	{
		// Virtual, as is FlowSearchAnyAsync, so a derived manager can replace these two searches;
		// the other methods cannot be overridden. Because the method is not async, an exception
		// thrown synchronously by LogSearch surfaces at the call rather than in the returned task.
		return logSearchContext.FlowSearchAsync(searchParameters, cancellationToken);
	}

	/// <summary>
	/// Count rows in a search.
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight search when the client disconnects.</param>
	/// <returns>Number of rows returned.</returns>
	public Task<FlowSearchCount> FlowSearchCountAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
	{
		// With the default token the search cannot be cancelled from here.
		return logSearchContext.FlowSearchCountAsync(searchParameters, cancellationToken);
	}

	/// <summary>
	/// Count rows in a flow search (all or one specific LogAgent) - run in a backgound task during search.
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight search when the client disconnects.</param>
	/// <returns>True or false.</returns>
	public virtual Task<bool> FlowSearchAnyAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
	{
		// Returns only whether any row matches, which lets a caller test for results without
		// waiting for a full count.
		return logSearchContext.FlowSearchAnyAsync(searchParameters, cancellationToken);
	}

	/// <summary>
	/// Count rows in a GroupBy Search.
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight search when the client disconnects.</param>
	/// <returns>Count result object.</returns>
	public Task<FlowSearchCountGroupBy> FlowSearchCount_GroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
	{
		// Takes the same SearchParameters as FlowSearch_LazyGroupByAsync;
		// FlowSearch_LazyGroupByWithCountAsync returns both results from one call.
		return logSearchContext.FlowSearchCount_GroupByAsync(searchParameters, cancellationToken);
	}

	/// <summary>
	/// Performs a lazy groupby search in the log database.
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight search when the client disconnects.</param>
	/// <returns>List of search results.</returns>
	public Task<List<FlowSearchResultLazyGroupBy>> FlowSearch_LazyGroupByAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
	{
		return logSearchContext.FlowSearch_LazyGroupByAsync(searchParameters, cancellationToken);
	}

	/// <summary>
	/// Runs a lazy flow search and its count in parallel using a single base-table filter pass (CPU consolidation).
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight searches when the client disconnects.</param>
	/// <returns>Count result and group-by results.</returns>
	public Task<(FlowSearchCountGroupBy CountResult, List<FlowSearchResultLazyGroupBy> SearchResult)> FlowSearch_LazyGroupByWithCountAsync(SearchParameters searchParameters, CancellationToken cancellationToken = default)
	{
		// Both results arrive together in a named tuple, so a caller awaits one task instead of
		// coordinating two.
		return logSearchContext.FlowSearchWithCount_GroupByAsync(searchParameters, cancellationToken);
	}

	/// <summary>
	/// Performs the Phase 2 "Related Services" lookup: distinct services that participated in flows contained by the supplied editor over a given timespan.
	/// </summary>
	/// <param name="searchParameters">Parameters with criterias for the search (editor filter must already be set as Filter1).</param>
	/// <param name="serviceIds">Optional list of service IDs to restrict results to a specific set of Gallerel (target) services; pass NULL or empty for unfiltered.</param>
	/// <param name="cancellationToken">Token used to cancel the in-flight search when the client disconnects.</param>
	/// <returns>List of services ranked by activity count and total messages.</returns>
	public Task<List<FlowSearchResultService>> FlowSearch_ServicesByTransportContractAsync(SearchParameters searchParameters, List<int> serviceIds = null, CancellationToken cancellationToken = default)
	{
		// serviceIds is forwarded as given, null included; no copy or deduplication happens here.
		return logSearchContext.FlowSearch_ServicesByTransportContractAsync(searchParameters, serviceIds, cancellationToken);
	}

	/// <summary>
	/// Resolves the TC candidate pairs for the runtime trace step by looking up LogAgentTransportContract
	/// for every (LogAgentId, OriginationSystemId) and (LogAgentId, ContractKeyId) pair built from the supplied
	/// Endpoint / Message Type id sets. Replaces the unsargable 5-way OR join surface.
	/// </summary>
	/// <param name="endpointIds">Endpoint ids on the upstream/downstream side.</param>
	/// <param name="messageTypeIds">Message Type ids on the upstream/downstream side.</param>
	/// <returns>Up to 2 LogAgents × (|endpointIds| + |messageTypeIds|) candidates, deduplicated by (LogAgentId, TransportContractId).</returns>
	public List<RuntimeTraceTcCandidate> RuntimeTrace_ResolveTransportContractCandidates(IEnumerable<int> endpointIds, IEnumerable<int> messageTypeIds)
	{
		// Synchronous, unlike the other search methods, and takes no cancellation token; neither
		// id sequence is enumerated here, so a lazy sequence is evaluated inside LogSearch.
		return logSearchContext.RuntimeTrace_ResolveTransportContractCandidates(endpointIds, messageTypeIds);
	}
}
