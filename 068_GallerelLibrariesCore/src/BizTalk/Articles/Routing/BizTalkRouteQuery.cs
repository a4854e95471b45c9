/*
 * Holds the filters, sort choice and paging of one route query as plain settable properties with
 * no logic of its own. Every filter starts as null, SortDescending as false, Skip as 0 and Take as
 * 50.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// Filter and paging input for route queries.
/// </summary>
public sealed class BizTalkRouteQuery
{
    /// <summary>
    /// Free text matched case-insensitively across route id, subscriber and application name, message
    /// types, filter properties and receive port source names.
    /// </summary>
    public string? Term { get; set; }

    /// <summary>
    /// Exact match on the subscriber application name.
    /// </summary>
    public string? Application { get; set; }

    /// <summary>
    /// When set (non-empty), at least one of these applications must own the subscriber (OR across
    /// names — <see cref="Application"/> is ignored).
    /// </summary>
    public List<string>? AnyOfApplications { get; set; }

    /// <summary>
    /// Exact receive port source name.
    /// </summary>
    public string? ReceivePort { get; set; }

    /// <summary>
    /// Exact subscriber kind: SendPort, SendPortGroup or Orchestration.
    /// </summary>
    public string? SubscriberType { get; set; }

    /// <summary>
    /// Exact adapter name.
    /// </summary>
    public string? Adapter { get; set; }

    /// <summary>
    /// Exact match on a route message type.
    /// </summary>
    public string? MessageType { get; set; }

    /// <summary>
    /// Exact filter property (for example "what routes on BTS.MessageType?").
    /// </summary>
    public string? Property { get; set; }

    /// <summary>
    /// Exact status of the route's subscriber.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Routes whose message types carry this Integration Key, matched like <see cref="MessageType"/>.
    /// </summary>
    public string? IntegrationKey { get; set; }

    /// <summary>
    /// Explicit override for the Integration Key pattern for this request only.
    /// </summary>
    public string? IntegrationKeyPattern { get; set; }

    /// <summary>
    /// Restricts the result to these route ids.
    /// </summary>
    public ICollection<string>? RouteIds { get; set; }

    /// <summary>
    /// Sort column name: Id (default), SubscriberName, SubscriberKind, ApplicationName, Status.
    /// </summary>
    public string? SortBy { get; set; }

    /// <summary>
    /// Reverses the order chosen by SortBy; false by default.
    /// </summary>
    public bool SortDescending { get; set; }

    /// <summary>
    /// The number of routes to pass over before the page begins, 0 by default. With Take at 50, a
    /// Skip of 100 addresses the third page.
    /// </summary>
    public int Skip { get; set; }

    /// <summary>
    /// Page size, 50 by default. Nothing here bounds it, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    public int Take { get; set; } = 50;
}
