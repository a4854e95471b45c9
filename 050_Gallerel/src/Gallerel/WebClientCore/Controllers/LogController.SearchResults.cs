/*
 * Builds the view model for one Log View search, using the web API, and resolves how an event's
 * message is encoded. GetSearchResultForLogViewAsync fetches the search result, the log view and
 * its display fields at the same time. It then checks permission and picks the columns and
 * group-by fields. It reads the one response in one of three shapes: services by transport
 * contract, lazily grouped results, or a flat event list. It also builds copyable page and API
 * links that repeat only non-default flags. GetMessageEncodingResolutionAsync returns null, rather
 * than failing, when the event, its message id or the permission is missing, or when the API call
 * throws.
 */
namespace Gallerel.WebClientCore.Controllers;

using System.Security.Claims;
using Flurl;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Exceptions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models;

/// <summary>
/// Displays searches results for Log Views.
/// </summary>
public partial class LogController : Controller
{
    /// <summary>
    /// Get Search Result, dynamic columns for Message View.
    /// </summary>
    /// <param name="logViewId">Log View ID.</param>
    /// <param name="searchJson">Search Filter in Json Format.</param>
    /// <param name="getServicesByTransportContracts">Get Services By Transport Contracts?</param>
    /// <param name="serviceIds">Services Ids.</param>
    /// <param name="cancellationToken">A token allowing processing to be cancelled.</param>
    /// <returns><see cref="FlowSearchResultViewModel"/>.</returns>
    private async Task<FlowSearchResultViewModel> GetSearchResultForLogViewAsync(int logViewId, string searchJson, bool getServicesByTransportContracts = false, string serviceIds = null, CancellationToken cancellationToken = default)
    {
        // The search JSON is URL-encoded so its quotes, braces and ampersands travel as a single
        // query value; serviceIds is appended as given.
        var relativeUrl = $"api/Search/FlowSearch?logViewId={logViewId}&searchJson={(global::System.Net.WebUtility.UrlEncode(searchJson))}";

        if (getServicesByTransportContracts)
        {
            relativeUrl += "&getServicesByTransportContracts=true";
        }

        if (serviceIds != null)
        {
            relativeUrl += $"&serviceIds={serviceIds}";
        }

        // The same JSON is also parsed here, because its group flags decide both the copy link and
        // which shape the response is read as; a malformed string throws before any request
        // starts.
        var searchData = JsonConvert.DeserializeObject<FlowSearchJson>(searchJson);

        // Start all API requests concurrently
        var searchResultTask = this._getDataService.GetDataAndHeadersAsync(relativeUrl, cancellationToken);
        var logViewTask = this._getDataService.GetDataInApiCollection($"api/LogViews/{logViewId}?allDisplayFields=true", _jsonSerializerSettings, cancellationToken: cancellationToken);
        var displayFieldTask = this._getDataService.GetDataInApiCollection($"api/LogViews/{logViewId}/Fields?includeAll=true", _jsonSerializerSettings, cancellationToken: cancellationToken);

        // Await all API requests in parallel
        await Task.WhenAll(logViewTask, searchResultTask, displayFieldTask);

        // Result is read only after Task.WhenAll has finished every task, so these reads do not
        // block; a faulted request has already rethrown at the await.
        var logView = logViewTask.Result.ToObject<Libraries.Model.Config.LogView>();

        // The check runs after all three requests have completed, and returning null tells the
        // caller access was denied rather than that nothing matched.
        if (!logView.IsPermitted(Libraries.Model.Config.Permissions.PermissionObjectTypes.LogViews))
        {
            // User doesn't have permission, denied
            return null;
        }

        var displayFields = displayFieldTask.Result.ToObject<List<DisplayField>>();

        // Copy URL
        var copyUrlAdditionalData = string.Empty;

        // The request's setting is the default; a locked view with group-by fields overrides it
        // for top-level searches.
        var groupHeaderLastEvent = searchData.GroupHeaderLastEvent;

        // If the Log View is locked Group By Fields, do not use the setting in the Search Result.
        if (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0 && !searchData.IsPartOfGroup)
        {
            // Requests drilling into a group keep the caller's setting, because the IsPartOfGroup
            // test excludes them from the locked value.
            groupHeaderLastEvent = logView.GroupHeaderLastEvent;
        }

        // Only values that differ from the default are written into the copy link: with
        // groupHeaderLastEvent false and groupSortByDescending true, the suffix is just
        // &groupHeaderLastEvent=false.
        if (!groupHeaderLastEvent)
        {
            copyUrlAdditionalData += "&groupHeaderLastEvent=false";
        }

        if (!searchData.GroupSortByDescending)
        {
            copyUrlAdditionalData += "&groupSortByDescending=false";
        }

        // The service flags are repeated so the copied page link reproduces the same result shape
        // as the API call.
        if (getServicesByTransportContracts)
        {
            copyUrlAdditionalData += "&getServicesByTransportContracts=true";
        }

        if (serviceIds != null)
        {
            copyUrlAdditionalData += $"&serviceIds={serviceIds}";
        }

        // CopyApiUrl reuses relativeUrl with its service parameters, while CopyUrl targets the
        // Log/LogView page route with the search JSON re-encoded plus the collected suffix.
        var viewModel = new FlowSearchResultViewModel()
        {
            LogView = logView,
            ActiveSearchFields = new List<SearchFieldConfiguration>(),
            CopyApiUrl = $"{this.GetWebApiBaseUrl()}{relativeUrl}",
            CopyUrl = $"{this.HttpContext.GetBaseRequestUri()}Log/LogView/{logViewId}?searchJson={(global::System.Net.WebUtility.UrlEncode(searchJson))}{copyUrlAdditionalData}",
            DisplayGroupSummary = searchData.DisplayGroupSummary,
            GroupCountFilter = searchData.GroupCountFilter,
            GroupHeaderLastEvent = groupHeaderLastEvent,
        };

        // Standard takes the view's own customized columns and Specific takes the display field
        // configuration's columns, both sorted by Order; any other setting asks the API for
        // default columns for this search.
        if (logView.ShowCustomizedColumns == Libraries.Model.Config.CustomizedColumsConfigurationType.Standard)
        {
            viewModel.Columns = logView.CustomizedColumns.OrderBy(cc => cc.Order).ToList();
        }
        else if (logView.ShowCustomizedColumns == Libraries.Model.Config.CustomizedColumsConfigurationType.Specific)
        {
            viewModel.Columns = logView.CustomizedColumnsDisplayFieldConfiguration.DisplayFields.OrderBy(cc => cc.Order).ToList();
        }
        else
        {
            // This extra request is made only in this branch and only after the permission check;
            // unlike the earlier calls it passes no serializer settings.
            var defaultColumnsTask = this._getDataService.GetDataInApiCollection($"api/LogViews/{logViewId}/DefaultColumns?flowSearchJson={(global::System.Net.WebUtility.UrlEncode(searchJson))}", cancellationToken: cancellationToken);

            // All other LogView Types get Default/Default Columns.
            var columns = await defaultColumnsTask;

            viewModel.Columns = columns.ToObject<List<DisplayField>>();
        }

        // Each branch that reads the response fills this through its out parameter, and the last
        // one to run sets NumberOfSearchResults.
        Pagination searchResultCount = default;

        // Service results are a flat list, yet both group flags are set true so the view renders
        // them in its lazy group-by form; TotalEventsCount equals Count because every item is
        // shown.
        if (getServicesByTransportContracts)
        {
            // Get Service Search Result by Transport Contracts. Flat list of Services
            var searchResults = searchResultTask.Result.ApiCollection.ToObject<List<FlowSearchResultService>>(out searchResultCount);

            viewModel.SearchResultService = searchResults;
            viewModel.IsSearchResultGroupBy = true;
            viewModel.IsSearchResultLazyGroupBy = true;
            viewModel.Count = searchResults.Count;

            // All events are always shown in the Search Result when getting Services by Transport Contracts.
            viewModel.TotalEventsCount = searchResults.Count;

            SetStatistics(searchResultTask, viewModel, searchResultCount);
        }
        else if (!searchData.IsPartOfGroup)
        {
            // No Group by or a Lazy Group By request
            if ((searchData.GroupBy != null && searchData.GroupBy.Count > 0) || (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0))
            {
                // The outer test admits either a requested group-by or a locked view; this test
                // picks the locked fields first, so a locked view ignores the requested GroupBy
                // list.
                if (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0 && !searchData.IsPartOfGroup)
                {
                    // Use LogView Group By Fields instead of search result (one off thing).
                    viewModel.GroupByField = new List<DisplayField>();

                    // Each locked field is matched to the fetched display fields by type and id,
                    // and fields of other types are skipped; FirstOrDefault adds null when no
                    // display field matches.
                    foreach (var groupByField in logView.GroupByFields)
                    {
                        if (groupByField.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.Event)
                        {
                            viewModel.GroupByField.Add(displayFields.FirstOrDefault(df => df.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.Event && df.EventDetail.EventDetailId == groupByField.EventDetail.EventDetailId));
                        }
                        else if (groupByField.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.SearchField)
                        {
                            viewModel.GroupByField.Add(displayFields.FirstOrDefault(df => df.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.SearchField && df.SearchField.SearchFieldId == groupByField.SearchField.SearchFieldId));
                        }
                        else if (groupByField.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.Comment)
                        {
                            viewModel.GroupByField.Add(displayFields.FirstOrDefault(df => df.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.Comment && df.EventComment.EventCommentId == groupByField.EventComment.EventCommentId));
                        }
                    }
                }
                else if (searchData.GroupBy.Count > 0)
                {
                    viewModel.GroupByField = new List<DisplayField>();

                    foreach (var groupBy in searchData.GroupBy)
                    {
                        // Requested ids are resolved against the display fields by filter type;
                        // unmatched ids are logged and skipped and other types are ignored, so
                        // GroupByField can end up shorter than GroupBy.
                        switch (groupBy.Type)
                        {
                            case Libraries.Model.Config.FilterType.Event:
                                var eventDetailGroupByField = displayFields.FirstOrDefault(df => df.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.Event && df.EventDetail.EventDetailId == groupBy.Id);

                                if (eventDetailGroupByField != null)
                                {
                                    viewModel.GroupByField.Add(eventDetailGroupByField);
                                }
                                else
                                {
                                    this._logger.LogError("Could not find Event Detail Id: {groupById} to group by", groupBy.Id);
                                }

                                break;
                            case Libraries.Model.Config.FilterType.SearchField:
                                var searchFieldGroupByField = displayFields.FirstOrDefault(df => df.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.SearchField && df.SearchField.SearchFieldId == groupBy.Id);

                                if (searchFieldGroupByField != null)
                                {
                                    viewModel.GroupByField.Add(searchFieldGroupByField);
                                }
                                else
                                {
                                    this._logger.LogError("Could not find Search Field Id: {groupById} to group by", groupBy.Id);
                                }

                                break;
                            case Libraries.Model.Config.FilterType.Comment:
                                var eventCommentGroupByField = displayFields.FirstOrDefault(df => df.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.Comment && df.EventComment.EventCommentId == groupBy.Id);

                                if (eventCommentGroupByField != null)
                                {
                                    viewModel.GroupByField.Add(eventCommentGroupByField);
                                }
                                else
                                {
                                    this._logger.LogError("Could not find Event Comment Id: {groupById} to group by", groupBy.Id);
                                }

                                break;
                            default:
                                break;
                        }
                    }
                }

                // Group By
                var searchResults = searchResultTask.Result.ApiCollection.ToObject<List<FlowSearchResultLazyGroupBy>>(out searchResultCount);

                viewModel.SearchResultLazyGroupBy = searchResults;
                viewModel.IsSearchResultGroupBy = true;
                viewModel.IsSearchResultLazyGroupBy = true;
                viewModel.Count = searchResults.Count;
                // Count is the number of groups and EventsCount the events inside them: groups
                // holding 3, 5 and 2 events give Count 3 and EventsCount 10.
                viewModel.EventsCount = searchResults.Sum(sr => sr.NumberOfEvents);

                viewModel.SearchResultLazyGroupBySearchJson = new List<string>();

                // The raw Collection+JSON items are walked because the links exist only there. The
                // searchJson query value of each link with rel "events" and name "next" is passed
                // through AngularSafeHtml.AttributeJson and stored. An item without such a link
                // adds nothing, and one with several adds several.
                foreach (var item in searchResultTask.Result.ApiCollection.Collection.Items)
                {
                    foreach (var link in item.Links)
                    {
                        if (link.Rel == "events" && link.Name == "next")
                        {
                            // Store the lazy Search JSON for each element
                            var queryString = global::System.Web.HttpUtility.ParseQueryString(link.Href.Query);
                            var searchJsonLocal = queryString["searchJson"];
                            viewModel.SearchResultLazyGroupBySearchJson.Add(AngularSafeHtml.AttributeJson(searchJsonLocal));
                        }
                    }
                }

                SetStatistics(searchResultTask, viewModel, searchResultCount);
            }
        }

        // Taken when no branch above set a result: a request inside a group, or a search with no
        // requested group-by on an unlocked view. The same response is then read as plain events.
        if (viewModel.SearchResult == null && viewModel.SearchResultLazyGroupBy == null && viewModel.SearchResultService == null)
        {
            // Get Event Details for Root Level Group By Search
            var searchResults = searchResultTask.Result.ApiCollection.ToObject<List<FlowSearchResultEvent>>(out searchResultCount);

            viewModel.SearchResult = searchResults;
            viewModel.IsSearchResultGroupBy = false;
            viewModel.Count = searchResults.Count;

            // All events are always shown in the Search Result.
            viewModel.TotalEventsCount = searchResults.Count;

            foreach (var item in viewModel.SearchResult)
            {
                // Stylesheets are fetched only for events that have a message type and none loaded
                // yet, one awaited call after another.
                if (item.MessageType == null || item.MessageType.Stylesheets != null)
                {
                    continue;
                }

                // Get Stylesheets for the MessageType
                item.MessageType.Stylesheets = await GetStylesheetsForMessageTypeAsync(item.MessageTypeId, cancellationToken);
            }
        }

        // Pagination comes from whichever branch last read the response, and stays default if none
        // did.
        viewModel.NumberOfSearchResults = searchResultCount;

        return viewModel;
    }

