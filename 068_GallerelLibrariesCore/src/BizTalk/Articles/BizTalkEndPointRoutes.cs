/*
 * Turns one endpoint, given as a numeric type, a name and an application, into the sorted set of
 * routes that touch it, reading them from a route index. The name is first reduced to a plain
 * name, and the type then picks the lookup. Receive ports take the routes sourced from them, and
 * send ports and groups take the routes they subscribe to. Orchestrations and port types take the
 * orchestration routes whose subscriber name sits inside the compound endpoint name. Every lookup
 * passes the application gate, and the result is deduplicated and ordered by route id.
 */
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// Resolves an endpoint into the concrete route set it takes part in. A
/// subscriber endpoint (send port / send port group / orchestration) contributes
/// its inbound subscriptions — the sources routing into it; a receive port
/// contributes its outbound routes (send ports and orchestrations it feeds).
/// <para>
/// Everything is keyed on the endpoint's identity (type + plain name + application):
/// a name alone is not unique across applications, so an identity gate keeps
/// another application's like-named port off this endpoint.
/// </para>
/// </summary>
public static class BizTalkEndPointRoutes
{
    /// <summary>
    /// The index must not be null. When the plain name is empty or the type id is outside 1 to 5,
    /// the method returns a set with no routes that still carries the application and the plain
    /// name.
    /// </summary>
    public static BizTalkEndPointRouteSet Resolve(int endPointTypeId, string? name, string? applicationName, BizTalkRouteIndex routes)
    {
        ArgumentNullException.ThrowIfNull(routes);

        var application = (applicationName ?? string.Empty).Trim();
        var set = new BizTalkEndPointRouteSet
        {
            ApplicationName = application,
            PortName = BizTalkEndPointIndex.PlainName(name, application)
        };
        // An empty plain name cannot identify any port, so no lookup is attempted.
        if (set.PortName.Length == 0)
        {
            return set;
        }

        IEnumerable<BizTalkRouteModel> matched;
        switch (endPointTypeId)
        {
            case 1: // receive port: what it feeds
                // A receive port can feed sources in several applications, so
                // the source application strengthens the identity when it is known.
                set.End = BizTalkEndPointRouteEnd.Start;
                // The index lookup by port name is narrowed again: a route counts only if one of
                // its sources names this port and passes the application gate for the endpoint's
                // application.
                matched = routes.FromReceivePort(set.PortName).Where(route => route.Sources.Any(
                    source => Eq(source.ReceivePortName, set.PortName) && SameApplication(source.ApplicationName, application)));
                break;

            case 2: // send port: the inbound subscriptions filtering into it
            case 3: // send port group
                set.End = BizTalkEndPointRouteEnd.End;
                // Only routes whose subscriber kind is SendPort and whose subscriber application
                // passes the gate are kept, for both type 2 and type 3.
                matched = routes.OfSubscriber(set.PortName).Where(
                    route => route.SubscriberKind == BizTalkRouteSubscriberKind.SendPort && SameApplication(route.SubscriberApplicationName, application));
                break;

            case 4: // orchestration
            case 5: // port type
                set.End = BizTalkEndPointRouteEnd.Orchestration;
                var compoundName = set.PortName;
                // The query is materialized with ToList at once, so it runs against the compound
                // name before set.PortName is shortened below. For example, endpoint
                // "Ns_OrderFlow_Port" matches subscriber "OrderFlow" because "_OrderFlow_" occurs
                // in it, while a subscriber name at the very start or end of the compound name,
                // with no underscore around it, does not match.
                matched = routes.Routes.Where(
                        route => route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration
                            && !string.IsNullOrEmpty(route.SubscriberFullName)
                            && compoundName.IndexOf("_" + route.SubscriberFullName + "_", StringComparison.OrdinalIgnoreCase) >= 0
                            && SameApplication(route.SubscriberApplicationName, application))
                    .ToList();

                // The endpoint name is a compound "Namespace_Orchestration_Port"; a
                // route names only the orchestration. Abbreviate the endpoint to that
                // orchestration and show only the routes it participates in. A port
                // type whose compound name holds no orchestration stays empty.
                var orchestration = matched.FirstOrDefault();
                if (orchestration is not null)
                {
                    // The displayed name becomes the first match's subscriber name, so with
                    // several matches it follows list order.
                    set.PortName = orchestration.SubscriberFullName!;
                }
                break;

            default:
                return set;
        }

        // Distinct drops routes found more than once, and the ordinal sort by Id gives the same
        // order for the same index.
        set.Routes.AddRange(matched.Distinct().OrderBy(route => route.Id, StringComparer.Ordinal));
        return set;
    }

    /// <summary>
    /// How an endpoint's end is tied to the selected application: an endpoint
    /// without an application matches any route; one that does carry a name
    /// must match the route's application.
    /// </summary>
    private static bool SameApplication(string? routeApplication, string endPointApplication) =>
        endPointApplication.Length == 0 || Eq(routeApplication, endPointApplication);

    /// <summary>
    /// Two nulls compare equal; null against any text does not.
    /// </summary>
    private static bool Eq(string? left, string? right) =>
        string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
}
