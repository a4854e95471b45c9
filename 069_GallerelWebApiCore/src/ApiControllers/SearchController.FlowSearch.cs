/*
 * Answers an authenticated GET flow search against one log view and returns the hits as an API
 * collection. It first checks that the caller can use the view and parses the JSON criteria. It
 * then settles group-by fields, display columns, filter groups combined with the view's
 * restrictions, and the time range, and packs them into one SearchParameters object. One of three
 * paths then runs: services grouped by transport contract, a top-level grouped search whose items
 * carry drill-down links, or a count followed by a paged search. The result is wrapped with
 * pagination and optional count headers. A canceled request is answered with 499 and any other
 * exception with 500.
 */
using System.Text;
using System.Web;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// REST API controller for searching messages and events in log views.
/// </summary>
public partial class SearchController : ControllerBase {

	/// <summary>
	/// Performs a state-based flow search to find messages and events in a log view.
	/// </summary>
	/// <param name="logViewId">The log view identifier to search in.</param>
	/// <param name="searchJson">The JSON-encoded search criteria including filters, time range, and pagination.</param>
	/// <param name="getServicesByTransportContracts">Whether to group results by transport contracts.</param>
	/// <param name="serviceIds">Filter to specific service IDs (comma-separated).</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Returns a <see cref="ApiCollection"/> containing the search results as event items.</returns>
	/// <remarks>
	/// <para>Performs a server-side flow search in a Gallerel log view. The log view defines the log databases,
	/// searchable fields, and display columns. The search criteria are specified as a JSON-encoded
	/// <c>FlowSearchJson</c> object containing filter groups, time range, and pagination.</para>
	/// </remarks>
	/// <response code="200">Returns the search results as a collection of event items.</response>
	/// <response code="401">Unauthorized - Authentication failed or user lacks required access.</response>
	/// <response code="500">Internal server error - An unexpected error occurred during the search.</response>
	[HttpGet]
	[ActionName(nameof(FlowSearch))]
	[ProducesResponseType(typeof(FlowSearchResultEvent), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(FlowSearchResultGroupBy), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
	[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
	[Route("FlowSearch")]
	[Authorize(Policy = "Authenticated")]
	public async Task<ActionResult<ApiCollection>> FlowSearch(
        int logViewId,
        string searchJson,
		bool getServicesByTransportContracts = false,
		string? serviceIds = null,
		CancellationToken cancellationToken = default) {

		// Started before any work so that both the success debug log and the cancellation log
		// report the time of the whole request.
		System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

		try {

			// Headers stay null and the total stays 0 unless a search path finds results. The
			// transport-contract path never sets them, so its pagination total is always 0.
			Dictionary<string, string>? headers = null;
			long totalNumberOfItemsAvailable = 0;

			// Prefixes this request's log lines and is passed in SearchParameters, so every log
			// entry for one search shares the same id.
			Guid correlationId = SequentialGuid.NewSequentialGuid();
			_logger.LogDebug($"{correlationId} Start flow search in Log View: {logViewId}");

			// Placeholders only. Every path that reaches the log database selection assigns both
			// values, and every other path returns 400 first.
			DateTime fromUtc = DateTime.UtcNow;
			DateTime toUtc = DateTime.UtcNow;

			// The lookup returns a status code and message along with the view. When the view is
			// null, that status and message are passed to the client unchanged.
			var (logViewLookupStatusCode, logViewLookupMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

			if (logView == null) {
				return StatusCode(logViewLookupStatusCode, logViewLookupMessage);
			}

			// Deserialize search JSON
			var flowSearchJson = Jsons.TryDeserializeObject<Gallerel.Libraries.Model.Api.v4.FlowSearch.FlowSearchJson>(searchJson, "searchJson", out string? errorMessage, out var errors);
			// A non-null errorMessage marks a failed parse, and errors carries the individual
			// messages.
			if (errorMessage != null) {
				// The raw input is logged Base64-encoded, so whatever characters it holds appear
				// in the log as one unbroken token.
				_logger.LogWarning(Libraries.AspNetCore.Helpers.LogHelper.CleanString($"{correlationId} Flow search failed in Log View Id: {logViewId}, parameter searchJson is not a valid JSON: {errors.Select(e => e.Message).Aggregate((c, n) => c + "\r\n" + n)} \r\nIncoming searchJson:{Convert.ToBase64String(Encoding.UTF8.GetBytes(searchJson))}"));
				var messageResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, errorMessage, errors);
				return StatusCode((int)StatusCodes.Status400BadRequest, messageResult);
			}

			// Convert search parameters
			List<Libraries.Model.Log.Search.SearchGroupBy>? searchGroupByFields = null;
			List<SearchField> searchFieldsToDisplay = new();
			List<EventComment> eventCommentsToDisplay = new();

			// When the view locks its group-by, the client's GroupBy is replaced by the view's own
			// fields. Drill-down requests marked IsPartOfGroup skip this and keep the GroupBy they
			// were sent with.
			if (logView.LockGroupByFields && !flowSearchJson.IsPartOfGroup) {
				// Overwrite Group BY with defined fields in the Log View
				logView.GroupByFields = _displayFieldManager.GetLogViewGroupBy(logView.LogViewId!.Value);

				// The list is rebuilt from scratch. Display fields whose type is not search field,
				// event detail or event comment add nothing.
				flowSearchJson.GroupBy = new();

				foreach (var displayField in logView.GroupByFields) {
					if (displayField.DisplayFieldType == DisplayFieldType.SearchField) {
						flowSearchJson.GroupBy.Add(new Libraries.Model.Api.v4.FlowSearch.FlowSearchGroupBy() { Id = displayField.SearchField!.SearchFieldId!.Value, Type = FilterType.SearchField });
					} else if (displayField.DisplayFieldType == DisplayFieldType.EventDetail) {
						flowSearchJson.GroupBy.Add(new Libraries.Model.Api.v4.FlowSearch.FlowSearchGroupBy() { Id = displayField.EventDetail!.EventDetailId, Type = FilterType.EventDetail });
					} else if (displayField.DisplayFieldType == DisplayFieldType.EventComment) {
						flowSearchJson.GroupBy.Add(new Libraries.Model.Api.v4.FlowSearch.FlowSearchGroupBy() { Id = displayField.EventComment!.EventCommentId, Type = FilterType.EventComment });
					}
				}

				// The sort direction of the groups is taken from the view along with the fields.
				flowSearchJson.GroupSortByDescending = logView.GroupSortByDescending;
			}

			// Duplicates are judged by the (Id, Type) pair. For example,
			// [{5,SearchField},{5,SearchField},{5,EventDetail}] becomes two entries, and the
			// warning reports 1 duplicate.
			if (flowSearchJson.GroupBy != null && flowSearchJson.GroupBy.Count > 0) {
				var deduplicatedGroupBy = flowSearchJson.GroupBy
					.DistinctBy(g => new { g.Id, g.Type })
					.ToList();

				if (deduplicatedGroupBy.Count != flowSearchJson.GroupBy.Count) {
					_logger.LogWarning(
						"{CorrelationId} Deduplicated {DuplicateGroupByCount} duplicate group by field(s) in FlowSearch for Log View: {LogViewId}",
						correlationId,
						flowSearchJson.GroupBy.Count - deduplicatedGroupBy.Count,
						logViewId);

					// The list is only replaced when something was removed; otherwise the client's
					// list object stays as it was.
					flowSearchJson.GroupBy = deduplicatedGroupBy;
				}
			}

			// Each group-by entry becomes a SearchGroupBy whose data type is read from the field's
			// stored definition. Entries of any other FilterType are not added.
			if (flowSearchJson.GroupBy != null && flowSearchJson.GroupBy.Count > 0) {
				searchGroupByFields = new List<Libraries.Model.Log.Search.SearchGroupBy>();
				foreach (var item in flowSearchJson.GroupBy) {
					if (item.Type == FilterType.SearchField) {
						var searchField = _searchFieldManager.GetById(item.Id);
						searchGroupByFields.Add(new Libraries.Model.Log.Search.SearchGroupBy() { Id = searchField.SearchFieldId!.Value, DataType = searchField.GetKnownSearchFieldDataType(), Type = FilterType.SearchField });

						// In None column mode each search-field group-by assigns a fresh
						// one-element list. With two such entries, only the second one is held at
						// this point.
						if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.None)
							searchFieldsToDisplay = new List<SearchField> { searchField };
					} else if (item.Type == FilterType.EventDetail) {
						var eventDetail = _eventDetailManager.GetById(item.Id);
						searchGroupByFields.Add(new Libraries.Model.Log.Search.SearchGroupBy() { Id = eventDetail.EventDetailId, DataType = eventDetail.GetKnownSearchFieldDataType(), Type = FilterType.EventDetail });
					} else if (item.Type == FilterType.EventComment) {
						var eventComment = _eventCommentManager.GetById(item.Id);
						searchGroupByFields.Add(new Libraries.Model.Log.Search.SearchGroupBy() { Id = eventComment.EventCommentId, DataType = eventComment.GetKnownSearchFieldDataType(), Type = FilterType.EventComment });

						// Same rule as for search fields: each event-comment group-by replaces the
						// list rather than adding to it.
						if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.None)
							eventCommentsToDisplay = new List<EventComment> { eventComment };
					}
				}
			}

			// Fetch the log view's restrictions (SearchFields where RestrictionType = Restriction)
			// and post-group filters (IsPostGroup = true) directly from the database,
			// because the service cache may not have them populated.
			var allFilterGroups = _filterGroupManager.GetByLogViewId(logView.LogViewId!.Value);
			// The groups are split three ways by RestrictionType and IsPostGroup. A group that is
			// a Restriction and also post-group lands in none of the three lists.
			logView.SearchFields = allFilterGroups.Where(fg => fg.RestrictionType == RestrictionType.SearchField && !fg.IsPostGroup).ToList();
			logView.Restrictions = allFilterGroups.Where(fg => fg.RestrictionType == RestrictionType.Restriction && !fg.IsPostGroup).ToList();
			logView.PostGroupFilterGroups = allFilterGroups.Where(fg => fg.RestrictionType == RestrictionType.SearchField && fg.IsPostGroup).ToList();

			// Becomes the Columns of the search. Each of the three column modes below fills it
			// differently.
			List<DisplayField> displayFields = new();

			// Off mode uses the view's own display fields. Their search fields and event comments
			// are appended to the display lists, which the group-by step only fills in None mode.
			if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Off) {
				List<DisplayField> fields = _displayFieldManager.GetByMessageViewId(logViewId);
				displayFields = fields;

				var searchFields = fields.Where(df => df.DisplayFieldType == DisplayFieldType.SearchField).Select(df => df.SearchField!).ToList();
				foreach (var searchField in searchFields)
					searchFieldsToDisplay.Add(searchField);

				var eventCommentFields = fields.Where(df => df.DisplayFieldType == DisplayFieldType.EventComment).Select(df => df.EventComment!).ToList();
				foreach (var eventComment in eventCommentFields)
					eventCommentsToDisplay.Add(eventComment);
			} else if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.UseSelection) {
				// UseSelection mode loads the view's stored column configuration and then that
				// configuration's fields. The configuration and its id are dereferenced without a
				// null check.
				logView.CustomizedColumnsDisplayFieldConfiguration = _displayFieldConfigurationManager.GetByMessageViewId(logViewId);

				List<DisplayField> fields = _displayFieldManager.GetByDisplayFieldConfigurationId(logView.CustomizedColumnsDisplayFieldConfiguration!.DisplayFieldConfigurationId!.Value);
				displayFields = fields;

				var searchFields = fields.Where(df => df.DisplayFieldType == DisplayFieldType.SearchField).Select(df => df.SearchField!).ToList();
				foreach (var searchField in searchFields)
					searchFieldsToDisplay.Add(searchField);

				var eventCommentFields = fields.Where(df => df.DisplayFieldType == DisplayFieldType.EventComment).Select(df => df.EventComment!).ToList();
				foreach (var eventComment in eventCommentFields)
					eventCommentsToDisplay.Add(eventComment);
			} else if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.None) {
				// None mode takes the default columns and then adds every field referenced by a
				// filter to the display lists, so values of filtered fields come back with the
				// results.
				List<Filter> filters = new();
				List<Libraries.Model.Api.v4.FlowSearch.FlowSearchFilter> flowSearchFilters;
				displayFields = WebAPICore.Helpers.Other.GetDefaultColumnsForLogView(logView, flowSearchJson!, _displayFieldManager, _mathematicalOperatorsManager, _filterGroupManager, _displayFieldConfigurationManager);

				// Filters with no value are valid for operators like Empty / Not Empty.
				if (logView.IsSystemProperty) {
					var noValueMathematicalOperators = _mathematicalOperatorsManager
						.GetAll()
						.Where(mo => mo.DisplayName == "Empty" || mo.DisplayName == "Not Empty")
						.ToList();
					flowSearchFilters = FilterRecursive(flowSearchJson!.FilterGroups)
						.Where(f => !string.IsNullOrWhiteSpace(f.Value)
							|| noValueMathematicalOperators.Any(mo => mo.MathematicalOperatorId == f.MathematicalOperatorId)).ToList();
				} else {
					// Otherwise all request filters are kept, and the view's search-field groups
					// and post-group groups also contribute their filters.
					flowSearchFilters = FilterRecursive(flowSearchJson!.FilterGroups).ToList();
					filters = FilterRecursive(logView.SearchFields);

					var postGroupFilters = FilterRecursive(logView.PostGroupFilterGroups);
					filters.AddRange(postGroupFilters);
				}

				// A field already in the display list is not added twice. The event comment is
				// checked only when the search-field branch does not apply.
				foreach (Filter item in filters) {
					if (item.SearchFieldId.HasValue && !searchFieldsToDisplay.Any(c => c.SearchFieldId == item.SearchFieldId.Value)) {
						searchFieldsToDisplay.Add(_searchFieldManager.GetById(item.SearchFieldId.Value));
					} else if (item.EventCommentId.HasValue && !eventCommentsToDisplay.Any(c => c.EventCommentId == item.EventCommentId.Value)) {
						eventCommentsToDisplay.Add(_eventCommentManager.GetById(item.EventCommentId.Value));
					}
				}

				// Request filters are matched by their Type. Event-detail filters add nothing to
				// either list.
				foreach (var filterItem in flowSearchFilters) {
					if (filterItem.Type == FilterType.SearchField && !searchFieldsToDisplay.Any(c => c.SearchFieldId == filterItem.Id)) {
						searchFieldsToDisplay.Add(_searchFieldManager.GetById(filterItem.Id));
					} else if (filterItem.Type == FilterType.EventComment && !eventCommentsToDisplay.Any(c => c.EventCommentId == filterItem.Id)) {
						eventCommentsToDisplay.Add(_eventCommentManager.GetById(filterItem.Id));
					}
				}
			}

