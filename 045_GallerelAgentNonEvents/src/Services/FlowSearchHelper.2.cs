using System.Collections.Specialized;
using System.Text;

using Flurl;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Common.Http.Resilience;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Helper class for working with FlowSearch API queries.
/// </summary>
public static class FlowSearchHelper
{
   // Filter type of an EventDetail filter in the searchJson //
   private const int EventDetailFilterType = 1;

   // Logical operators of a searchJson filter //
   private const int LogicalOperatorAnd = 1;
   private const int LogicalOperatorOr = 2;

   // Mathematical operator 'Equals' of a searchJson filter //
   private const int MathematicalOperatorEquals = 1;

   // EventDetailIds of the 'MessageType' property //
   public static readonly int[] MessageTypeEventDetails = [26, 18];

   // EventDetailId of the 'ApplicationInterchangeId' property //
   public const int ApplicationInterchangeIdEventDetail = 12;

   // Fix the URI by appending the necessary query parameters //
   public static string FixUri(IBaseView baseView, DateTimeOffset from, DateTimeOffset to, int maxNumberOfItems, int page = 1)
   {
      // Callers that do not need the searchJson for logging use this overload; both out values are
      // discarded.
      return FixUri(baseView, from, to, maxNumberOfItems, out _, out _, page);
   }

   // Fix the URI by appending the necessary query parameters, and return the searchJson for logging. //
   public static string FixUri(IBaseView baseView, DateTimeOffset from, DateTimeOffset to, int maxNumberOfItems, out string searchJsonOut, out FlowSearchJson? flowSearchJson, int page = 1)
   {
      // Defaults when the URI has no searchJson parameter: the deserialized json stays null and
      // the logged text is the literal "null".
      flowSearchJson = null;
      searchJsonOut = "null";

      // First create a Uri object from the baseView.URI //
      var uri = CreateUri(baseView);
      // ParseQueryString decodes the values, so every value is encoded again when it is appended to
      // sb below.
      NameValueCollection queryParameters = System.Web.HttpUtility.ParseQueryString(uri.Query);

      var sb = new StringBuilder("?");
      foreach (string? key in queryParameters.AllKeys)
      {
         // A query part without '=' gives a null key in AllKeys; it is dropped from the rebuilt
         // query.
         if (key is null)
            continue;

         // The builder starts as "?", so length 1 means no parameter has been written yet and no
         // '&' is needed.
         if (sb.Length != 1)
         {
            sb.Append('&');
         }

         // Parameter order is kept; each key's value is the comma-joined value of its repeated
         // entries.
         ProcessQueryParameter(key, queryParameters[key] ?? string.Empty, sb, baseView, from, to, maxNumberOfItems, page, ref searchJsonOut, ref flowSearchJson);
      }

      // The original query is discarded; only the rebuilt sb becomes the query string.
      return BuildFinalUri(uri, sb);
   }

   /// <summary>
   /// Validates the baseView.URI and returns the matching Uri - throws FlowSearchRequestException
   /// before anything is sent for a URI that is not a Log API search URI.
   /// </summary>
   private static Uri CreateUri(IBaseView baseView)
   {
      Uri result;
      try
      {
         // A null URI becomes the empty string, which the Uri constructor rejects, so it ends in
         // the ArgumentException below.
         result = new(baseView.URI ?? string.Empty);
      }
      catch (Exception ex)
      {
         throw new ArgumentException($"The URI for querying the Log View API is invalid: '{baseView.URI}'", nameof(baseView), ex);
      }

      // Runs only after the Uri parsed, so a reason here always means a parsable URI that is not a
      // search URI.
      if (ClassifyLogViewUri(baseView.URI) is { } reason)
      {
         throw new FlowSearchRequestException(reason, DescribeUriProblem(reason, baseView.URI));
      }

      return result;
   }

