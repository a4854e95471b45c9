/*
 * Searches a route index in one pass: it maps receive ports to their adapters from the environment
 * model, maps route ids to derived integration keys from the index, tests every indexed route
 * against each query filter that is set, then sorts and pages the matches. Both maps are built
 * once per call and shared by filtering, page output and facet counting, so the adapter and key
 * facets agree with the filters that use them. Facets are counted over every match, not just the
 * page. Name comparisons are ordinal and ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing
{
    /// <summary>
    /// Filters routes and integration keys, collects facet values, and returns one page.
    /// </summary>
    public static class BizTalkRouteSearch
    {
        #region  MaxTake
        /// <summary>
        /// Upper bound on page size, so a requested Take of 1000 becomes 500.
        /// </summary>
        public const int MaxTake = 500;
        #endregion
        #region  Search(BizTalkEnvironmentModel model, BizTalkRouteIndex index, BizTalkRouteQuery query)
        /// <summary>
        /// Fills a new result from the filters below; a null query is replaced by a new default
        /// query instead of failing.
        /// </summary>
        public static BizTalkRouteSearchResult Search(BizTalkEnvironmentModel model, BizTalkRouteIndex index, BizTalkRouteQuery query)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (index == null)
            {
                throw new ArgumentNullException("index");
            }

            if (query == null)
            {
                query = new BizTalkRouteQuery();
            }

            // A negative Skip becomes 0. A Take of zero or less becomes 50, and larger values are
            // capped at MaxTake, so Take 20 stays 20.
            var result = new BizTalkRouteSearchResult
            {
                Skip = Math.Max(0, query.Skip),
                Take = query.Take <= 0 ? 50 : Math.Min(query.Take, MaxTake)
            };

            var inboundAdapters = InboundAdapters(model);
            // Keys are derived before filtering because both the IntegrationKey filter and the key
            // facet read this map. When the pattern cannot be used the map is empty, so an
            // IntegrationKey filter then rejects every route.
            var keysByRoute = IntegrationKeys(index, query.IntegrationKeyPattern, out bool invalid);
            result.IntegrationKeyPatternInvalid = invalid;

            var matches = new List<BizTalkRouteModel>();
            foreach (var route in index.Routes)
            {
                if (Matches(route, query, inboundAdapters, keysByRoute))
                {
                    matches.Add(route);
                }
            }

            // Total counts all matches before Skip and Take are applied, so a client can work out
            // how many pages there are.
            result.Total = matches.Count;

            var sorted = Sort(matches, query);
            foreach (var route in sorted.Skip(result.Skip).Take(result.Take))
            {
                result.Items.Add(route);
                // Only routes that received a key appear in IntegrationKeysByRouteId; the others
                // are simply absent.
                if (keysByRoute.TryGetValue(route.Id, out var key))
                {
                    result.IntegrationKeysByRouteId[route.Id] = key;
                }
            }

            // Facets are computed over all matching routes (not just the page) so drop-downs stay useful.
            Facet(result.Applications, matches, r => Applications(r));
            Facet(result.EntryPoints, matches, r => r.Sources.Select(s => s.ReceivePortName));
            // SubscriberKind is turned into text the same way Matches does, so a facet value can
            // be sent back as SubscriberType.
            Facet(result.SubscriberTypes, matches, r => new[] { r.SubscriberKind.ToString() });
            Facet(result.Adapters, matches, r => RouteAdapters(r, inboundAdapters));
            Facet(result.MessageTypes, matches, r => r.MessageTypes);
            Facet(result.Properties, matches, r => r.FilterProperties);
            Facet(result.Statuses, matches, r => new[] { r.Status });
            // A route with no derived key adds nothing to the key facet.
            Facet(result.IntegrationKeys, matches, r => keysByRoute.TryGetValue(r.Id, out var key) ? new[] { key } : Array.Empty<string>());

            return result;
        }
        #endregion
        #region  SortKey(BizTalkRouteModel route, String sortBy)
        public static string SortKey(BizTalkRouteModel route, string sortBy)
        {
            // Null, blank and unknown names fall to the default case. Matching is trimmed and
            // ignores case, so " Status " selects status.
            switch ((sortBy ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "subscriber":
                    return route.SubscriberName ?? string.Empty;
                case "from":
                    // Sorting by origin uses only the first source's receive port, and a route
                    // with no sources sorts as empty.
                    return route.Sources.Select(s => s.ReceivePortName).FirstOrDefault() ?? string.Empty;
                case "target":
                    // Adapter and address are joined with a space, so routes sort by adapter first
                    // and then by address within one adapter.
                    return (route.TargetAdapterName ?? string.Empty) + " " + (route.TargetAddress ?? string.Empty);
                case "status":
                    return route.Status ?? string.Empty;
                default:
                    // No explicit sort requested - the index order is kept.
                    return null;
            }
        }
        #endregion
        #region  Sort(List<BizTalkRouteModel> matches, BizTalkRouteQuery query)
        private static IEnumerable<BizTalkRouteModel> Sort(List<BizTalkRouteModel> matches, BizTalkRouteQuery query)
        {
            // SortKey returns null only for an unrecognised sortBy, and that depends on sortBy
            // alone, so testing the first match decides for every route. With no matches or no
            // sort, the list stays in index order.
            var key0 = matches.Count > 0 ? SortKey(matches[0], query.SortBy) : null;
            if (matches.Count == 0 || key0 == null)
            {
                return matches;
            }

            // Ties on the key are broken by route id, so equal keys keep a fixed order and paging
            // with Skip neither repeats nor loses routes.
            return query.SortDescending
                ? matches.OrderByDescending(r => SortKey(r, query.SortBy), StringComparer.OrdinalIgnoreCase).ThenBy(r => r.Id, StringComparer.Ordinal)
                : matches.OrderBy(r => SortKey(r, query.SortBy), StringComparer.OrdinalIgnoreCase).ThenBy(r => r.Id, StringComparer.Ordinal);
        }
        #endregion
        #region  Matches(BizTalkRouteModel route, BizTalkRouteQuery query, Dictionary<string, List<string>> inboundAdapters, Dictionary<string, string> keysByRoute)
        /// <summary>
        /// Every filter that is set must pass. Null or blank strings and null or empty lists leave
        /// their filter unused, and the method returns at the first filter that fails.
        /// </summary>
        private static bool Matches(BizTalkRouteModel route, BizTalkRouteQuery query, Dictionary<string, List<string>> inboundAdapters, Dictionary<string, string> keysByRoute)
        {
            // A RouteIds collection that is not null but is empty rejects every route.
            if (query.RouteIds != null && !query.RouteIds.Contains(route.Id))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(query.Application) && !Applications(route).Any(a => Eq(a, query.Application)))
            {
                return false;
            }

            // Passes when any of the route's applications equals any wanted name.
            if (query.AnyOfApplications != null && query.AnyOfApplications.Count > 0 && !Applications(route).Any(a => query.AnyOfApplications.Any(wanted => Eq(a, wanted))))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(query.ReceivePort) && !route.Sources.Any(s => Eq(s.ReceivePortName, query.ReceivePort)))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(query.SubscriberType) && !Eq(route.SubscriberKind.ToString(), query.SubscriberType))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(query.Adapter) && !RouteAdapters(route, inboundAdapters).Any(a => Eq(a, query.Adapter)))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(query.MessageType) && !route.MessageTypes.Any(m => Eq(m, query.MessageType)))
            {
                return false;
            }

            // A property matches by its full name or by the part after its last dot, so the query
            // "Prop" matches "Ns.Prop".
            if (!string.IsNullOrWhiteSpace(query.Property) && !route.FilterProperties.Any(p => Eq(p, query.Property) || Eq(ShortName(p), query.Property)))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(query.Status) && !Eq(route.Status, query.Status))
            {
                return false;
            }

            // A route with no derived key never passes a key filter.
            if (!string.IsNullOrWhiteSpace(query.IntegrationKey))
            {
                if (!keysByRoute.TryGetValue(route.Id, out var key) || !Eq(key, query.IntegrationKey))
                {
                    return false;
                }
            }

            // The trimmed term is searched as a substring, ignoring case, across names, filter
            // text, address, ports, message types, properties and publishing orchestrations. A
            // single hit is enough.
            if (!string.IsNullOrWhiteSpace(query.Term))
            {
                var term = query.Term.Trim();
                var hit = Contains(route.SubscriberName, term)
                    || Contains(route.SubscriberFullName, term)
                    || Contains(route.FilterText, term)
                    || Contains(route.TargetAddress, term)
                    || route.Sources.Any(s => Contains(s.ReceivePortName, term))
                    || route.MessageTypes.Any(m => Contains(m, term))
                    || route.FilterProperties.Any(p => Contains(p, term))
                    || route.PublishingOrchestrations.Any(p => Contains(p.OrchestrationName, term) || Contains(p.OrchestrationFullName, term));
                if (!hit)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
        #region  Applications(BizTalkRouteModel route)
        /// <summary>
        /// Lists the subscriber's application first, then the application of each existing source
        /// that is not yet listed, ignoring case. Sources whose Exists is false add nothing.
        /// </summary>
        private static IEnumerable<string> Applications(BizTalkRouteModel route)
        {
            var apps = new List<string>();
            if (!string.IsNullOrEmpty(route.SubscriberApplicationName))
            {
                apps.Add(route.SubscriberApplicationName);
            }

            foreach (var source in route.Sources)
            {
                if (source.Exists && !apps.Any(n => Eq(n, source.ApplicationName)))
                {
                    apps.Add(source.ApplicationName);
                }
            }

            return apps;
        }
        #endregion
        #region  RouteAdapters(BizTalkRouteModel route, Dictionary<string, List<string>> inboundAdapters)
        /// <summary>
        /// Starts with the outbound adapter names as given, then adds each adapter of each source's
        /// receive port that is not already listed. Ports missing from the map add nothing.
        /// </summary>
        private static IEnumerable<string> RouteAdapters(BizTalkRouteModel route, Dictionary<string, List<string>> inboundAdapters)
        {
            var adapters = new List<string>(route.OutboundAdapterNames);
            foreach (var source in route.Sources)
            {
                if (inboundAdapters.TryGetValue(source.ReceivePortName, out var names))
                {
                    foreach (var name in names)
                    {
                        if (!adapters.Any(a => Eq(a, name)))
                        {
                            adapters.Add(name);
                        }
                    }
                }
            }

            return adapters;
        }
        #endregion
        #region  InboundAdapters(BizTalkEnvironmentModel model)
        /// <summary>
        /// Maps each receive port name, ignoring case, to the distinct non-empty adapter names of
        /// its locations in ordinal order. A later port with the same name replaces the earlier
        /// entry.
        /// </summary>
        private static Dictionary<string, List<string>> InboundAdapters(BizTalkEnvironmentModel model)
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var port in model.ReceivePorts)
            {
                result[port.Name] = port.Locations
                    .Where(l => !string.IsNullOrEmpty(l.AdapterName))
                    .Select(l => l.AdapterName)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(a => a, StringComparer.Ordinal)
                    .ToList();
            }

            return result;
        }
        #endregion
        #region  IntegrationKeys(BizTalkRouteIndex index, String pattern, Boolean invalid)
        /// <summary>
        /// Uses the pattern, or a default case-insensitive pattern anchored at the start when the
        /// pattern is blank, with a one-second match timeout. A pattern that fails to parse sets
        /// invalid and yields an empty map.
        /// </summary>
        private static Dictionary<string, string> IntegrationKeys(BizTalkRouteIndex index, string pattern, out bool invalid)
        {
            invalid = false;
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            Regex regex;
            try
            {
                regex = new Regex(string.IsNullOrWhiteSpace(pattern) ? "^(?i)([a-z]{1,4}[-_ ]?\\d{3,4}[a-z]?)" : pattern, RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
            }
            catch (ArgumentException)
            {
                invalid = true;
                return result;
            }

            // When several suggestions name the same route id, the last one assigned wins.
            foreach (var suggestion in index.SuggestIntegrationKeys(regex))
            {
                foreach (var routeId in suggestion.RouteIds)
                {
                    result[routeId] = suggestion.Key;
                }
            }

            return result;
        }
        #endregion
        #region  Facet(List<BizTalkRouteFacetValue> target, List<BizTalkRouteModel> routes, Func values)
        /// <summary>
        /// Counts how many routes carry each value: empty values are dropped, and each value counts
        /// once per route, ignoring case. The spelling seen first is shown, so routes giving
        /// "Send", "send" and "Recv" yield Send 2 and Recv 1, ordered by count descending and then
        /// by value.
        /// </summary>
        private static void Facet(List<BizTalkRouteFacetValue> target, List<BizTalkRouteModel> routes, Func<BizTalkRouteModel, IEnumerable<string>> values)
        {
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var display = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var route in routes)
            {
                foreach (var value in values(route).Where(v => !string.IsNullOrEmpty(v)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    counts[value] = counts.TryGetValue(value, out var count) ? count + 1 : 1;
                    if (!display.ContainsKey(value))
                    {
                        display[value] = value;
                    }
                }
            }

            target.AddRange(counts.OrderByDescending(p => p.Value).ThenBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .Select(p => new BizTalkRouteFacetValue { Value = display[p.Key], Count = p.Value }));
        }
        #endregion
        #region  ShortName(String property)
        /// <summary>
        /// Returns the text after the last dot. With no dot, or a dot at the end, the whole name is
        /// returned, so "A.B" gives "B" and "A." stays "A.".
        /// </summary>
        private static string ShortName(string property)
        {
            var index = property.LastIndexOf('.');
            return index < 0 || index >= property.Length - 1 ? property : property.Substring(index + 1);
        }
        #endregion
        #region  Eq(String a, String b)
        /// <summary>
        /// Compares ordinally and ignores case. Two nulls are equal, but null and text are not.
        /// </summary>
        private static bool Eq(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        #region  Contains(String text, String term)
        /// <summary>
        /// Null or empty text never contains a term.
        /// </summary>
        private static bool Contains(string text, string term)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        #endregion
    }
}
