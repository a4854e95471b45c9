/*
 * Runs flow searches against the Log View API, using a web client from NonEventsHelper, and turns
 * the JSON collection responses into an InternalSearchResult or a total item count. Before a
 * search, FixUri rebuilds the configured view URI: it rewrites the searchJson query value with the
 * requested time range and page size, resets it to the first page, and copies LogViewId onto the
 * view. The caller's flags decide whether a response is read as events, lazy group-by rows or
 * group-by rows, and group-by detection comes from the searchJson in the URI. HTTP 401, DNS
 * failures and HTTP 400 become exceptions carrying readable configuration messages.
 */
using log4net;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Flurl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    public static class FlowSearchHelper
    {
        /// <summary>
        /// This is one logger shared by every method. Debug output is additionally gated per call
        /// by SettingsModel.Debug through LogDebug.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(FlowSearchHelper));

        /// <summary>
        /// Pulls the server's error message out of a failed response body. It returns an empty
        /// string when the body is empty or holds no Collection.Error, and it returns the
        /// deserializer's own message when the body is not valid JSON for ApiCollection.
        /// </summary>
        public static string ParseExceptionResponse(WebException exception)
        {
            // Only an explicit zero length short-circuits here. An unknown length, reported as -1,
            // still goes on to read the stream.
            if (exception.Response.ContentLength == 0)
            {
                return string.Empty;
            }

            string responseBody;
            using (var exceptionStreamReader = new StreamReader(((HttpWebResponse)exception.Response).GetResponseStream()))
            {
                responseBody = exceptionStreamReader.ReadToEnd();
            }

            try
            {
                var apiResponse = JsonConvert.DeserializeObject<ApiCollection>(responseBody);

                if (apiResponse?.Collection?.Error != null)
                {
                    return apiResponse.Collection.Error.Message;
                }
                else
                {
                    _log.Warn("ParseExceptionResponse: Could not read the exception message from the WebException.");
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to deserialize the WebException.", e);
                // The parse failure's message is returned instead of being rethrown, so a 400
                // handled in HandleWebException still produces an InvalidOperationException, only
                // with less specific text.
                return e.Message;
            }
        }

        /// <summary>
        /// When getEvents is true, which is the default, the response is always read as events and
        /// groupByLazyLoading is ignored. The web client is disposed once the body has been parsed.
        /// </summary>
        public static InternalSearchResult DoFlowSearch(IBaseView view, string flowSearchUri, SettingsModel _settingsModel, bool groupByLazyLoading = false, bool getEvents = true)
        {
            using (var webClient = NonEventsHelper.CreateWebClient(view))
            {
                var responseBody = ExecuteFlowSearchRequest(webClient, flowSearchUri);
                return ParseFlowSearchResponse(responseBody, flowSearchUri, _settingsModel, groupByLazyLoading, getEvents);
            }
        }

        private static string ExecuteFlowSearchRequest(WebClient webClient, string flowSearchUri)
        {
            try
            {
                return webClient.DownloadString(flowSearchUri);
            }
            catch (WebException e)
            {
                // HandleWebException throws its own exception for the cases it recognises. Any
                // other failure returns here, and the bare throw then rethrows the original
                // WebException with its stack intact.
                HandleWebException(e);
                throw;
            }
        }

        /// <summary>
        /// The checks run in this order: 401, then name resolution, then 400. Unlike the same
        /// checks in DoFlowSearchCount, the 401 and DNS exceptions raised here carry no inner
        /// exception.
        /// </summary>
        private static void HandleWebException(WebException e)
        {
            if (e.Response != null &&
                ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("Configuration error: The provided authentication credentials are invalid. Verify the Authentication settings.");
            }

            if (e.Status == WebExceptionStatus.NameResolutionFailure)
            {
                throw new ArgumentException("Configuration error: The provided URI is invalid or cannot be found.");
            }

            if (e.Response != null && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.BadRequest)
            {
                throw new InvalidOperationException(ParseExceptionResponse(e), e);
            }
        }

        private static InternalSearchResult ParseFlowSearchResponse(string responseBody, string flowSearchUri, SettingsModel settingsModel, bool groupByLazyLoading, bool getEvents)
        {
            // The length only feeds the debug message. A null body is logged as 0 before it
            // reaches the deserializer.
            int responseLength = responseBody?.Length ?? 0;
            LogDebug($"Deserializing ApiResponseBody. Length: {responseLength}. GroupByLazyLoading: {groupByLazyLoading}", settingsModel);
            var apiResponseBody = JsonConvert.DeserializeObject<ApiCollection>(responseBody);
            LogDebug("Deserialized ApiResponseBody.", settingsModel);

            var result = new InternalSearchResult
            {
                IsGroupBy = IsGroupBy(flowSearchUri)
            };

            LogDebug($"Group by: {result.IsGroupBy}", settingsModel);
            PopulateSearchResults(result, apiResponseBody, settingsModel, groupByLazyLoading, getEvents);

            return result;
        }

        /// <summary>
        /// The flags are checked in a fixed order: events first, then lazy groups, then plain
        /// groups. For example, getEvents=false with groupByLazyLoading=true fills only LazyGroups
        /// and leaves Events and Groups unset.
        /// </summary>
        private static void PopulateSearchResults(InternalSearchResult result, ApiCollection apiResponseBody, SettingsModel settingsModel, bool groupByLazyLoading, bool getEvents)
        {
            if (getEvents)
            {
                PopulateEvents(result, apiResponseBody, settingsModel);
            }
            else if (groupByLazyLoading)
            {
                PopulateLazyGroups(result, apiResponseBody, settingsModel);
            }
            else
            {
                PopulateGroups(result, apiResponseBody, settingsModel);
            }
        }

        private static void PopulateEvents(InternalSearchResult result, ApiCollection apiResponseBody, SettingsModel settingsModel)
        {
            result.Events = apiResponseBody.ToObject<List<FlowSearchResultEvent>>();
            if (result.Events != null)
            {
                LogDebug($"Found {result.Events.Count} search result events.", settingsModel);
            }
        }

        private static void PopulateLazyGroups(InternalSearchResult result, ApiCollection apiResponseBody, SettingsModel settingsModel)
        {
            result.LazyGroups = apiResponseBody.ToObject<List<Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultLazyGroupBy>>();

            if (result.LazyGroups != null)
            {
                LogDebug($"Found {result.LazyGroups.Count} search result events for lazy group by.", settingsModel);
            }

            // The follow-up URLs for loading each lazy group's events are gathered alongside the
            // group rows, so the caller can fetch them one by one.
            result.SearchResultLazyGroupBySearchJson = ExtractLazyGroupBySearchJson(apiResponseBody);
        }

        /// <summary>
        /// Collects the href of every link, across all items, whose Rel matches "events" and whose
        /// Name matches "next" under the Compare extension. Each href is normalised by
        /// EnsureApiInUrl. A missing collection yields an empty list.
        /// </summary>
        private static List<string> ExtractLazyGroupBySearchJson(ApiCollection apiResponseBody)
        {
            if (apiResponseBody.Collection == null)
            {
                return new List<string>();
            }

            return apiResponseBody.Collection.Items
                .Where(item => item.Links != null && item.Links.Count > 0)
                .SelectMany(item => item.Links)
                .Where(link => link.Rel.Compare("events") && link.Name.Compare("next"))
                .Select(link => EnsureApiInUrl(link.Href.AbsoluteUri))
                .ToList();
        }

        private static void PopulateGroups(InternalSearchResult result, ApiCollection apiResponseBody, SettingsModel settingsModel)
        {
            result.Groups = apiResponseBody.ToObject<List<FlowSearchResultGroupBy>>();
            if (result.Groups != null)
            {
                LogDebug($"Found {result.Groups.Count} search result events for group by.", settingsModel);
            }
        }

        private static string EnsureApiInUrl(string url)
        {
            // Adding 3 skips past "://", so the search starts inside the host name and the first
            // slash found ends the authority part.
            int slashAfterHostIndex = url.IndexOf('/', url.IndexOf("://") + 3);
            if (slashAfterHostIndex == -1)
            {
                return url;
            }

            // Check if "/api" already exists right after the host
            var segmentAfterHost = url.Substring(slashAfterHostIndex);
            // The match ignores case, so "/API/x" is left as it is. A path of exactly "/api" with
            // no trailing slash does not match and gets a second "/api" inserted.
            if (segmentAfterHost.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }

            // Insert "/api" after the host
            return url.Insert(slashAfterHostIndex, "/api");
        }

        private static void LogDebug(string logMessages, SettingsModel settingsModel)
        {
            if (settingsModel.Debug)
            {
                _log.Debug(logMessages);
            }
        }

        /// <summary>
        /// Downloads the same search URI but returns only the pagination total from the response
        /// metadata, not the parsed items.
        /// </summary>
        public static long DoFlowSearchCount(IBaseView view, string flowSearchUri)
        {
            using (var webClient = NonEventsHelper.CreateWebClient(view))
            {
                var apiResponse = new ApiResponse();

                try
                {
                    apiResponse.Body = webClient.DownloadString(flowSearchUri);
                }
                catch (WebException e)
                {
                    // This repeats HandleWebException's mapping, but here every translated
                    // exception keeps the WebException as its inner exception.
                    if (e.Response != null &&
                        ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedAccessException("Configuration error: The provided authentication credentials are invalid. Verify the Authentication settings.", e);
                    }

                    if (e.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        throw new ArgumentException("Configuration error: The provided URI is invalid or cannot be found.", e);
                    }

                    if (e.Response != null && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.BadRequest)
                    {
                        throw new InvalidOperationException(ParseExceptionResponse(e), e);
                    }

                    throw;
                }

                var jsonApiResponseBody = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                // Get the pagination data
                Pagination paginationDataMetaData;
                // The page is deserialized only to read the out Pagination, and the list itself is
                // discarded. If the event shape fails, it falls back to the group-by shape. A
                // group-by URI that fails is retried with the same shape, and that second failure
                // propagates.
                try
                {
                    if (!IsGroupBy(flowSearchUri))
                    {
                        jsonApiResponseBody.ToObject<List<FlowSearchResultEvent>>(out paginationDataMetaData);
                    }
                    else
                    {
                        jsonApiResponseBody.ToObject<List<FlowSearchResultGroupBy>>(out paginationDataMetaData);
                    }
                }
                catch
                {
                    jsonApiResponseBody.ToObject<List<FlowSearchResultGroupBy>>(out paginationDataMetaData);
                }

                return paginationDataMetaData.TotalNumberOfItemsAvailable;
            }
        }

        /// <summary>
        /// Modify the URI to include the correct parameters for the Gallerel Event Manager API.
        /// </summary>
        /// <param name="baseView">The base view containing the URI and other configurations.</param>
        /// <param name="from">The starting date and time for the search range.</param>
        /// <param name="to">The ending date and time for the search range.</param>
        /// <param name="searchResultsSize">The maximum number of log items to return.</param>
        /// <returns>The modified URI with the searchJson parameter updated.</returns>
        public static string FixUri(IBaseView baseView, DateTimeOffset from, DateTimeOffset to, int searchResultsSize = 0)
        {
            // These outs are filled by the full overload and then discarded, so callers that need
            // only the URI get it without declaring them.
            string searchJsonOut;
            FlowSearchJson flowSearchJson;
            
            return FixUri(baseView, from, to, searchResultsSize, out searchJsonOut, out flowSearchJson);
        }
        
        /// <summary>
        /// Modify the URI to include the correct parameters for the Gallerel Event Manager API.
        /// </summary>
        /// <param name="baseView">The base view containing the URI and other configurations.</param>
        /// <param name="from">The starting date and time for the search range.</param>
        /// <param name="to">The ending date and time for the search range.</param>
        /// <param name="searchResultsSize">The maximum number of log items to return.</param>
        /// <returns>The modified URI with the searchJson parameter updated.</returns>
        public static string FixUri(IBaseView baseView, DateTimeOffset from, DateTimeOffset to, int searchResultsSize, out string searchJsonOut, out FlowSearchJson flowSearchJson)
        {
            // These defaults are what callers see when the URI has no searchJson parameter: a null
            // object and the literal text "null".
            flowSearchJson = null;
            searchJsonOut = "null";
            var uri = CreateUri(baseView);
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            var queryString = new StringBuilder("?");
            // Rebuilds the query one key at a time. Values, decoded by ParseQueryString, are
            // encoded again when appended.
            foreach (string key in queryParams.AllKeys)
            {
                if (queryString.Length != 1)
                {
                    queryString.Append("&");
                }
                // Keys are passed through with their original spelling. Only the searchjson and
                // logviewid keys, matched case-insensitively, get special handling.
                ProcessQueryParameter(key, queryParams[key], queryString, baseView, from, to, searchResultsSize, ref searchJsonOut, ref flowSearchJson);
            }

            // Only scheme, host, a non-default port and the path are kept from the original URI,
            // and the rebuilt query replaces the old one.
            return BuildFinalUri(uri, queryString);
        }

        private static Uri CreateUri(IBaseView baseView)
        {
            try
            {
                return new Uri(baseView.URI);
            }
            catch (Exception e)
            {
                // The bad string is echoed in the message and the parse error is kept as the inner
                // exception.
                throw new ArgumentException("The URI for querying the Log View API is invalid: '" + baseView.URI + "'", nameof(baseView), e);
            }
        }

        private static void ProcessQueryParameter(string key, string value, StringBuilder sb, IBaseView baseView, DateTimeOffset from, DateTimeOffset to, int searchResultsSize, ref string searchJsonOut, ref FlowSearchJson flowSearchJson)
        {
            switch (key.ToLower())
            {
                case "searchjson":
                    ProcessSearchJsonParameter(value, sb, key, from, to, searchResultsSize, ref searchJsonOut, ref flowSearchJson);
                    break;
                case "logviewid":
                    // Storing the id here has a side effect on the view: LogViewHelper builds its
                    // logviews URLs from baseView.LogViewId.
                    baseView.LogViewId = value;
                    sb.Append(key).Append("=").Append(WebUtility.UrlEncode(value));
                    break;
                default:
                    sb.Append(key).Append("=").Append(WebUtility.UrlEncode(value));
                    break;
            }
        }

        /// <summary>
        /// Overrides the page size, sets the page to 1 and sets the From/To range, both on the
        /// typed FlowSearchJson returned through the out and on a JObject copy used for the URL.
        /// Editing the JObject keeps every property of the original JSON, including ones
        /// FlowSearchJson would not round-trip.
        /// </summary>
        private static void ProcessSearchJsonParameter(string value, StringBuilder sb, string key, DateTimeOffset from, DateTimeOffset to, int searchResultsSize, ref string searchJsonOut, ref FlowSearchJson flowSearchJson)
        {
            flowSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(value);
            
            // searchResultsSize is written as given, so the default 0 from the short FixUri
            // overload is sent as NumberOfItems=0.
            flowSearchJson.NumberOfItems = searchResultsSize;
            flowSearchJson.Page = 1;
            flowSearchJson.From = from;
            flowSearchJson.To = to;
            
            // Do the same with classes from Newtonsoft when it comes to material response
            var jObj = JObject.Parse(value);
            // Property lookups in the JObject are case-sensitive, so only properties spelled
            // exactly "To" and "From" are replaced, and otherwise new ones are added.
            UpdateJsonProperty(jObj, "To", to);
            UpdateJsonProperty(jObj, "From", from);
            jObj["NumberOfItems"] = searchResultsSize;
            jObj["Page"] = 1;
            // This compact form is what goes into the URL, URL-encoded. The entity-escaped form
            // below goes only to the out parameter.
            var modifiedSearchJson = jObj.ToString(Formatting.None);
            
            searchJsonOut = SerializeJsonForOutput(jObj);
            sb.Append(key).Append("=").Append(WebUtility.UrlEncode(modifiedSearchJson));
        }

        private static void UpdateJsonProperty(JObject jObj, string propertyName, object value)
        {
            if (jObj[propertyName] != null)
            {
                jObj[propertyName] = JToken.FromObject(value);
            }
            else
            {
                jObj.Add(propertyName, JToken.FromObject(value));
            }
        }

        /// <summary>
        /// Serializes the object on a single line and replaces each double quote with the entity
        /// &amp;#x22;. For example, {"Page":1} becomes {&amp;#x22;Page&amp;#x22;:1}.
        /// </summary>
        private static string SerializeJsonForOutput(JObject jObj)
        {
            StringBuilder sb = new StringBuilder();
            
            using (StringWriter sr = new StringWriter(sb))
            {
                using (JsonTextWriter jtw = new JsonTextWriter(sr))
                {
                    jtw.QuoteChar = '"';
                    JsonSerializer ser = new JsonSerializer();
                    ser.Serialize(jtw, jObj);
                }
            }
            
            return sb.ToString().Replace("\"", "&#x22;");
        }

        private static string BuildFinalUri(Uri uri, StringBuilder queryString)
        {
            if ((uri.Scheme == "http" && uri.Port != 80) || (uri.Scheme == "https" && uri.Port != 443))
            {
                return $"{uri.Scheme}://{uri.Host}:{uri.Port}{uri.AbsolutePath}{queryString}";
            }
            
            return $"{uri.Scheme}://{uri.Host}{uri.AbsolutePath}{queryString}";
        }

        /// <summary>
        /// Returns true as soon as a searchjson parameter, matched case-insensitively, has a
        /// non-empty GroupBy list. It returns false when there is no such parameter or when GroupBy
        /// is null or empty.
        /// </summary>
        public static bool IsGroupBy(string logViewUri)
        {
            var uri = new Uri(logViewUri);
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            var queryString = new StringBuilder("?");
            foreach (string key in queryParams.AllKeys)
            {
                if (queryString.Length != 1)
                {
                    queryString.Append("&");
                }
                if (key.ToLower() == "searchjson")
                {
                    var parsedSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(queryParams[key]);
                    if (parsedSearchJson.GroupBy != null && parsedSearchJson.GroupBy.Count > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    queryString.Append(key).Append("=").Append(queryParams[key]);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the GroupBy of the first searchjson parameter, which may be null if the JSON has
        /// none. An empty list means only that the URI had no searchjson parameter.
        /// </summary>
        public static List<FlowSearchGroupBy> GetGroupBy(string logViewUri)
        {
            var uri = new Uri(logViewUri);
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            var queryString = new StringBuilder("?");
            foreach (string key in queryParams.AllKeys)
            {
                if (queryString.Length != 1)
                {
                    queryString.Append("&");
                }
                if (key.ToLower() == "searchjson")
                {
                    var parsedSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(queryParams[key]);
                    return parsedSearchJson.GroupBy;
                }
                else
                {
                    queryString.Append(key).Append("=").Append(queryParams[key]);
                }
            }

            return new List<FlowSearchGroupBy>();
        }

        /// <summary>
        /// The decision follows a fixed precedence: locked group-by fields always mean lazy
        /// loading, then a lazyLoading query value that parses as a bool, then the log view's own
        /// setting.
        /// </summary>
        internal static bool IsGroupByLazyLoading(LogView logView, string uri)
        {
            // If fields for Group By are locked = always lazy loading.
            if (logView.LockGroupByFields) return true;

            // Has a setting in the Agent Job URI been used?
            bool lazyLoading;

            Url url = new Url(uri);
            if (url.QueryParams.TryGetFirst("lazyLoading", out object queryParam1))
            {
                // Only text that bool.TryParse accepts counts, such as "true" or "False". A value
                // like "yes" or "1" falls through to logView.GroupByLazyLoading.
                if (bool.TryParse((string)queryParam1, out lazyLoading))
                {
                    return lazyLoading;
                }
            }

            // else read from the LogView response
            return logView.GroupByLazyLoading;
        }
    }
}