   /// <summary>
   /// The structural validation of a Log View API URI.
   /// None (null) when the URI is a Log API search URI or cannot be parsed, otherwise the reason it is not a Log API search URI.
   /// </summary>
   public static FlowSearchFailureReason? ClassifyLogViewUri(string? uri)
   {
      // An unparsable URI is explained by CreateUri's own ArgumentException //
      if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri? logViewUri))
      {
         // Returning null here keeps an unparsable URI from being reported as a web page or a
         // missing searchJson.
         return null;
      }

      NameValueCollection queryParameters = System.Web.HttpUtility.ParseQueryString(logViewUri.Query);

      // The searchJson is validated by ProcessSearchJsonParameter itself, where it is deserialized and enriched //
      if (queryParameters.AllKeys.Any(key => string.Equals(key, "searchJson", StringComparison.OrdinalIgnoreCase)))
      {
         // Any URI that has a searchJson key counts as a search URI, whatever its path.
         return null;
      }

      // A path containing '/Log/LogView' is the Log View web page, compared case-insensitively //
      return logViewUri.AbsolutePath.Contains("/Log/LogView", StringComparison.OrdinalIgnoreCase)
         ? FlowSearchFailureReason.LogViewPageUrl
         : FlowSearchFailureReason.MissingSearchJson;
   }

   /// <summary>
   /// Both messages include the configured URI, so the log shows the exact link that was rejected.
   /// </summary>
   private static string DescribeUriProblem(FlowSearchFailureReason reason, string? uri) => reason == FlowSearchFailureReason.LogViewPageUrl
      ? $"The configured Log View API URI is the Log View web page url, not the Log API search URI: '{uri}'"
      : $"The configured Log View API URI carries no 'searchJson', so it is not a Log API search URI: '{uri}'";

   /// <summary>
   /// Adds the query parameter to the query string, updated where needed.
   /// </summary>
   /// <param name="key">The query parameter key.</param>
   /// <param name="value">The query parameter value.</param>
   /// <param name="sb">The StringBuilder to append to.</param>
   /// <param name="baseView">The IBaseView object.</param>
   /// <param name="from">The from date.</param>
   /// <param name="to">The to date.</param>
   /// <param name="maxNumberOfItems">The maximum number of items.</param>
   /// <param name="page">The page to fetch.</param>
   /// <param name="searchJsonOut">The searchJson for logging.</param>
   /// <param name="flowSearchJson">The deserialized searchJson.</param>
   private static void ProcessQueryParameter(string key, string value, StringBuilder sb, IBaseView baseView, DateTimeOffset from, DateTimeOffset to, int maxNumberOfItems, int page, ref string searchJsonOut, ref FlowSearchJson? flowSearchJson)
   {
      // Keys are matched case-insensitively but written back with their original casing.
      switch (key.ToLower())
      {
         case "searchjson":
            ProcessSearchJsonParameter(value, sb, key, from, to, maxNumberOfItems, page, ref searchJsonOut, ref flowSearchJson);
            break;
         case "logviewid":
            // The view's LogViewId is set from the URI as a side effect of rebuilding it.
            baseView.LogViewId = value; // Update the LogViewId //
            sb.Append(key).Append('=').Append(System.Net.WebUtility.UrlEncode(value));
            break;
         default:
            sb.Append(key).Append('=').Append(System.Net.WebUtility.UrlEncode(value));
            break;
      }
   }

   /// <summary>
   /// Processes the "searchjson" query parameter.
   /// </summary>
   /// <param name="value">The query parameter value.</param>
   /// <param name="sb">The StringBuilder to append to.</param>
   /// <param name="key">The query parameter key.</param>
   /// <param name="from">The from date.</param>
   /// <param name="to">The to date.</param>
   /// <param name="maxNumberOfItems">The maximum number of items.</param>
   /// <param name="page">The page to fetch.</param>
   /// <param name="searchJsonOut">The searchJson for logging.</param>
   /// <param name="flowSearchJson">The deserialized searchJson.</param>
   private static void ProcessSearchJsonParameter(string value, StringBuilder sb, string key, DateTimeOffset from, DateTimeOffset to, int maxNumberOfItems, int page, ref string searchJsonOut, ref FlowSearchJson? flowSearchJson)
   {
      // Malformed JSON throws from Newtonsoft here before the URI is built; a literal null
      // document throws InvalidOperationException.
      FlowSearchJson flowSearchJsonTemp = JsonConvert.DeserializeObject<FlowSearchJson>(value) ?? throw new InvalidOperationException("Failed to deserialize the searchJson query parameter.");
      flowSearchJsonTemp.NumberOfItems = maxNumberOfItems;
      flowSearchJsonTemp.Page = page;
      flowSearchJsonTemp.From = from;
      flowSearchJsonTemp.To = to;
      // The typed copy is for the caller; the URI is built from the JObject below so properties
      // unknown to FlowSearchJson survive.
      flowSearchJson = flowSearchJsonTemp;

      // Overwrite the time span and the paging in the original json //
      JObject json = JObject.Parse(value);
      UpdateJsonProperty(json, nameof(FlowSearchJson.To), to);
      UpdateJsonProperty(json, nameof(FlowSearchJson.From), from);
      // Paging is set directly, while the dates go through UpdateJsonProperty, which also covers a
      // json that has no such property yet.
      json[nameof(FlowSearchJson.NumberOfItems)] = maxNumberOfItems;
      json[nameof(FlowSearchJson.Page)]          = page;

      string searchJson = json.ToString(Formatting.None);
      // The logged form escapes each double quote as the HTML entity &#x22;, so the log text
      // cannot be sent as JSON without undoing that.
      searchJsonOut = SerializeJsonForOutput(json);
      sb.Append(key).Append('=').Append(System.Net.WebUtility.UrlEncode(searchJson));
   }

   // Methods to update the json object with the new values //
   private static void UpdateJsonProperty(JObject jsonObject, string propertyName, object value)
   {
      if (jsonObject[propertyName] is not null)
      {
         // JToken.FromObject stores the DateTimeOffset as a Newtonsoft date token, which keeps its
         // offset.
         jsonObject[propertyName] = JToken.FromObject(value);
      }
      else
      {
         jsonObject.Add(propertyName, JToken.FromObject(value));
      }
   }

   private static string SerializeJsonForOutput(JObject json)
   {
      var jsonStringBuilder = new StringBuilder();
      using (var jsonStringWriter = new StringWriter(jsonStringBuilder))
      {
         using (var jsonTextWriter = new JsonTextWriter(jsonStringWriter) { QuoteChar = '"' })
         {
            var serializer = new JsonSerializer();
            serializer.Serialize(jsonTextWriter, json);
         }
      }

      return jsonStringBuilder.ToString().Replace("\"", "&#x22;");
   }

   /// <summary>
   /// Builds the final URI by appending query parameters to the base URI.
   /// </summary>
   /// <param name="uri">The base URI.</param>
   /// <param name="queryString">The StringBuilder containing query parameters.</param>
   /// <returns>The final URI as a string.</returns>
   private static string BuildFinalUri(Uri uri, StringBuilder queryString)
   {
      bool isHttpWithNonStandardPort  = uri.Scheme == "http" && uri.Port != 80;
      bool isHttpsWithNonStandardPort = uri.Scheme == "https" && uri.Port != 443;

      if (isHttpWithNonStandardPort || isHttpsWithNonStandardPort)
      {
         // User info and fragment of the configured URI are not carried over; only scheme, host,
         // port, path and the new query are.
         return $"{uri.Scheme}://{uri.Host}:{uri.Port}{uri.AbsolutePath}{queryString}";
      }
      else
      {
         return $"{uri.Scheme}://{uri.Host}{uri.AbsolutePath}{queryString}";
      }
   }

   /// <summary>
   /// Checks if the searchJson query parameter in the URI holds any GroupBy entries.
   /// </summary>
   /// <param name="logViewUri">The URI containing the query parameters.</param>
   /// <returns>True if the searchJson has GroupBy entries; otherwise, false.</returns>
   public static bool IsGroupBy(string logViewUri) => GetGroupBy(logViewUri).Count > 0;

   /// <summary>
   /// Gets the GroupBy of the searchJson query parameter.
   /// </summary>
   /// <param name="logViewUri">The URI containing the query parameters.</param>
   /// <returns>The GroupBy entries of the searchJson, or an empty list if there are none or the searchJson parameter is not present.</returns>
   public static List<FlowSearchGroupBy> GetGroupBy(string logViewUri)
   {
      // Throws UriFormatException on a relative or malformed URI, and the deserialize below throws
      // on malformed JSON.
      var uri = new Uri(logViewUri);
      var queryParameters = System.Web.HttpUtility.ParseQueryString(uri.Query);

      foreach (var key in queryParameters.AllKeys)
      {
         if (key is not null && string.Equals(key, "searchJson", StringComparison.OrdinalIgnoreCase))
         {
            var flowSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(queryParameters[key] ?? string.Empty);
            return flowSearchJson?.GroupBy ?? [];
         }
      }

      return [];
   }

   /// <summary>
   /// Checks whether the group-by is to be loaded lazily - always when the LogView has LockGroupByFields,
   /// otherwise as stated by the 'lazyLoading' query parameter of the URI.
   /// </summary>
   /// <param name="logView">The LogView definition.</param>
   /// <param name="uri">The URI containing the query parameters.</param>
   /// <param name="lazyByDefault">The default used when the URI does not state lazyLoading.</param>
   /// <returns>True to use lazy loading; otherwise, false.</returns>
   public static bool IsGroupByLazyLoading(LogView logView, string uri, bool lazyByDefault)
   {
      // A locked group-by forces lazy loading whatever the URI says.
      if (logView.LockGroupByFields)
         return true;

      var url = new Url(uri);
      // A lazyLoading value that is not "true" or "false" falls back to lazyByDefault.
      if (url.QueryParams.TryGetFirst("lazyLoading", out object? foundValue ) && bool.TryParse((string?)foundValue, out var parsResult))
         return parsResult;

      return lazyByDefault;
   }

   /// <summary>
   /// Adds the 'MessageType' names of the messages as a searchJson filter group, one OR'ed filter per
   /// 'MessageType' EventDetailId and name.
   /// </summary>
   /// <param name="eventsUri">The event search URI.</param>
   /// <param name="messageTypeNames">The 'MessageType' names to filter the messages by.</param>
   /// <returns>The event search URI extended with the filter, unchanged when the URI carries no searchJson.</returns>
   public static string AddMessageTypeFilter(string eventsUri, IReadOnlyList<string> messageTypeNames) => AddEventDetailFilter(eventsUri, MessageTypeEventDetails, messageTypeNames);

   /// <summary>
   /// Adds a searchJson filter group for the given EventDetailIds, one OR'ed filter per EventDetailId and value.
   /// </summary>
   public static string AddEventDetailFilter(string uri, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
   {
      // With no ids or no values there is nothing to OR together, so the URI is returned
      // unchanged.
      if (eventDetailIds.Count == 0 || values.Count == 0)
      {
         return uri;
      }

      // Unchanged when the URI carries no searchJson //
      return RewriteSearchJson(uri, searchJson => AppendEventDetailFilterGroup(searchJson, eventDetailIds, values));
   }

   /// <summary>
   /// Removes a filter group added by 'AddEventDetailFilter' for the given EventDetailIds and values from the
   /// searchJson filter groups, provided the EventDetailIds of its filters are grouped by.
   /// </summary>
   public static string RemoveEventDetailFilter(string uri, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
   {
      if (eventDetailIds.Count == 0 || values.Count == 0)
      {
         return uri;
      }

      // Unchanged when the URI carries no searchJson or no such filter group //
      return RewriteSearchJson(uri, searchJson => RemoveEventDetailFilterGroup(searchJson, eventDetailIds, values));
   }

   /// <summary>
   /// Rewrites the 'searchJson' query parameter of an event search URI, leaving the other query parameters as they are.
   /// The URI is returned unchanged when it carries no searchJson or the rewrite returns null.
   /// </summary>
   private static string RewriteSearchJson(string uri, Func<string, string?> rewrite)
   {
      // Parsed by hand rather than through Uri so that every other parameter keeps its exact
      // encoding and order.
      int index = uri.IndexOf('?');
      if (index < 0)
      {
         return uri;
      }

      var queryParameters = uri[(index + 1)..].Split('&');
      for (int i = 0; i < queryParameters.Length; i++)
      {
         int separator = queryParameters[i].IndexOf('=');
         // Only the first searchJson parameter is rewritten; later ones stay as they are.
         if (separator < 0 || !queryParameters[i][..separator].Equals("searchJson", StringComparison.OrdinalIgnoreCase))
         {
            continue;
         }

         string searchJson = System.Net.WebUtility.UrlDecode(queryParameters[i][(separator + 1)..]);
         // A rewrite that returns null, such as finding no group to remove, leaves the URI
         // byte-for-byte unchanged.
         if (string.IsNullOrWhiteSpace(searchJson) || rewrite(searchJson) is not { } rewritten)
         {
            return uri;
         }

         // The key keeps its original casing; only the part after '=' is replaced.
         queryParameters[i] = $"{queryParameters[i].AsSpan(0, separator + 1)}{System.Net.WebUtility.UrlEncode(rewritten)}";
         return $"{uri.AsSpan(0, index + 1)}{string.Join('&', queryParameters)}";
      }

      return uri;
   }

   private static string AppendEventDetailFilterGroup(string searchJson, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
   {
      JObject root = JObject.Parse(searchJson);
      // A missing or non-array FilterGroups is replaced by a new empty array.
      if (root["FilterGroups"] is not JArray filterGroups)
      {
         filterGroups = [];
         root["FilterGroups"] = filterGroups;
      }

      var filters = new JArray();
      foreach (var eventDetailId in eventDetailIds)
      {
         foreach (var value in values)
         {
            // Filters are ordered by id then value; for 2 ids and 3 values the orders run 0 to 5.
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

      filterGroups.Add(new JObject
      {
         ["Order"] = NextFilterGroupOrder(filterGroups),
         ["Operator"] = LogicalOperatorAnd,
         ["FilterGroups"] = new JArray(),
         ["Filters"] = filters
      });

      return root.ToString(Formatting.None);
   }

   private static string? RemoveEventDetailFilterGroup(string searchJson, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
   {
      JObject root = JObject.Parse(searchJson);
      // Returning null makes RewriteSearchJson keep the URI as it is.
      if (root["FilterGroups"] is not JArray filterGroups || !RemoveEventDetailFilterGroup(filterGroups, eventDetailIds, values, GroupByEventDetails(root)))
      {
         return null;
      }

      return root.ToString(Formatting.None);
   }

   /// <summary>
   /// Removes the first filter group, also among nested filter groups, that holds exactly the OR'ed filters of the
   /// given EventDetailId/value combinations, provided the EventDetailId of every one of its filters is grouped by.
   /// </summary>
   private static bool RemoveEventDetailFilterGroup(JArray filterGroups, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values, HashSet<int> groupByEventDetails)
   {
      // Iterates a snapshot so that Remove does not change the collection being enumerated.
      foreach (JToken filterGroup in filterGroups.ToList())
      {
         // A group whose filters name an id that is not grouped by is left in place, even when it
         // matches.
         if (IsEventDetailFilterGroup(filterGroup, eventDetailIds, values) && filterGroup["Filters"]?.All(filter => groupByEventDetails.Contains(filter["Id"]?.Value<int>() ?? -1)) == true)
         {
            filterGroup.Remove();
            return true;
         }

         // Searched depth first; at most one group is removed per call.
         if (filterGroup["FilterGroups"] is JArray childGroups && RemoveEventDetailFilterGroup(childGroups, eventDetailIds, values, groupByEventDetails))
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// A GroupBy entry with no Id maps to -1, which a filter with no Id also maps to, so the two
   /// then count as a match.
   /// </summary>
   private static HashSet<int> GroupByEventDetails(JObject root)
   {
      return root["GroupBy"] is not JArray groupByFields
         ? []
         : [.. groupByFields.Where(entry => entry["Type"]?.Value<int>() == EventDetailFilterType).Select(entry => entry["Id"]?.Value<int>() ?? -1)];
   }

   /// <summary>
   /// Whether the filter group holds exactly one EventDetail filter per EventDetailId/value combination.
   /// </summary>
   private static bool IsEventDetailFilterGroup(JToken filterGroup, IReadOnlyList<int> eventDetailIds, IReadOnlyList<string> values)
   {
      // The count check together with the Any check below means every filter is one of the
      // id/value pairs, unless the group holds duplicates.
      if (filterGroup["Filters"] is not JArray filters || filters.Count != eventDetailIds.Count * values.Count)
      {
         return false;
      }

      return eventDetailIds.All(eventDetailId => values.All(value => filters.Any(filter =>
         filter["Type"]?.Value<int>() == EventDetailFilterType
         && filter["Id"]?.Value<int>() == eventDetailId
         && string.Equals(filter["Value"]?.Value<string>(), value, StringComparison.Ordinal))));
   }

   private static int NextFilterGroupOrder(JArray filterGroups)
   {
      var maxOrder = 0;
      foreach (JToken filterGroup in filterGroups)
      {
         // A group with no Order counts as 0.
         maxOrder = Math.Max(maxOrder, filterGroup["Order"]?.Value<int>() ?? 0);
      }

      return maxOrder + 1;
   }
}
