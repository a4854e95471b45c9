/*
 * Rewrites search URIs for a log search Web API and reads settings back out of them, working
 * mainly on the JSON object carried in the searchJson query parameter. FixUri validates the
 * configured view URI with CreateUri and ClassifyLogViewUri, then rebuilds the query one parameter
 * at a time. The searchJson parameter gets the caller's window, page and item count, and the
 * logViewId parameter is copied back onto the view. The public filter, window and group methods
 * all pass through RewriteSearchJson. That method edits only the searchJson parameter in the raw
 * URI text and gives back the input URI whenever its transform returns null. The Get and Is
 * methods only read from the URI and never change it.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Web;

using Flurl;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
///     Helper for building Flow Search API URIs and queries.
/// </summary>
public static class FlowSearchHelper
{
    private const int EventDetailFilterType = 1;
    private const int LogicalOperatorAnd = 1;
    private const int LogicalOperatorOr = 2;
    private const int MathematicalOperatorEquals = 1;

    /// <summary>
    ///     Event detail id of the Log API's 'ApplicationInterchangeId' filter.
    /// </summary>
    public const int ApplicationInterchangeIdEventDetail = 12;

    /// <summary>
    ///     Event detail ids searched for the Log Event's source message type.
    /// </summary>
    public static readonly int[] MessageTypeEventDetails =
    {
        26,
        18
    };

    public static string FixUri(IBaseView baseView,
        DateTimeOffset from,
        DateTimeOffset to,
        int maxNumberOfItems,
        int page = 1)
    {
        return FixUri(baseView, from, to, maxNumberOfItems, out _, out _, page);
    }

    public static string FixUri(IBaseView baseView,
        DateTimeOffset from,
        DateTimeOffset to,
        int maxNumberOfItems,
        out string searchJsonOut,
        out FlowSearchJson flowSearchJson,
        int page = 1)
    {
        flowSearchJson = null;
        searchJsonOut = "null";

        // CreateUri throws before any query work is done, so a bad view URI never produces a
        // partial result or touches baseView.
        var uri = CreateUri(baseView);
        var queryParameters = HttpUtility.ParseQueryString(uri.Query);
        // The builder starts with "?", so a length of 1 means no parameter has been written yet.
        // This is how the loop puts "&" before every parameter except the first. If the URI has no
        // usable parameters, the result ends with a bare "?".
        var queryStringBuilder = new StringBuilder("?");

        foreach (var key in queryParameters.AllKeys)
        {
            // ParseQueryString files a segment without "=" under a null key. The loop skips such
            // segments before any "&" is added, so they vanish from the rebuilt URI.
            if (key == null)
            {
                continue;
            }

            if (queryStringBuilder.Length != 1)
            {
                queryStringBuilder.Append("&");
            }

            // Both out values stay "null" and null unless a searchJson parameter is present. If
            // several are present, the last one processed wins.
            ProcessQueryParameter(key,
                queryParameters[key] ?? string.Empty,
                queryStringBuilder,
                baseView,
                from,
                to,
                maxNumberOfItems,
                page,
                ref searchJsonOut,
                ref flowSearchJson);
        }

        return BuildFinalUri(uri, queryStringBuilder);
    }

    /// <summary>
    ///     Builds the output search JSON of <see cref="FixUri(IBaseView, DateTimeOffset, DateTimeOffset, int, int)" />, but with the `TimeIntervalId` property removed.
    /// </summary>
    public static string BuildSpanLinkSearchJson(IBaseView baseView,
        DateTimeOffset from,
        DateTimeOffset to,
        int maxNumberOfItems)
    {
        // FixUri sets searchJsonOut to the literal text "null" when it finds no searchJson
        // parameter. That text is the signal checked on the next line.
        var logViewUri = FixUri(baseView, from, to, maxNumberOfItems, out var searchJsonOut, out _);

        if (searchJsonOut == "null")
        {
            return searchJsonOut;
        }

        var searchJson = HttpUtility.ParseQueryString(new Uri(logViewUri).Query)["searchJson"];

        if (searchJson == null)
        {
            return searchJsonOut;
        }

        // With DateParseHandling.None, the From and To strings written by FixUri stay plain
        // strings and are not turned back into date tokens. This keeps their text unchanged when
        // they are written out again.
        using var reader = new JsonTextReader(new StringReader(searchJson))
        {
            DateParseHandling = DateParseHandling.None
        };

        var jObj = JObject.Load(reader);

        // If TimeIntervalId is absent, Remove returns false, and the entity-escaped JSON from
        // FixUri is returned as it is.
        return jObj.Remove("TimeIntervalId") ? SerializeJsonForOutput(jObj) : searchJsonOut;
    }

    private static Uri CreateUri(IBaseView baseView)
    {
        Uri uri;

        try
        {
            // A null URI becomes an empty string, which the Uri constructor rejects. So a missing
            // URI also ends up as the ArgumentException below, with the original error as its
            // inner exception.
            uri = new Uri(baseView.URI ?? string.Empty);
        }
        catch (Exception ex)
        {
            throw new ArgumentException($"The URI for querying the Log View API is invalid: '{baseView.URI}'", nameof(baseView), ex);
        }

        // This runs only after the constructor has accepted the URI as absolute. So the null that
        // ClassifyLogViewUri returns for unparsable input cannot be reached from here.
        if (ClassifyLogViewUri(baseView.URI) is { } reason)
        {
            throw new FlowSearchRequestException(reason, DescribeUriProblem(reason, baseView.URI));
        }

        return uri;
    }

    /// <summary>
    ///     Classifies a Log View URI that cannot be a Flow Search request target; <c>null</c> when the URI is an acceptable search URI.
    /// </summary>
    public static FlowSearchFailureReason? ClassifyLogViewUri(string uri)
    {
        // Input that is not absolute is left for the caller to reject. It is not counted as a
        // failure reason.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
        {
            return null;
        }

        if (IsLogViewPagePath(parsed.AbsolutePath))
        {
            return FlowSearchFailureReason.LogViewPageUrl;
        }

        var queryParameters = HttpUtility.ParseQueryString(parsed.Query);

        // The key is matched without regard to case, so "SearchJSON" counts as present. Any
        // parameter named searchJson is enough, even an empty one.
        return queryParameters.AllKeys.Any(key => string.Equals(key, "searchJson", StringComparison.OrdinalIgnoreCase))
            ? null
            : FlowSearchFailureReason.MissingSearchJson;
    }

    private static bool IsLogViewPagePath(string path)
    {
        // Both a path inside /Log/LogView/ and a path ending in /Log/LogView match, in any letter
        // case. For example, "/App/Log/LogView" and "/app/log/logview/5" both count as the page
        // URL.
        return path.Contains("/Log/LogView/", StringComparison.OrdinalIgnoreCase)
               || path.EndsWith("/Log/LogView", StringComparison.OrdinalIgnoreCase);
    }

    private static string DescribeUriProblem(FlowSearchFailureReason reason, string uri)
    {
        return reason switch
        {
            FlowSearchFailureReason.LogViewPageUrl => $"The configured Log View API URI is the Log View web page url, not the Web API search URI: '{uri}'",
            _ => $"The configured Log View API URI carries no 'searchJson', so it is not a Web API search URI: '{uri}'"
        };
    }

    private static void ProcessQueryParameter(string key,
        string value,
        StringBuilder sb,
        IBaseView baseView,
        DateTimeOffset from,
        DateTimeOffset to,
        int maxNumberOfItems,
        int page,
        ref string searchJsonOut,
        ref FlowSearchJson flowSearchJson)
    {
        // Keys are matched in lower case, so "SearchJson" and "LOGVIEWID" are handled too. The
        // original spelling of the key is still the one written back.
        switch (key.ToLower())
        {
            case "searchjson":
                ProcessSearchJsonParameter(value, sb, key, from, to, maxNumberOfItems, page, ref searchJsonOut, ref flowSearchJson);
                break;

            case "logviewid":
                // This overwrites the view's LogViewId as a side effect of rebuilding the URI. It
                // happens on every FixUri call, including the calls made by
                // BuildSpanLinkSearchJson.
                baseView.LogViewId = value;
                sb.Append(key)
                    .Append("=")
                    .Append(WebUtility.UrlEncode(value));
                break;

            default:
                // ParseQueryString has already URL-decoded this value, so it is encoded again
                // before it is appended.
                sb.Append(key)
                    .Append("=")
                    .Append(WebUtility.UrlEncode(value));
                break;
        }
    }

    private static void ProcessSearchJsonParameter(string value,
        StringBuilder sb,
        string key,
        DateTimeOffset from,
        DateTimeOffset to,
        int maxNumberOfItems,
        int page,
        ref string searchJsonOut,
        ref FlowSearchJson flowSearchJson)
    {
        // The typed object is returned to callers through the out parameter. The JSON text itself
        // is rebuilt from the JObject below, so properties that FlowSearchJson does not model are
        // kept.
        flowSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(value) ?? throw new InvalidOperationException("Failed to deserialize the searchJson query parameter.");
        flowSearchJson.NumberOfItems = maxNumberOfItems;
        flowSearchJson.Page = page;
        flowSearchJson.From = from;
        flowSearchJson.To = to;

        var jObj = JObject.Parse(value);
        // To is written before From. Each is replaced in place when present or added at the end
        // when absent.
        UpdateJsonProperty(jObj, nameof(FlowSearchJson.To), to);
        UpdateJsonProperty(jObj, nameof(FlowSearchJson.From), from);
        jObj[nameof(FlowSearchJson.NumberOfItems)] = maxNumberOfItems;
        jObj[nameof(FlowSearchJson.Page)] = page;

        // The compact JSON is URL-encoded into the URI. The caller gets a separate copy with
        // entity-escaped quotes through searchJsonOut.
        var rawJson = jObj.ToString(Formatting.None);
        searchJsonOut = SerializeJsonForOutput(jObj);

        sb.Append(key)
            .Append("=")
            .Append(WebUtility.UrlEncode(rawJson));
    }

    private static void UpdateJsonProperty(JObject jObj, string propertyName, object value)
    {
        // JObject.Add throws when the property already exists, so existing properties are assigned
        // and new ones are added.
        if (jObj[propertyName] != null)
        {
            jObj[propertyName] = JToken.FromObject(value);
        }
        else
        {
            jObj.Add(propertyName, JToken.FromObject(value));
        }
    }

    private static string SerializeJsonForOutput(JObject jObj)
    {
        var sb2 = new StringBuilder();

        using (var stringWriter = new StringWriter(sb2))
        using (var jsonWriter = new JsonTextWriter(stringWriter))
        {
            // After serializing, every double quote is replaced with the HTML hex entity &#x22;.
            // For example, {"Page":1} becomes {&#x22;Page&#x22;:1}.
            jsonWriter.QuoteChar = '"';
            var jsonSerializer = new JsonSerializer();
            jsonSerializer.Serialize(jsonWriter, jObj);
        }

        return sb2.ToString().Replace("\"", "&#x22;");
    }

    private static string BuildFinalUri(Uri uri, StringBuilder queryString)
    {
        var hasNonDefaultPort =
            uri.Scheme == "http" && uri.Port != 80 ||
            uri.Scheme == "https" && uri.Port != 443;

        if (hasNonDefaultPort)
        {
            return $"{uri.Scheme}://{uri.Host}:{uri.Port}{uri.AbsolutePath}{queryString}";
        }

        return $"{uri.Scheme}://{uri.Host}{uri.AbsolutePath}{queryString}";
    }

    /// <summary>
    ///     Gets the Log View id carried by a Log API URI, or <c>null</c> if the URI carries none.
    /// </summary>
    public static string GetLogViewId(string logViewUri)
    {
        if (!Uri.TryCreate(logViewUri, UriKind.Absolute, out var uri))
        {
            return null;
        }

        var queryParameters = HttpUtility.ParseQueryString(uri.Query);
        // The key is found without regard to case, and the value is read back with the key's
        // actual spelling.
        var key = queryParameters.AllKeys.FirstOrDefault(k => string.Equals(k, "logViewId", StringComparison.OrdinalIgnoreCase));

        return key != null ? queryParameters[key] : null;
    }

    /// <summary>
    ///     Gets the TimeIntervalId carried by a Log API URI's search JSON, or <c>null</c> when the search JSON carries no valid TimeIntervalId.
    /// </summary>
    public static int? GetTimeIntervalId(string logViewUri)
    {
        if (!Uri.TryCreate(logViewUri, UriKind.Absolute, out var uri))
        {
            return null;
        }

        var queryParameters = HttpUtility.ParseQueryString(uri.Query);
        var key = queryParameters.AllKeys.FirstOrDefault(k => string.Equals(k, "searchJson", StringComparison.OrdinalIgnoreCase));
        var searchJson = key == null ? null : queryParameters[key];

        if (string.IsNullOrWhiteSpace(searchJson))
        {
            return null;
        }

        try
        {
            var token = JObject.Parse(searchJson)["TimeIntervalId"];

            // Only a whole-number token from 1 to int.MaxValue is accepted. For example, 5 gives
            // 5, while "5" as a string, 0, or 3000000000 each give null.
            if (token is not { Type: JTokenType.Integer } || token.Value<long>() is <= 0 or > int.MaxValue)
            {
                return null;
            }

            return token.Value<int>();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    ///     Determines whether the search JSON carried by a Log API URI selects a GroupBy field.
    /// </summary>
    public static bool IsGroupBy(string logViewUri)
    {
        return GetGroupBy(logViewUri).Count > 0;
    }

    /// <summary>
    ///     The GroupBy fields carried by a Log API URI's search JSON.
    /// </summary>
    public static List<FlowSearchGroupBy> GetGroupBy(string logViewUri)
    {
        // Unlike the Get methods above, this uses the Uri constructor, so a URI that is not
        // absolute throws here instead of returning an empty list.
        var queryParameters = HttpUtility.ParseQueryString(new Uri(logViewUri).Query);

        foreach (var key in queryParameters.AllKeys)
        {
            if (!string.Equals(key, "searchJson", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var searchJson = JsonConvert.DeserializeObject<FlowSearchJson>(queryParameters[key] ?? string.Empty);

            // The first searchJson key decides the result. A JSON null or a missing GroupBy gives
            // an empty list.
            return searchJson?.GroupBy ?? [];
        }

        return [];
    }

    /// <summary>
    ///     Determines whether the Monitor View's GroupBy is lazy loaded. A view with locked GroupBy fields, or Log API 7 or later, always is. Otherwise the 'lazyLoading' attribute given in the Log API URI; <c>false</c> when the URI carries no attribute.
    /// </summary>
    public static bool IsGroupByLazyLoading(LogView logView, string uri, bool isLogApiV7OrLater)
    {
        // Locked GroupBy fields or Log API 7 or later force lazy loading before the URI is parsed
        // at all.
        if (logView.LockGroupByFields || isLogApiV7OrLater)
        {
            return true;
        }

        var flurlUri = new Url(uri);

        // Only the first lazyLoading value counts, and bool.TryParse ignores letter case. For
        // example, "TRUE" gives true, while "yes" or "1" gives false.
        return flurlUri.QueryParams.TryGetFirst("lazyLoading", out var lazyLoading) && bool.TryParse((string)lazyLoading, out var value) && value;
    }

    /// <summary>
    ///     Adds a filter group requiring a source message type to the given events search JSON. The filter group is appended to the view's existing filter groups.
    /// </summary>
    /// <param name="eventsUri">The Log API URI of the view's events search.</param>
    /// <param name="messageTypeNames">Message type names; any one of them matches.</param>
    /// <returns>The URI with the message type filter added; <paramref name="eventsUri" /> unchanged when the URI carries no events search JSON.</returns>
    public static string AddMessageTypeFilter(string eventsUri, IReadOnlyList<string> messageTypeNames)
    {
        return AddEventDetailFilter(eventsUri, MessageTypeEventDetails, messageTypeNames);
    }

    /// <summary>
    ///     Adds a filter group requiring event details of any of the given event detail ids to equal any one of the given values to the given events search JSON. The filter group is appended to the view's existing filter groups.
    /// </summary>
    /// <returns>The URI with the filter added; <paramref name="uri" /> unchanged when the URI carries no events search JSON.</returns>
    public static string AddEventDetailFilter(string uri, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
    {
        // With no ids or no values, the filter would have no conditions, so the URI is returned
        // unchanged.
        return eventDetailIds.Count == 0 || values.Count == 0
            ? uri
            : RewriteSearchJson(uri, searchJson => AppendEventDetailFilterGroup(searchJson, eventDetailIds, values));
    }

    /// <summary>
    ///     Removes the filter group that <see cref="AddEventDetailFilter" /> appended for the given event detail ids and values.
    /// </summary>
    /// <returns>The URI without the filter; <paramref name="uri" /> unchanged when the URI carries no events search JSON or no matching filter group.</returns>
    public static string RemoveEventDetailFilter(string uri, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
    {
        // The list checks match AddEventDetailFilter, so a call that added nothing also removes
        // nothing.
        return eventDetailIds.Count == 0 || values.Count == 0
            ? uri
            : RewriteSearchJson(uri, searchJson => RemoveEventDetailFilterGroup(searchJson, eventDetailIds, values));
    }

    /// <summary>
    ///     Sets the From and To search window on a search JSON.
    /// </summary>
    /// <returns>The URI with the window set; <paramref name="uri" /> unchanged when the URI carries no search JSON.</returns>
    public static string SetSearchWindow(string uri, DateTimeOffset from, DateTimeOffset to)
    {
        return RewriteSearchJson(uri, searchJson =>
        {
            // The JSON is reparsed here with default date handling. From and To are then replaced
            // by the new values, so how the old dates were parsed does not affect the result.
            var jObj = JObject.Parse(searchJson);
            UpdateJsonProperty(jObj, nameof(FlowSearchJson.From), from);
            UpdateJsonProperty(jObj, nameof(FlowSearchJson.To), to);

            return jObj.ToString(Formatting.None);
        });
    }

    /// <summary>
    ///     Gets the number of items a Flow Search request returns, from the search JSON given in the request URI.
    /// </summary>
    /// <returns>The NumberOfItems search property; <c>null</c> if the URI carries no search JSON.</returns>
    public static int? GetNumberOfItems(string uri)
    {
        // Unlike GetTimeIntervalId, the parameter is looked up by its exact name. A NumberOfItems
        // that is missing or null gives null.
        var searchJson = HttpUtility.ParseQueryString(new Uri(uri).Query)["searchJson"];

        if (string.IsNullOrWhiteSpace(searchJson))
        {
            return null;
        }

        var token = JObject.Parse(searchJson)[nameof(FlowSearchJson.NumberOfItems)];

        return token?.Value<int?>();
    }

    /// <summary>
    ///     Gets an events search JSON without the group filters (the GroupCountFilter and the post group filter groups), leaving the search window and the non group filters untouched.
    /// </summary>
    /// <param name="eventsUri">The Log API URI of the view's events search.</param>
    /// <returns>The URI without the group filters; <paramref name="eventsUri" /> unchanged when the URI carries no events search JSON or the search JSON carries no group filters.</returns>
    public static string RemoveGroupFilters(string eventsUri)
    {
        return RewriteSearchJson(eventsUri, ResetGroupFilters);
    }

    private static string ResetGroupFilters(string searchJson)
    {
        var jObj = JObject.Parse(searchJson);
        var changed = false;

        // GroupCountFilter is reset only when From or To is nonzero, with a missing or null field
        // counting as zero. An already cleared filter therefore does not mark the JSON as changed.
        if (jObj["GroupCountFilter"] is JObject groupCountFilter
            && ((groupCountFilter["From"]?.Value<int?>() ?? 0) != 0
                || (groupCountFilter["To"]?.Value<int?>() ?? 0) != 0))
        {
            jObj["GroupCountFilter"] = new JObject { ["From"] = 0, ["To"] = 0 };
            changed = true;
        }

        if (jObj["PostGroupFilterGroups"] is JArray postGroupFilterGroups && postGroupFilterGroups.Count > 0)
        {
            jObj["PostGroupFilterGroups"] = new JArray();
            changed = true;
        }

        // Returning null makes RewriteSearchJson give back the original URI string exactly, with
        // no re-encoding.
        return changed ? jObj.ToString(Formatting.None) : null;
    }

    /// <summary>
    ///     Rewrites the searchJson query parameter of a Log API URI by a transform returning the rewritten search JSON or <c>null</c> to leave it unchanged.
    /// </summary>
    /// <returns>The rewritten URI; <paramref name="uri" /> unchanged when the URI carries no searchJson parameter or the transform returned <c>null</c>.</returns>
    private static string RewriteSearchJson(string uri, Func<string, string> rewrite)
    {
        // This works on the raw text instead of a parsed query, so every parameter except
        // searchJson keeps its exact encoding and order.
        var queryStart = uri.IndexOf('?');

        if (queryStart < 0)
        {
            return uri;
        }

        var parameters = uri[(queryStart + 1)..].Split('&');

        for (var i = 0; i < parameters.Length; i++)
        {
            var equals = parameters[i].IndexOf('=');

            // Only the first searchJson parameter is rewritten, whichever way its name is cased.
            // Segments without "=" are passed over.
            if (equals < 0 || !parameters[i][..equals].Equals("searchJson", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // WebUtility.UrlDecode also turns "+" into a space, so a searchJson that was
            // form-encoded decodes correctly.
            var searchJson = WebUtility.UrlDecode(parameters[i][(equals + 1)..]);

            if (string.IsNullOrWhiteSpace(searchJson) || rewrite(searchJson) is not { } rewritten)
            {
                return uri;
            }

            // The name and "=" are kept as written, and only the value is replaced by the
            // re-encoded JSON.
            parameters[i] = string.Concat(parameters[i].AsSpan(0, equals + 1), WebUtility.UrlEncode(rewritten));

            return string.Concat(uri.AsSpan(0, queryStart + 1), string.Join('&', parameters));
        }

        return uri;
    }

    private static string AppendEventDetailFilterGroup(string searchJson, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
    {
        var jObj = JObject.Parse(searchJson);

        // A missing FilterGroups, or one that is not an array, is replaced by a new empty array,
        // which the new group is then appended to.
        if (jObj["FilterGroups"] is not JArray filterGroups)
        {
            filterGroups = [];
            jObj["FilterGroups"] = filterGroups;
        }

        var filters = new JArray();

        // Every id is paired with every value. For example, the message type ids 26 and 18 with
        // the values "A" and "B" give four filters ordered 0 to 3. The first filter uses the And
        // operator and the rest use Or, so any one pair matches.
        foreach (var eventDetailId in eventDetailIds)
        {
            foreach (var value in values)
            {
                filters.Add(new JObject
                {
                    ["Order"] = filters.Count,
                    ["Id"] = eventDetailId,
                    ["Type"] = EventDetailFilterType,
                    ["Operator"] = filters.Count == 0 ? LogicalOperatorAnd : LogicalOperatorOr,
                    ["MathematicalOperatorId"] = MathematicalOperatorEquals,
                    ["PostGroupOperatorId"] = 0,
                    ["Value"] = value
                });
            }
        }

        // The group's Order comes after the highest Order already present among the top-level
        // groups, so existing groups keep their positions.
        filterGroups.Add(new JObject
        {
            ["Order"] = NextFilterGroupOrder(filterGroups),
            ["Operator"] = LogicalOperatorAnd,
            ["FilterGroups"] = new JArray(),
            ["Filters"] = filters
        });

        return jObj.ToString(Formatting.None);
    }

    private static string RemoveEventDetailFilterGroup(string searchJson, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
    {
        var root = JObject.Parse(searchJson);

        if (root["FilterGroups"] is not JArray filterGroups)
        {
            return null;
        }

        // Groups are removed only when all of their filters' ids are among the GroupBy event
        // details. That set is built once and reused through the recursive search.
        var groupByEventDetails = GroupByEventDetails(root);

        return RemoveEventDetailFilterGroup(filterGroups, eventDetailIds, values, groupByEventDetails)
            ? root.ToString(Formatting.None)
            : null;
    }

    private static bool RemoveEventDetailFilterGroup(JArray filterGroups, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values, HashSet<int> groupByEventDetails)
    {
        // A copy of the list is iterated, because Remove detaches the token from the live array.
        // At most one group is removed, searching depth first through nested FilterGroups.
        foreach (var filterGroup in filterGroups.ToList())
        {
            if (IsEventDetailFilterGroup(filterGroup, eventDetailIds, values)
                && filterGroup["Filters"]!.All(filter => groupByEventDetails.Contains(filter["Id"]?.Value<int>() ?? -1)))
            {
                filterGroup.Remove();

                return true;
            }

            if (filterGroup["FilterGroups"] is JArray childFilterGroups
                && RemoveEventDetailFilterGroup(childFilterGroups, eventDetailIds, values, groupByEventDetails))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     The event detail ids the search JSON's GroupBy selects.
    /// </summary>
    private static HashSet<int> GroupByEventDetails(JObject root)
    {
        // Only GroupBy entries with the event detail type count. An entry without an Id adds -1,
        // which a filter with no Id also maps to in the removal check.
        return root["GroupBy"] is JArray groupBy
            ? new HashSet<int>(groupBy
                .Where(entry => entry["Type"]?.Value<int>() == EventDetailFilterType)
                .Select(entry => entry["Id"]?.Value<int>() ?? -1))
            : [];
    }

    private static bool IsEventDetailFilterGroup(JToken filterGroup, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
    {
        // The count has to equal ids times values, so a group with extra or missing filters is
        // never taken for the one AddEventDetailFilter appended. For example, 2 ids and 2 values
        // need exactly 4 filters.
        if (filterGroup["Filters"] is not JArray filters || filters.Count != eventDetailIds.Count * values.Count)
        {
            return false;
        }

        // Every id and value pair needs some filter with the event detail type, that id and
        // exactly that value, compared case-sensitively. Operators and order are not checked.
        return eventDetailIds.All(eventDetailId => values.All(value => filters.Any(filter =>
            filter["Type"]?.Value<int>() == EventDetailFilterType
            && filter["Id"]?.Value<int>() == eventDetailId
            && string.Equals(filter["Value"]?.Value<string>(), value, StringComparison.Ordinal))));
    }

    private static int NextFilterGroupOrder(JArray filterGroups)
    {
        // A missing Order counts as 0. For example, existing orders 1 and 3 give 4, and an empty
        // array gives 1.
        var nextOrder = 0;

        foreach (var existingFilterGroup in filterGroups)
        {
            nextOrder = Math.Max(nextOrder, existingFilterGroup["Order"]?.Value<int>() ?? 0);
        }

        return nextOrder + 1;
    }
}
