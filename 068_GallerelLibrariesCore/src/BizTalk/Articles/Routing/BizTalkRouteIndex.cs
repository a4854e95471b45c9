/*
 * Indexes a list of route models once at construction, sorting it by id and filling four lookup
 * tables: by id, by receive port, by subscriber name and by application. The query methods only
 * read those tables. They return the stored list itself, or one shared empty list when the key is
 * null or unknown. A static helper gathers the distinct application names across any set of
 * routes. A suggestion method groups routes by the business segment that a caller's regular
 * expression pulls out of each subscriber name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>Immutable, queryable index over the models produced by <see cref="BizTalkRouteBuilder"/>.</summary>
public sealed class BizTalkRouteIndex
{
  /// <summary>
  /// Ids match case-sensitively, while the three list indexes below ignore case, so "RP_In" and
  /// "rp_in" share one entry there.
  /// </summary>
  private readonly Dictionary<string, BizTalkRouteModel> byId
    = new Dictionary<string, BizTalkRouteModel>(StringComparer.Ordinal);
  private readonly Dictionary<string, List<BizTalkRouteModel>> byReceivePort
    = new Dictionary<string, List<BizTalkRouteModel>>(StringComparer.OrdinalIgnoreCase);
  private readonly Dictionary<string, List<BizTalkRouteModel>> bySubscriber
    = new Dictionary<string, List<BizTalkRouteModel>>(StringComparer.OrdinalIgnoreCase);
  private readonly Dictionary<string, List<BizTalkRouteModel>> byApplication
    = new Dictionary<string, List<BizTalkRouteModel>>(StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// The caller's list is sorted in place and kept as Routes itself, so every query and the
  /// suggestion method see routes in ascending ordinal id order.
  /// </summary>
  internal BizTalkRouteIndex(List<BizTalkRouteModel> routes)
  {
    // Ordinal id order keeps every query result deterministic across runs.
    routes.Sort((a, b) => string.CompareOrdinal(a.Id, b.Id));
    Routes = routes;

    foreach (var route in routes)
    {
      // When two routes share an id, the one later in sorted order replaces the earlier one here,
      // but both still appear in Routes and in the other indexes.
      byId[route.Id] = route;
      Add(bySubscriber, route.SubscriberName, route);
      Add(byApplication, route.SubscriberApplicationName, route);

      foreach (var source in route.Sources)
      {
        // Every source's receive port is indexed, even one that does not exist, so a stale port
        // name still finds its routes. Only existing sources add their application, and only when
        // it differs from the subscriber's application, ignoring case.
        Add(byReceivePort, source.ReceivePortName, route);
        if (source.Exists && !string.Equals(source.ApplicationName, route.SubscriberApplicationName, StringComparison.OrdinalIgnoreCase))
          Add(byApplication, source.ApplicationName, route);
      }
    }
  }

  /// <summary>All routes, in deterministic id order.</summary>
  public IReadOnlyList<BizTalkRouteModel> Routes { get; }

  /// <summary>Exact route lookup by id (the FilterMD5Hash-derived natural key).</summary>
  public BizTalkRouteModel Find(string id)
  {
    if (id != null && byId.TryGetValue(id, out var route))
      return route;
    return null;
  }

  /// <summary>Routes drawn from the named receive port (case-insensitive).</summary>
  public IReadOnlyList<BizTalkRouteModel> FromReceivePort(string receivePortName)
  {
    return Lookup(byReceivePort, receivePortName);
  }

  /// <summary>Routes whose subscriber is the named port or orchestration (case-insensitive).</summary>
  public IReadOnlyList<BizTalkRouteModel> OfSubscriber(string subscriberName)
  {
    return Lookup(bySubscriber, subscriberName);
  }

  /// <summary>Routes where the application appears as either the publishing or the subscribing side.</summary>
  public IReadOnlyList<BizTalkRouteModel> TouchingApplication(string applicationName)
  {
    return Lookup(byApplication, applicationName);
  }

  /// <summary>
  /// Distinct application names touched by the routes: every subscriber application and every
  /// existing publisher application, ordinal-sorted.
  /// </summary>
  public static List<string> ApplicationsTouchedBy(IEnumerable<BizTalkRouteModel> routes)
  {
    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    // A null sequence yields an empty list and null routes are skipped. The set ignores case, so
    // "AppA" and "appa" collapse into whichever was seen first, and the result is then sorted
    // ordinally, with uppercase before lowercase.
    foreach (var route in routes ?? Enumerable.Empty<BizTalkRouteModel>())
    {
      if (route == null)
        continue;
      if (!string.IsNullOrEmpty(route.SubscriberApplicationName))
        names.Add(route.SubscriberApplicationName);

      foreach (var source in route.Sources)
        if (source.Exists)
          names.Add(source.ApplicationName);
    }

    return names.OrderBy(name => name, StringComparer.Ordinal).ToList();
  }

  /// <summary>
  /// Offer candidate integrationKey values for the routes, for the user to approve.
  /// This toolkit never invents business-meaningful keys: the caller supplies a pattern whose
  /// first capture group (or whole match) marks the business segment of a port name.
  /// </summary>
  public List<BizTalkIntegrationKeySuggestion> SuggestIntegrationKeys(Regex pattern)
  {
    if (pattern == null)
      throw new ArgumentNullException(nameof(pattern));

    var suggestions = new Dictionary<string, BizTalkIntegrationKeySuggestion>(StringComparer.OrdinalIgnoreCase);

    foreach (var route in Routes)
    {
      var match = pattern.Match(route.SubscriberName ?? string.Empty);
      if (!match.Success)
        continue;

      // With a pattern such as "^SP_(\w+)_Out$" and the subscriber "SP_Orders_Out", group 1 gives
      // "Orders". A pattern with no group, or an optional group that did not take part in the
      // match, falls back to the whole match.
      var key = match.Groups.Count > 1 && match.Groups[1].Success ? match.Groups[1].Value : match.Value;
      if (string.IsNullOrWhiteSpace(key))
        continue;

      // Keys merge ignoring case, so "Orders" and "ORDERS" form one suggestion, spelled as first
      // seen. Because Routes is in id order, that spelling and the order of RouteIds both follow
      // the route ids.
      if (!suggestions.TryGetValue(key, out var suggestion))
      {
        suggestion = new BizTalkIntegrationKeySuggestion { Key = key };
        suggestions[key] = suggestion;
      }

      suggestion.RouteIds.Add(route.Id);
    }

    return suggestions.Values.OrderBy(s => s.Key, StringComparer.OrdinalIgnoreCase).ToList();
  }

  private static void Add(Dictionary<string, List<BizTalkRouteModel>> index, string key, BizTalkRouteModel route)
  {
    if (string.IsNullOrEmpty(key))
      return;

    if (!index.TryGetValue(key, out var list))
    {
      list = new List<BizTalkRouteModel>();
      index[key] = list;
    }

    // Routes compare by reference here, since the model class does not override equality. This
    // keeps a route listed once when two of its sources share a receive port, or when a source's
    // application repeats.
    if (!list.Contains(route))
      list.Add(route);
  }

  // Shared empty result: lookups for absent keys allocate nothing.
  private static readonly IReadOnlyList<BizTalkRouteModel> None = new List<BizTalkRouteModel>();

  private static IReadOnlyList<BizTalkRouteModel> Lookup(Dictionary<string, List<BizTalkRouteModel>> index,
    string key)
  {
    if (key != null && index.TryGetValue(key, out var list))
      return list;
    return None;
  }
}

/// <summary>A business-id value the tool offers; the caller stores an approved value on a transform.</summary>
public sealed class BizTalkIntegrationKeySuggestion
{
  /// <summary>The offered integrationKey value.</summary>
  public string Key { get; set; }

  /// <summary>The routes the value was found on.</summary>
  public List<string> RouteIds { get; } = new List<string>();
}