    /// <summary>
    /// Get Message Encoding Resolution.
    /// </summary>
    /// <param name="logView">The View.</param>
    /// <param name="flowEvent">The Flow Event.</param>
    /// <param name="logViewId">Log View ID.</param>
    /// <param name="logDatabaseId">Log Database ID.</param>
    /// <returns>MessageEncodingResolution.</returns>
    private async Task<MessageEncodingResolution> GetMessageEncodingResolutionAsync(Libraries.Model.Config.LogView logView, FlowEventDetailsEvent flowEvent, int logViewId, int logDatabaseId)
    {
        // Either the view-encoded or the download permission is enough; with neither, or with no
        // event or message id, nothing is requested.
        if (flowEvent == null || flowEvent.MessageGuid == null || (!logView.IsPermitted(Libraries.Model.Config.Permissions.PermissionObjectTypes.LogViews_ViewEncodedMessages) && !logView.IsPermitted(Libraries.Model.Config.Permissions.PermissionObjectTypes.LogViews_ViewEncodedMessagesDownload)))
        {
            return null;
        }

        try
        {
            // No cancellation token is passed, so this call runs until the API answers or fails.
            var encodingResult = await _getDataService.GetDataInApiCollection($"api/LogEvents/Encoding?logViewId={logViewId}&messageId={flowEvent.MessageGuid}&logDatabaseId={logDatabaseId}");

            // An empty API response also yields null here.
            return encodingResult?.ToObject<MessageEncodingResolution>();
        }
        catch
        {
            // Any exception ends as null, the same result as a denied permission, so callers see
            // both cases alike.
            return null;
        }
    }
}
