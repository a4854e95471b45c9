/*
 * Exposes log search operations to the rest of the library by passing every call to a single
 * LogSearch context, with no caching, transaction or transformation added here. The flow search
 * methods take the same SearchParameters and an optional cancellation token, and return the
 * context's task as is, so awaiting and any cancellation happen in the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;

using FlowSearchCountValue = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchCount;
using FlowSearchCountGroupByValue = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchCountGroupBy;
using FlowSearchResultLazyGroupByValue = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultLazyGroupBy;
using FlowSearchResultServiceValue = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultService;

namespace Gallerel.Libraries.Core
{
	public class LogSearchManager : BaseManager
	{
		private readonly LogSearch logSearchContext;

		public LogSearchManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
		{
			// Built from the base class fields rather than the constructor parameters, so the
			// context uses whatever values the base constructor stored.
			this.logSearchContext = new LogSearch(_connectionString, _currentUser);
		}

		/// <summary>
		/// numberOfSearchFieldValues and the log database are handed to the context unchanged.
		/// </summary>
		public Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent FlowEvent(Guid eventId, Model.Config.LogDatabase logDatabase, int numberOfSearchFieldValues)
		{
			return this.logSearchContext.FlowEvent(eventId, logDatabase, numberOfSearchFieldValues);
		}

		public List<Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldValue> FlowSearchFieldValues(Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
		{
			return this.logSearchContext.FlowSearchFieldValues(queryParameters);
		}

		public int FlowSearchFieldValuesCount(Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
		{
			return this.logSearchContext.FlowSearchFieldValuesCount(queryParameters);
		}

		public System.Threading.Tasks.Task<List<Model.Api.v4.FlowSearchResult.FlowSearchResultEvent>> FlowSearchAsync(Model.Log.Search.SearchParameters searchParameters, CancellationToken cancellationToken = default)
		{
			// There is no async or await here: the context's task is returned directly, so an
			// exception thrown synchronously by the context reaches the caller at call time rather
			// than through the task.
			return this.logSearchContext.FlowSearchAsync(searchParameters, cancellationToken);
		}

		public System.Threading.Tasks.Task<FlowSearchCountValue> FlowSearchCountAsync(Model.Log.Search.SearchParameters searchParameters, CancellationToken cancellationToken = default)
		{
			return this.logSearchContext.FlowSearchCountAsync(searchParameters, cancellationToken);
		}

		public System.Threading.Tasks.Task<FlowSearchCountGroupByValue> FlowSearchCount_GroupByAsync(Model.Log.Search.SearchParameters searchParameters, CancellationToken cancellationToken = default)
		{
			return this.logSearchContext.FlowSearchCount_GroupByAsync(searchParameters, cancellationToken);
		}

		public System.Threading.Tasks.Task<List<FlowSearchResultLazyGroupByValue>> FlowSearch_LazyGroupByAsync(Model.Log.Search.SearchParameters searchParameters, CancellationToken cancellationToken = default)
		{
			return this.logSearchContext.FlowSearch_LazyGroupByAsync(searchParameters, cancellationToken);
		}

		public System.Threading.Tasks.Task<(FlowSearchCountGroupByValue counts, List<FlowSearchResultLazyGroupByValue> lazyGroups)> FlowSearch_LazyGroupByWithCountAsync(Model.Log.Search.SearchParameters searchParameters, CancellationToken cancellationToken = default)
		{
			// Returns counts and lazy groups together as a named tuple from one context call.
			return this.logSearchContext.FlowSearch_LazyGroupByWithCountAsync(searchParameters, cancellationToken);
		}

		public System.Threading.Tasks.Task<List<Model.Api.v4.FlowSearchResult.FlowSearchResultService>> FlowSearch_ServicesByTransportContractAsync(Model.Log.Search.SearchParameters searchParameters, List<int> serviceIds = null, CancellationToken cancellationToken = default)
		{
			// A null serviceIds, the default, is forwarded as null.
			return this.logSearchContext.FlowSearch_ServicesByTransportContractAsync(searchParameters, serviceIds, cancellationToken);
		}

		public List<Model.Config.RuntimeTraceTcCandidate> RuntimeTrace_ResolveTransportContractCandidates(IEnumerable<int> endpointIds, IEnumerable<int> messageTypeIds)
		{
			// Both id sequences are passed through unenumerated here.
			return this.logSearchContext.RuntimeTrace_ResolveTransportContractCandidates(endpointIds, messageTypeIds);
		}
	}
}
