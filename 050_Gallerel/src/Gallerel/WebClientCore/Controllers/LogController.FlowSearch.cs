/*
 * Builds quoted object-literal strings that describe a log-view filter's field and operators, and
 * serves the FlowSearch action, which renders a result view, a single group, a print view or a CSV
 * download. FlowSearch may first patch the search JSON. For print and CSV it calls GetInfoForPrint
 * to work out the page size and item cap. PerformPrint then fetches page after page through
 * GetSearchResultForLogViewAsync and hands each page to a callback that appends CSV rows or merges
 * results into one model. Cancellation gives status 499, HttpRequestException gives a mapped error
 * partial, and any other exception is logged and gives Error/500. StringField, MoString and
 * StringLogicalOperator emit single-quoted literals with unquoted keys, with text escaped by
 * JsonSafe.
 */
using CsvHelper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Exceptions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class LogController : Controller
    {
        /// <summary>
        /// Picks the filter's field by checking SearchFieldId, then EventDetailId, then
        /// EventCommentId; the first non-null id wins. It returns the field literal and writes the
        /// operator literals to the out strings. Both out strings start as the text "null" and keep
        /// it whenever a return or throw happens before they are built. If no id is set, no
        /// operator is found, so silent mode returns "null" and non-silent mode throws
        /// MathematicalOperatorException.
        /// </summary>
        private string StringField(LogView logView, Filter filter, List<DisplayField> fields,
            out string mathematicalOperatorString,
            out string postGroupOperatorString,
            bool failSilently = false)
        {
            mathematicalOperatorString = "null";
            postGroupOperatorString = "null";

            string fieldString = "null";
            MathematicalOperator mathematicalOperator = null;
            MathematicalOperator postGroupMathematicalOperator = null;
            DisplayFieldType displayFieldType = DisplayFieldType.EventDetail;


            if (filter.SearchFieldId != null)
            {
                displayFieldType = DisplayFieldType.SearchField;

                // SingleOrDefault throws if two display fields match the same id. Unlike the
                // event-detail branch, a missing search field throws here even when failSilently
                // is true.
                var field = fields.SingleOrDefault(f => f.DisplayFieldType == DisplayFieldType.SearchField && f.SearchField.SearchFieldId.Value == filter.SearchFieldId.Value);
                if (field == null)
                {
                    var exceptionMessage = $"Missing or Deleted Search Field id '{filter.SearchFieldId.Value}', please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}";
                    throw new SearchFieldException(exceptionMessage) { DisplayFieldType = DisplayFieldType.SearchField, SearchFieldId = filter.SearchFieldId.Value };
                }
                // Operators are looked up only in this field's own list, so an operator id the
                // field does not offer yields null, which the checks after the branches handle.
                mathematicalOperator = field.SearchField.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                postGroupMathematicalOperator = field.SearchField.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.PostGroupOperatorId);

                // Doubled braces in the interpolated strings come out as single braces, giving a
                // shape like {DisplayFieldType:n,ArtifactRenaming:'…',SearchField:{…}}.
                fieldString = $@"{{" +
                                    $"DisplayFieldType:{(int)DisplayFieldType.SearchField}," +
                                    $"ArtifactRenaming:'{JsonSafe(field.ArtifactRenaming)}'," +
                                    $"SearchField:{{" +
                                        $"SearchFieldId:{field.SearchField.SearchFieldId.Value}," +
                                        $"Name:'{JsonSafe(field.SearchField.Name)}'," +
                                        $"SearchFieldDataType:{{SearchFieldDataTypeId:{field.SearchField.SearchFieldDataType.SearchFieldDataTypeId}}}," +
                                        $"MathematicalOperators:[{MoString(field.SearchField.MathematicalOperators)}]" +
                                    $"}}" +
                                $"}}";
            }
            else if (filter.EventDetailId != null)
            {
                // Setting the type before the lookup lets a later operator exception report which
                // kind of field the filter used.
                displayFieldType = DisplayFieldType.EventDetail;
                // A missing field returns "null" in silent mode and is otherwise reported with a
                // custom message.
                DisplayField field = fields.SingleOrDefault(f => f.DisplayFieldType == DisplayFieldType.EventDetail && f.EventDetail.EventDetailId == filter.EventDetailId.Value);
                if (field == null)
                {
                    if (failSilently) return "null";
                    var exceptionMessage = $"Missing or Deleted Event Detail id '{filter.EventDetailId.Value}', please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}";
                    throw new SearchFieldException(exceptionMessage) { DisplayFieldType = DisplayFieldType.EventDetail };
                }
                mathematicalOperator = field.EventDetail.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                postGroupMathematicalOperator = field.EventDetail.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.PostGroupOperatorId);

                // The same shape as the search-field literal, with an EventDetail object that
                // carries both Name and DisplayName.
                fieldString = $@"{{" +
                                    $"DisplayFieldType:{(int)DisplayFieldType.EventDetail}," +
                                    $"ArtifactRenaming:'{JsonSafe(field.ArtifactRenaming)}'," +
                                    $"EventDetail:{{" +
                                        $"EventDetailId:{field.EventDetail.EventDetailId}," +
                                        $"Name:'{field.EventDetail.Name}'," +
                                        $"DisplayName:'{JsonSafe(field.EventDetail.DisplayName)}'," +
                                        $"SearchFieldDataType:{{SearchFieldDataTypeId:{field.EventDetail.SearchFieldDataType.SearchFieldDataTypeId} }}," +
                                        $"MathematicalOperators:[{MoString(field.EventDetail.MathematicalOperators)}]" +
                                    $"}}" +
                                $"}}";
            }
            else if (filter.EventCommentId != null)
            {
                displayFieldType = DisplayFieldType.EventComment;

                // Matches on both the display-field type and the comment id, because ids of
                // different field kinds are compared separately.
                DisplayField field = fields.SingleOrDefault(f => f.DisplayFieldType == DisplayFieldType.EventComment && f.EventComment.EventCommentId == filter.EventCommentId.Value);
                mathematicalOperator = field.EventComment.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                postGroupMathematicalOperator = field.EventComment.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.PostGroupOperatorId);

                fieldString = $@"{{" +
                                    $"DisplayFieldType:{(int)DisplayFieldType.EventComment}," +
                                    $"ArtifactRenaming:'{JsonSafe(field.ArtifactRenaming)}'," +
                                    $"EventComment:{{" +
                                        $"EventCommentId:{field.EventComment.EventCommentId}," +
                                        $"Name:'{field.EventComment.Name}'," +
                                        $"DisplayName:'{JsonSafe(field.EventComment.DisplayName)}'," +
                                        $"SearchFieldDataType:{{SearchFieldDataTypeId:{field.EventComment.SearchFieldDataType.SearchFieldDataTypeId} }}," +
                                        $"MathematicalOperators:[{MoString(field.EventComment.MathematicalOperators)}]" +
                                    $"}}" +
                                $"}}";
            }

            // In silent mode a missing operator, or a missing post-group operator when one was
            // requested, returns "null" instead of throwing.
            if (failSilently)
            {
                if (fieldString == null || mathematicalOperator == null || (filter.PostGroupOperatorId != 0 && postGroupMathematicalOperator == null))
                {
                    return "null";
                }
            }

            // These checks come after the branches so they cover all three field kinds with one
            // message, tagged with the chosen displayFieldType.
            if (mathematicalOperator == null)
            {
                var exceptionMessage = $"Missing Mathematical Operator, please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}";
                throw new MathematicalOperatorException(exceptionMessage) { DisplayFieldType = displayFieldType };
            }

            // A PostGroupOperatorId of 0 means no post-group operator was requested, so a missing
            // one is an error only for a non-zero id.
            if (filter.PostGroupOperatorId != 0 && postGroupMathematicalOperator == null)
            {
                var exceptionMessage = $"Missing Post-group Operator, please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}";
                throw new MathematicalOperatorException(exceptionMessage) { DisplayFieldType = displayFieldType };
            }

            // IsPostGroup is written as false here and true in the post-group literal, whatever
            // flag the operator object itself carries.
            mathematicalOperatorString = $"{{MathematicalOperatorId:{mathematicalOperator.MathematicalOperatorId}," +
                                         $"DisplayName:'{JsonSafe(mathematicalOperator.DisplayName)}'," +
                                         $"SearchFieldDataTypeId:{mathematicalOperator.SearchFieldDataTypeId}," +
                                         $"IsPostGroup:false}}";

            // When no post-group operator was found, postGroupOperatorString keeps the text
            // "null".
            if (postGroupMathematicalOperator != null)
            {
                postGroupOperatorString = $"{{MathematicalOperatorId:{postGroupMathematicalOperator.MathematicalOperatorId}," +
                                          $"DisplayName:'{JsonSafe(postGroupMathematicalOperator.DisplayName)}'," +
                                          $"SearchFieldDataTypeId:{postGroupMathematicalOperator.SearchFieldDataTypeId}," +
                                          $"IsPostGroup:true}}";
            }

            return fieldString;
        }

        /// <summary>
        /// Joins one literal per operator with commas; an empty list yields an empty string, so the
        /// caller emits MathematicalOperators:[].
        /// </summary>
        private string MoString(IList<MathematicalOperator> mathematicalOperators)
        {
            var moStrings = mathematicalOperators.Select(mo => $"{{" +
                                                $"MathematicalOperatorId:{mo.MathematicalOperatorId}," +
                                                $"DisplayName:'{JsonSafe(mo.DisplayName)}'," +
                                                $"SearchFieldDataTypeId:{mo.SearchFieldDataTypeId}," +
                                                $"IsPostGroup:{(mo.IsPostGroup ? "true" : "false")}}}").ToList();
            return String.Join(",", moStrings);
        }

        /// <summary>
        /// Only id 2 maps to OR; every other value, including 0 or an unknown id, falls back to
        /// AND.
        /// </summary>
        private string StringLogicalOperator(int logicalOperatorId)
        {
            if (logicalOperatorId == 2) return "LogicalOperator:{LogicalOperatorId:2,DisplayName:'OR'}";
            return "LogicalOperator:{LogicalOperatorId:1,DisplayName:'AND'}";
        }

        /// <summary>
        /// Flattens the group tree depth-first: each group's own filters come before those of its
        /// nested groups. For example, group A with filter f1 and a child group B with f2 gives
        /// [f1, f2]. A null list at any level adds nothing.
        /// </summary>
        public List<Filter> RecursiveGetFilters(List<FilterGroup> filterGroups)
        {
            var retList = new List<Filter>();
            if (filterGroups != null)
            {
                foreach (var filterGroup in filterGroups)
                {
                    if (filterGroup.Filters != null) retList.AddRange(filterGroup.Filters);
                    retList.AddRange(RecursiveGetFilters(filterGroup.FilterGroups));
                }
            }
            return retList;
        }

        /// <summary>
        /// Fix a HTML Encoded JSON string before it placed in "double-quotation marks" as for instance deserializeObject()
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string JsonSafe(string text)
        {
            // Null, empty or whitespace-only text becomes an empty string.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            // Backslashes are doubled first so the backslash that the quote step inserts later is
            // not doubled again. "\r\n" is replaced before "\r" and "\n" so a CRLF turns into one
            // space, not two. Example: it's<b> becomes it\'s&lt;b&gt;.
            return text.Replace("\\", "\\\\")
                       .Replace("\r\n", " ")
                       .Replace("\r", " ")
                       .Replace("\n", " ")
                       .Replace("'", @"\'")
                       .Replace("\"", "&quot;")
                       .Replace("<", "&lt;")
                       .Replace(">", "&gt;");
        }

        /// <summary>
        /// PageSize starts at 5000 and MaxNumberOfItemsToDownload at -1, which means no cap. A
        /// print value that is not a number, or is -1, keeps both defaults, except that on a later
        /// page the displayed page size is kept so the fetch starts at the current page.
        /// </summary>
        private LogController.PrintInfo GetInfoForPrint(string searchJsonString,  string printString, int logViewId, long? groupNumber = null, string groupByValuesJson = null)
        {
            // FlowSearchJson is deserialized from the caller's JSON and then changed in place by
            // the rest of this method and by PerformPrint.
            var info = new LogController.PrintInfo()
            {
                PageSize = 5000,
                MaxNumberOfItemsToDownload = -1,
                FlowSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(searchJsonString),
                logViewId = logViewId,
                groupNumber = groupNumber,
                groupByValuesJson = groupByValuesJson
            };

            // For a numeric print value other than -1 the cap is NumberOfItems × max(1, print + 1
            // − Page). Example: 50 items per page, Page 3, print "5" gives 50 × 3 = 150 items,
            // fetched as pages 3, 4 and 5 of 50 each.
            if (int.TryParse(printString, out int numberOfPagesToDownload))
            {
                if (numberOfPagesToDownload != -1)
                {
                    info.MaxNumberOfItemsToDownload = info.FlowSearchJson.NumberOfItems * Math.Max(1, ((1 + numberOfPagesToDownload) - info.FlowSearchJson.Page));
                    // On the first page one large request may cover several displayed pages.
                    // Example: 100 items per page and print "2" give a cap of 200 and a PageSize
                    // of min(5000, 200) = 200.
                    if (info.FlowSearchJson.Page == 1)
                    {
                        // Possibly reduce max page size
                        info.PageSize = Math.Min(info.PageSize, (int)info.MaxNumberOfItemsToDownload);
                    }
                    else
                    {
                        // Max download on first page is what's displayed on subsequent pages
                        info.PageSize = info.FlowSearchJson.NumberOfItems;
                    }
                }
            }
            // An uncapped print from a later page keeps the displayed page size so that Page still
            // points at the page the user is viewing.
            if (info.MaxNumberOfItemsToDownload == -1 && info.FlowSearchJson.Page != 1)
            {
                info.PageSize = info.FlowSearchJson.NumberOfItems;
            }
            // Each backend request then asks for PageSize items. Page is left as it is, so
            // fetching starts at the current page.
            info.FlowSearchJson.NumberOfItems = info.PageSize;
            return info;
        }

        /// <summary>
        /// Returns null once all pages are fetched. A non-null result means access was denied, and
        /// the caller must return it instead of the collected output. Page is advanced on the
        /// shared FlowSearchJson after every request, so each loop pass fetches the next page.
        /// </summary>
        private async Task<ActionResult> PerformPrint(LogController.PrintInfo pf, Action<FlowSearchResultViewModel> fetchCallback, CancellationToken cancellationToken)
        {
            var moreToFetch = true;

            while (moreToFetch)
            {
                var model = await GetSearchResultForLogViewAsync(pf.logViewId, JsonConvert.SerializeObject(pf.FlowSearchJson), cancellationToken: cancellationToken);
                pf.FlowSearchJson.Page += 1;

                if (model == null)
                {
                    return UnauthorizedToAccessThisLogView(pf.logViewId, true);
                }
                else if (model.IsSearchResultLazyGroupBy)
                {
                    // For printing, must convert all groups into regular group by in the same model.
                    var groupByResults = new List<FlowSearchResultGroupBy>();
                    // The lazy group-by model is rewritten in place into a regular group-by model,
                    // so the callbacks only have to handle plain rows or filled groups.
                    model.SearchResultGroupBy = groupByResults;
                    model.IsSearchResultGroupBy = true;
                    model.IsSearchResultLazyGroupBy = false;

                    int igroup = 0;
                    foreach (string lazyGroupSearchJson in model.SearchResultLazyGroupBySearchJson)
                    {
                        // Each lazy group carries its own HTML-encoded search JSON, which is
                        // decoded and run as a separate search.
                        var groupSearchJson = System.Web.HttpUtility.HtmlDecode(lazyGroupSearchJson);
                        var groupByResult = await GetSearchResultForLogViewAsync(pf.logViewId, groupSearchJson, cancellationToken: cancellationToken);
                        // The group's rows are converted to group-by events by serializing and
                        // deserializing them, then numbered 1, 2, 3… within the group.
                        var groupByEvents = JsonConvert.DeserializeObject<List<FlowSearchResultGroupByEvent>>(JsonConvert.SerializeObject(groupByResult.SearchResult)); ;

                        var groupRowNumber = 0;
                        foreach (var ev in groupByEvents)
                        {
                            ev.GroupRowNumber = ++groupRowNumber;
                        }

                        // igroup++ reads the values at the current index and then increments, so
                        // GroupNumber is 1-based: the first group takes Values from index 0 and
                        // gets GroupNumber 1.
                        groupByResults.Add(new FlowSearchResultGroupBy
                        {
                            Events = groupByEvents,
                            Values = model.SearchResultLazyGroupBy[igroup++].Values,
                            GroupNumber = igroup
                        });
                    }
                }

                fetchCallback(model);

                // A page shorter than PageSize ends the loop. Example: PageSize 200 and 137
                // returned means stop. When the total is an exact multiple, one more request
                // returns an empty page, and that page is also passed to the callback.
                moreToFetch = model.Count == pf.PageSize;
                // With a cap, the count still allowed is reduced by each page's Count, and the
                // loop ends once it reaches zero or below, even when more pages exist.
                if (pf.MaxNumberOfItemsToDownload != -1)
                {
                    pf.MaxNumberOfItemsToDownload -= model.Count;
                    if (pf.MaxNumberOfItemsToDownload <= 0) break;
                }
            }
            return null;
        }

        public async Task<ActionResult> FlowSearch(int logViewId, string searchJson, string print = null, string csv = null, long? groupNumber = null, string groupByValuesJson = null, string csvDelimeter = ";", bool getServicesByTransportContracts = false, string serviceIds = null, bool? displayGroupSummary = null, CancellationToken cancellationToken = default)
        {
            HttpContext.Response.Headers.Add("Access-Control-Allow-Origin", "true");
            // Set value from TOGGLE button, if set
            if (displayGroupSummary != null)
            {
                // The JSON is deserialized and re-serialized, so searchJson is replaced by the
                // serializer's form of the object for all later steps.
                var fsj = JsonConvert.DeserializeObject<FlowSearchJson>(searchJson);
                fsj.DisplayGroupSummary = displayGroupSummary.Value;
                searchJson = JsonConvert.SerializeObject(fsj);
            }

            // In this method urlSearch is only used to list URIs in the error handlers. The search
            // itself goes through GetSearchResultForLogViewAsync.
            var urlSearch = $"api/Search/FlowSearch?logViewId={logViewId}&searchJson={Flurl.Url.Encode(searchJson)}";

            try
            {
                // If CSV print request
                if (!string.IsNullOrEmpty(csv) && csv != "0" && csv != "false")
                {
                    var csvString = new StringWriter();
                    CsvWriter csvWriter = null;
                    var info = GetInfoForPrint(searchJson, csv, logViewId, groupNumber, groupByValuesJson);
                    var result = await PerformPrint(info, (model) =>
                    {
                        // The writer is created from the first page's model, so the CSV header
                        // follows that page and later pages only append rows. The whole file is
                        // buffered in the StringWriter before it is downloaded.
                        if (csvWriter == null) csvWriter = this._downloadHandler.BeginCSV(model, csvString, csvDelimeter);
                        this._downloadHandler.AppendCSV(model, csvWriter);
                    }, cancellationToken);
                    if (result != null) return result;
                    return this._downloadHandler.DownloadCSV(csvString);
                }
                else if (!string.IsNullOrEmpty(print) && print != "0" && print != "false")
                {
                    var info = GetInfoForPrint(searchJson, print, logViewId, groupNumber, groupByValuesJson);
                    FlowSearchResultViewModel resultModel = null;
                    var result = await PerformPrint(info, model =>
                    {
                        // The first page's model becomes the accumulator. Later pages are appended
                        // as groups or as rows, depending on whether that first model is a
                        // group-by result.
                        if (resultModel == null) resultModel = model;
                        else
                        {
                            if (resultModel!.IsSearchResultGroupBy)
                            {
                                resultModel.SearchResultGroupBy.AddRange(model.SearchResultGroupBy);
                            }
                            else
                            {
                                resultModel.SearchResult.AddRange(model.SearchResult);
                            }
                        }
                    }, cancellationToken);
                    if (result != null) return result;
                    return PartialView("Log/FlowSearchResultPrint", resultModel);
                }

                // The print and CSV paths return before this point, so these options only affect
                // the plain result and group views.
                if (getServicesByTransportContracts)
                {
                    urlSearch += "&getServicesByTransportContracts=true";
                }

                if (serviceIds != null)
                {
                    urlSearch = urlSearch + "&serviceIds=" + serviceIds;
                }

                var model = await GetSearchResultForLogViewAsync(logViewId, searchJson, getServicesByTransportContracts, serviceIds, cancellationToken);

                if (model == null)
                {
                    return UnauthorizedToAccessThisLogView(logViewId, true);
                }

                // A group number means one group is rendered on its own. If groupByValuesJson is
                // missing or malformed, GroupByValues stays an empty list.
                if (groupNumber != null)
                { 
                    
                    model.GroupByValues = new List<Models.FlowSearch.FlowSearchGroupByWithValue>();
                    if( !string.IsNullOrWhiteSpace(groupByValuesJson))
                    {
                        try
                        {
                            model.GroupByValues = JsonConvert.DeserializeObject<List<Models.FlowSearch.FlowSearchGroupByWithValue>>(groupByValuesJson);
                        }
                        catch
                        {
                            // Ignore
                        }
                    }
                    model.GroupNumber = groupNumber.Value;
                    return PartialView("Log/FlowSearchResultGroup", model);
                }

                return PartialView("Log/FlowSearchResult", model);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                // This filter is checked first, so any exception thrown after the client cancels
                // is reported as 499 instead of as an error page.
                _logger.LogDebug("Search in Log View {LogViewId} was canceled by the client", logViewId);
                return StatusCode(StatusCodes.Status499ClientClosedRequest);
            }
            catch (HttpRequestException httpRequestException)
            {
                // The same three API URIs are listed in both error handlers. The
                // HttpRequestException case leaves logging and view choice to the extension
                // method.
                var urisToLog = new List<string>
                {
                    GetWebApiUri(urlSearch),
                    GetWebApiUri($"api/LogViews/{logViewId}/SearchFields/"),
                    GetWebApiUri($"api/LogViews/{logViewId}")
                };

                var (viewName, errorModel) = httpRequestException.CreatePartialViewErrorFromWebException(useLayout: false, urisToLog);
                return PartialView(viewName, errorModel);
            }
            catch (Exception ex)
            {
                var urisToLog = new List<string>
                {
                    GetWebApiUri(urlSearch),
                    GetWebApiUri($"api/LogViews/{logViewId}/SearchFields/"),
                    GetWebApiUri($"api/LogViews/{logViewId}")
                };

                // Other exceptions are logged with the URI list before the generic 500 partial is
                // rendered.
                _logger.LogError(ex, "Error in Search Result, API: " + JsonConvert.SerializeObject(urisToLog));

                // Set view bag with error parameters
                var errorModel = ex.CreatePartialViewError500FromException(useLayout: false, "Error in Search Result", urisToLog);
                return PartialView("Error/500", errorModel);
            }

        }
    }
}