			// Convert to Log View Filters
			List<FilterGroup> filterGroups;

			// With restrictions present, the view's restrictions and the request's filter groups
			// are nested under one AND group, so a result must satisfy both.
			if (logView.Restrictions != null && logView.Restrictions.Count > 0) {
				UpdateType(logView.Restrictions);

				filterGroups = new List<FilterGroup>() { // AND
						new FilterGroup() {
							LogicalOperatorId = 1,
							FilterGroups = new List<FilterGroup>() {
								new FilterGroup() {
									LogicalOperatorId = 1,
									FilterGroups = logView.Restrictions,
									DisplayOrder = 0
								},
								new FilterGroup() {
									LogicalOperatorId = 1, // AND
									FilterGroups = ConvertToFilterGroups(flowSearchJson.FilterGroups),
									DisplayOrder = 1
								}
							},
							DisplayOrder = 1
						}
					};
			} else {
				// Without restrictions, the request's filter groups are used alone.
				filterGroups = ConvertToFilterGroups(flowSearchJson.FilterGroups);
			}

			if (logView.TimeIntervalConfig != null) {
				// The intervals are reloaded by config id, so the interval lookup below searches
				// the full stored set.
				logView.TimeIntervalConfig.TimeIntervals = _timeIntervalConfigManager.GetById(logView.TimeIntervalConfig.TimeIntervalConfigId!.Value).TimeIntervals;
			}

			// Explicit From and To are required when the view has no interval config, or when it
			// allows detailed search and no interval was chosen. Equal bounds pass, but From 10:00
			// with To 09:00 returns 400.
			if (logView.TimeIntervalConfig == null || (logView.TimeIntervalConfig.AllowDetailedTimeSearch && flowSearchJson.TimeIntervalId == null)) {
				if (flowSearchJson.From == null) {
					var errorResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "Bad Request. From date not specified!");
					return BadRequest(errorResult);
				} else if (flowSearchJson.To == null) {
					var errorResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "Bad Request. To date not specified!");
					return BadRequest(errorResult);
				}

				// UtcDateTime removes the offset. For example, 12:00 at +02:00 becomes 10:00 UTC.
				fromUtc = flowSearchJson.From.Value.UtcDateTime;
				toUtc = flowSearchJson.To.Value.UtcDateTime;

				if (toUtc < fromUtc) {
					var errorResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "Bad Request. The to date cannot be lower than the from date!");
					return BadRequest(errorResult);
				}
			} else if (flowSearchJson.TimeIntervalId != null && flowSearchJson.TimeIntervalId > 0) {
				var timeInterval = logView.TimeIntervalConfig!.TimeIntervals!.FirstOrDefault(ti => ti.TimeIntervalId!.Value == flowSearchJson.TimeIntervalId!.Value);

				if (timeInterval == null) {
					var errorResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "Bad Request. The time interval is not in use for this log view!");
					return BadRequest(errorResult);
				}

				toUtc = DateTime.UtcNow;
				fromUtc = GetFromDateTimeInterval(timeInterval, toUtc);

			} else {
				var errorResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "Bad Request. Missing time interval");
				return BadRequest(errorResult);
			}

			// Select Log Databases in interval
			var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(fromUtc, toUtc, true).ToList();

			// Post-group criteria are converted separately from the main filter groups and travel
			// in their own field.
			var postGroupFilterGroups = ConvertToFilterGroups(flowSearchJson.PostGroupFilterGroups, true);

			var searchParameters = new SearchParameters() {
				CorrelationId = correlationId,
				From = fromUtc,
				To = toUtc,
				LogDatabases = logDatabases,
				GroupBy = searchGroupByFields,
				SearchFieldsToDisplay = searchFieldsToDisplay,
				EventCommentsToDisplay = eventCommentsToDisplay,
				Columns = displayFields,
				DisplayGroupSummary = flowSearchJson.DisplayGroupSummary,
				NumberOfItems = flowSearchJson.NumberOfItems,
				Page = flowSearchJson.Page,
				FilterGroups = filterGroups,
				PostGroupFilterGroups = postGroupFilterGroups,
				OnlyServiceIdsByTransportContract = flowSearchJson.OnlyServiceIdsByTransportContract,
				NumberOfSearchFieldValues = flowSearchJson.NumberOfSearchFieldValues,
				GroupCountFilter = new Libraries.Model.Log.Search.SearchGroupCountFilter() {
					From = flowSearchJson.GroupCountFilter.From,
					To = flowSearchJson.GroupCountFilter.To
				},
				GroupHeaderLastEvent = flowSearchJson.GroupHeaderLastEvent,
				OrderBy = new List<SearchOrderBy>() { new SearchOrderBy() {
					Id = 1, // Flow/ActivityId
					Type = FilterType.EventDetail, 
					Sort = SearchSort.Descending
				} }
			};

			// A drill-down inside a group lists its events oldest first, unless the request asks
			// for descending group sorting. Top-level and ungrouped searches keep the descending
			// default.
			if (searchParameters.GroupBy != null && searchParameters.GroupBy.Count() > 0 && flowSearchJson.IsPartOfGroup && !flowSearchJson.GroupSortByDescending) {
				// If searching in a group, use ascending order
				searchParameters.OrderBy[0].Sort = SearchSort.Ascending;
			}

			// Stays false only when a DataSource lookup fails. The response is then 200 with an
			// empty collection, and only a warning is logged.
			bool searchIsValid = false;

			if (flowSearchJson.DataSource != null) {

				// The four lookups are separate statements rather than one short-circuit
				// condition, so all four run and the warning can report each result.
				bool msgTypesExists = TryGetMessageTypesForSearch(flowSearchJson, logView,
					out List<MessageType> messageTypes);

				bool epExists = TryGetEndPointsForSearch(flowSearchJson, logView,
					out List<EndPoint> endpoints);

				bool agentsExists = TryGetLogAgentsForSearch(flowSearchJson, logView,
					out List<LogAgent> agents);

				bool tcExists = TryGetTransportContractsForSearch(flowSearchJson, logView,
					out List<TransportContract> contracts);


				if (msgTypesExists && epExists && agentsExists && tcExists) {
					searchIsValid = true;
					searchParameters.MessageTypes = messageTypes;
					searchParameters.EndPoints = endpoints;
					searchParameters.LogAgents = agents;
					searchParameters.TransportContracts = contracts;
				} else {
					_logger.LogWarning(Libraries.AspNetCore.Helpers.LogHelper.CleanString($"Invalid API flowSearch.DataSource, please review the Log View configuration and the Non-Events Monitoring, you may need to update the search URI. LogViewId: {logViewId}, " +
						$"msgTypesExists: {msgTypesExists}, " +
						$"epExists: {epExists}, " +
						$"agentsExists: {agentsExists}, " +
						$"tcExists: {tcExists}, " +
						$"searchJson: '{searchJson}'"));
				}
			} else {
				// Without a DataSource the search is not narrowed by message types, endpoints,
				// agents or contracts; empty lists are passed.
				searchIsValid = true;
				searchParameters.MessageTypes = new List<MessageType>();
				searchParameters.EndPoints = new List<EndPoint>();
				searchParameters.LogAgents = new List<LogAgent>();
				searchParameters.TransportContracts = new List<TransportContract>();
			}


			// Starts empty, and exactly one of the three paths below adds items.
			var collection = new Collection() {
				Items = new List<Item>()
			};

			if (searchIsValid) {
				// The same four dictionaries are passed to every
				// PopulateRepositoryAndArtifactRename call of this request, so whatever is stored
				// in them is reused across items.
				Dictionary<string, List<TransportContract>> transportContracts = new();
				Dictionary<int, EndPoint> endPoints = new();
				Dictionary<int, MessageType> messageTypes = new();
				Dictionary<long, LogAgent> logAgentSources = new();

				// The paths are tried in order: services by transport contract first, then a
				// top-level grouped search, otherwise a count followed by a paged search.
				if (getServicesByTransportContracts) {
					// Get services by transport contract
					List<int> serviceIdList = WebAPICore.Helpers.Other.GetIntListFromString(serviceIds);

					var flowSearchResult = await _logSearchManager.FlowSearch_ServicesByTransportContractAsync(searchParameters, serviceIdList, cancellationToken);

					// Convert to Items
					collection.Items = flowSearchResult.Select(i => {
						// Each result is exposed as an anonymous object. Its three single events
						// are cast to FlowSearchResultEvent and populated, as is every event in
						// its Events list.
						var itemGroupBy = new {
							i.Service, i.TransportContract, Event = (FlowSearchResultEvent)i.Event, OldestEvent = (FlowSearchResultEvent)i.OldestEvent, NewestEvent = (FlowSearchResultEvent)i.NewestEvent, i.TotalNumberOfEvents, i.Events
						};
						PopulateRepositoryAndArtifactRename(logView, itemGroupBy.Event, transportContracts, endPoints, messageTypes, logAgentSources);
						PopulateRepositoryAndArtifactRename(logView, itemGroupBy.OldestEvent, transportContracts, endPoints, messageTypes, logAgentSources);
						PopulateRepositoryAndArtifactRename(logView, itemGroupBy.NewestEvent, transportContracts, endPoints, messageTypes, logAgentSources);
						foreach (var e in i.Events) {
							PopulateRepositoryAndArtifactRename(logView, e, transportContracts, endPoints, messageTypes, logAgentSources);
						}
						return new Item() {
							Data = itemGroupBy
						};
					}).ToList();

				} else if (searchParameters.GroupBy != null && !flowSearchJson.IsPartOfGroup) {
					// Search with group
					var (countParent2, groups2) = await _logSearchManager.FlowSearch_LazyGroupByWithCountAsync(searchParameters, cancellationToken);

					if (countParent2.TotalNumberOfGroupsAvailable > 0) {
						// Pagination counts groups here, while the X-Total-Number-Of-Events header
						// counts events across all groups.
						totalNumberOfItemsAvailable = countParent2.TotalNumberOfGroupsAvailable;
						headers = new() { { "X-Total-Number-Of-Events", countParent2.TotalNumberOfItemsAvailable.ToString() }, { "X-Max-Number-Of-Events-Per-Group", countParent2.MaxNumberOfItemsPerGroup.ToString() }, { "X-Min-Number-Of-Events-Per-Group", countParent2.MinNumberOfItemsPerGroup.ToString() } };

						// A NumberOfItems of 0 returns only counts and headers, without items; the
						// count path below follows the same rule.
						if (searchParameters.NumberOfItems > 0) {
							// Serialized once so that each group deserializes its own copy, and
							// edits made for one group cannot leak into the next.
							string searchJsonIn = JsonConvert.SerializeObject(flowSearchJson);

							foreach (var item in groups2) {
								// A cancellation here is caught by the first handler below and
								// answered with 499.
								cancellationToken.ThrowIfCancellationRequested();

								Item itemCollection = new() {
									Data = item
								};

								var flowSearchChildJson = JsonConvert.DeserializeObject<Libraries.Model.Api.v4.FlowSearch.FlowSearchJson>(searchJsonIn);

								// Add to the search JSON
								var newFilterGroups = new List<Libraries.Model.Api.v4.FlowSearch.FlowSearchFilterGroup>();

								List<Libraries.Model.Api.v4.FlowSearch.FlowSearchFilter> filters = new List<Libraries.Model.Api.v4.FlowSearch.FlowSearchFilter>();

								int order = 0;
								// The group-by entry at position order pairs with
								// item.Values[order]. With GroupBy [Service, Status] and Values
								// ["A","OK"], this yields Service = A AND Status = OK.
								foreach (var groupByItem in flowSearchJson.GroupBy!) {

									int mathematicalOperatorId;
									// Event details and event comments look up the "=" operator
									// for their data type among all operators. Search fields take
									// "=" from their own operator list. Single throws when there
									// is no match or more than one, which ends in 500.
									if (groupByItem.Type == FilterType.EventDetail) {
										// EventDetail fields do not have SearchField metadata
										var eventDetail = _eventDetailManager.GetById(groupByItem.Id);
										var dataType = eventDetail.GetKnownSearchFieldDataType();
										var mathematicalOperators = _mathematicalOperatorsManager.GetAll();
										mathematicalOperatorId = mathematicalOperators.Single(mo => mo.SearchFieldDataTypeId == (int)dataType && mo.DisplayName == "=").MathematicalOperatorId;
									} else if (groupByItem.Type == FilterType.EventComment) {
										// EventComment fields do not have SearchField metadata
										var eventComment = _eventCommentManager.GetById(groupByItem.Id);
										var dataType = eventComment.GetKnownSearchFieldDataType();
										var mathematicalOperators = _mathematicalOperatorsManager.GetAll();
										mathematicalOperatorId = mathematicalOperators.Single(mo => mo.SearchFieldDataTypeId == (int)dataType && mo.DisplayName == "=").MathematicalOperatorId;
									} else {
										var searchField = _searchFieldManager.GetById(groupByItem.Id);
										mathematicalOperatorId = searchField.MathematicalOperators.Single(mo => mo.DisplayName == "=").MathematicalOperatorId;
									}

									// Add filter based on the group by values
									filters.Add(new Libraries.Model.Api.v4.FlowSearch.FlowSearchFilter() {
										Order = order,
										Value = item.Values[order],
										MathematicalOperatorId = mathematicalOperatorId,
										Operator = Libraries.Model.Api.v4.FlowSearch.FlowSearchLogicalOperator.And,
										Type = groupByItem.Type,
										Id = groupByItem.Id,
									});

									order++;
								}

								// Just add the existing filter
								newFilterGroups.Add(new Libraries.Model.Api.v4.FlowSearch.FlowSearchFilterGroup() {
									Order = 1,
									Operator = Libraries.Model.Api.v4.FlowSearch.FlowSearchLogicalOperator.And,
									Filters = filters,
									FilterGroups = flowSearchChildJson!.FilterGroups
								});

								// The first of the client's original groups has its operator set
								// to And, whatever the request sent.
								if (flowSearchChildJson!.FilterGroups.Count > 0) {
									flowSearchChildJson!.FilterGroups!.First().Operator = Libraries.Model.Api.v4.FlowSearch.FlowSearchLogicalOperator.And;
								}

								flowSearchChildJson!.FilterGroups = newFilterGroups;
								// This flag makes the child request skip both the locked group-by
								// overwrite and the grouped path. It therefore runs as a
								// count-and-page search inside the group.
								flowSearchChildJson.IsPartOfGroup = true;

								// The child range is narrowed to the group's first and last log
								// time. These local values become UTC again when the child request
								// reads From and To.
								flowSearchChildJson.From = item.FirstLogDateTime.ToLocalTime();
								flowSearchChildJson.To = item.LastLogDateTime.ToLocalTime();
								// Each drill-down link opens the first page with 50 events,
								// whatever paging the parent used.
								flowSearchChildJson.Page = 1;
								flowSearchChildJson.NumberOfItems = 50;

								string flowSearchChildJsonString = JsonConvert.SerializeObject(flowSearchChildJson);

								// Only logViewId and the URL-encoded child JSON go into the link.
								// getServicesByTransportContracts and serviceIds are not carried
								// over.
								string queryChild = $"{HttpContext.GetBaseRequestUri()}Search/FlowSearch?logViewId={logViewId}&searchJson={HttpUtility.UrlEncode(flowSearchChildJsonString)}";


								// If the URI cannot be built, the group is still returned, only
								// without a next link.
								if (Uri.TryCreate(queryChild, UriKind.RelativeOrAbsolute, out Uri? baseUri)) {
									itemCollection.Links = new List<Link>{
										new Link{
											Name = "next",
											Href = baseUri,
											Rel = "events"
										}
									};
								}

								collection.Items.Add(itemCollection);
							}
						}
					}
				} else {
					// SearchCount
					var searchCount = await _logSearchManager.FlowSearchCountAsync(searchParameters, cancellationToken);

					if (searchCount.SearchCountInLogDatabases.Count > 0) {
						totalNumberOfItemsAvailable = searchCount.TotalNumberOfItemsAvailable;
						headers = new() { { "X-Total-Number-Of-Events", searchCount.TotalNumberOfItemsAvailable.ToString() } };

						if (searchParameters.NumberOfItems > 0) {
							// Crop search destinations
							searchParameters.LogDatabases = logDatabases.Where(db => searchCount.SearchCountInLogDatabases.Any(c => c.TotalNumberOfItemsAvailable > 0 && c.LogDatabaseId == db.LogDatabaseId!.Value)).ToList();

							var searchResult = await _logSearchManager.FlowSearchAsync(searchParameters, cancellationToken);

							foreach (var item in searchResult) {
								PopulateRepositoryAndArtifactRename(logView, item, transportContracts, endPoints, messageTypes, logAgentSources);
								collection.Items.Add(new Item() { Data = item });
							}

							// Runs once after every item is populated, on the transportContracts
							// dictionary that the items share.
							WebAPICore.Helper.LogEventHelper.Repository_CleanServiceAndContractInTransportContracts(transportContracts);
						}
					}
				}
			}

			_logger.LogDebug("{CorrelationId} Ended flow search in Log View Id: {LogViewId} [Total time used: {ElapsedMilliseconds} ms]", correlationId, logViewId, stopwatch.ElapsedMilliseconds);

			collection.Href = HttpContext.GetBaseRequestUri();
			// Page and size echo the request. The total is the group count, the event count, or 0,
			// depending on the path taken.
			collection.Pagination = new Pagination {
				Page = flowSearchJson.Page,
				NumberOfItems = flowSearchJson.NumberOfItems,
				TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable
			};

			// Headers may be null here when no path set them.
			var result = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);

			return Ok(result);
		} catch (Exception) when (cancellationToken.IsCancellationRequested) {
			_logger.LogInformation("Flow search in Log View {LogViewId} was canceled by the caller after {ElapsedMilliseconds} ms", logViewId, stopwatch.ElapsedMilliseconds);
			return StatusCode(499);
		} catch (Exception ex) {
			// The client gets a generic message, while the exception and request URI go only to
			// the error log.
			var result = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status500InternalServerError, "There is a problem to perform the search operation. Please review the diagnostics file for additional information.");
			_logger.LogError(ex, "Uri: '{SearchController_FlowSearch_RequestUri}', {SearchController_FlowSearch_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());
			return StatusCode((int)StatusCodes.Status500InternalServerError, result);
		}
	}
}
