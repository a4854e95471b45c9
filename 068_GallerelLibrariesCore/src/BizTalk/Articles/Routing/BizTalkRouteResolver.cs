/*
 * Turns an environment model into a flat list of routes wrapped in a BizTalkRouteIndex, one route
 * per subscriber lane, with no I/O. Resolve first builds shared lookups: receive ports by name,
 * each send port's outbound adapter, an optional loopback endpoint index and a flattened list of
 * orchestration publishes. It then walks send ports, send port groups and activating orchestration
 * receive ports in that order. Filter-based subscribers go through FilterRoute and AddPublishers;
 * orchestration routes are built inline and then filled by AddActivationFilter and
 * AddOrchestrationPublishers. For orchestration routes AddActivationFilter must run first, because
 * it sets the activation filter and flags that publisher matching reads.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// Derives the routing read models from a <see cref="BizTalkEnvironmentModel"/> - pure transformation,
/// no I/O. Send ports, send port groups and activating orchestration receive ports subscribe;
/// orchestrations publish.
/// </summary>
public static class BizTalkRouteResolver
{
    /// <summary>The Integration Key shape default provided as a seed ONLY - deployments can change
    /// it; presence is a rule state, not a fixed list.</summary>
    public const string DefaultIntegrationKeyPattern = @"^(?i)([a-z]{1,4}[-_ ]?\d{3,4}[a-z]?)";

    /// <summary>The message filter property that represents the routing source -
    /// <c>BTS.ReceivePortName</c> - never any other property.</summary>
    private const string ReceivePortNameProperty = "BTS.ReceivePortName";

    /// <summary>The message filter property carrying the full message type name.</summary>
    private const string MessageTypeProperty = "BTS.MessageType";

    /// <summary>The filter operator value for equality; statements with any other operator are not resolved.</summary>
    private const int EqualsOperator = 0;

    /// <summary>
    /// Derives the routes. With <paramref name="followTransportLoopbacks"/> set (default off), a send port
    /// whose transport endpoint is the endpoint of exactly one receive port's location records that receive
    /// port as the route's continuation - joined by transport endpoint only; malformed or ambiguous endpoints
    /// are never guessed.
    /// </summary>
    public static BizTalkRouteIndex Resolve(BizTalkEnvironmentModel model, bool followTransportLoopbacks = false)
    {
        // A null model is rejected up front; every later step dereferences it without further
        // checks.
        if (model == null)
        {
            throw new System.ArgumentNullException(nameof(model));
        }

        // Case-insensitive lookup used by Source, so a filter naming "rpin" resolves to a port
        // named "RPIn" and reports the port's own casing. With duplicate names the indexer
        // assignment overwrites, so the last receive port wins.
        var receivePorts = new Dictionary<string, BizTalkReceivePortModel>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var receivePort in model.ReceivePorts)
        {
            receivePorts[receivePort.Name] = receivePort;
        }

        // Outbound adapters come only from parsed binding XML - a Transport element's AdapterName.
        var sendPortAdapters = model.SendPorts
            .GroupBy(p => p.Name, System.StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => OutboundAdapterName(g.Last()), System.StringComparer.OrdinalIgnoreCase);

        // Null when loopbacks are off, which makes the continuation check in the send port pass
        // short-circuit before any key is built.
        var loopbacks = followTransportLoopbacks ? BuildLoopbackIndex(model) : null;

        var routes = new List<BizTalkRouteModel>();
        // Flattens every orchestration's publishes into (orchestration, publish) pairs.
        // AddPublishers can then scan all publishes once per filter group and skip the
        // subscriber's own entries by reference.
        var publishers = model.Orchestrations
            .SelectMany(o => o.Publishes.Select(p => (Orchestration: o, Publish: p))).ToList();

        // ===== 1. One route per filter group of every send port. =====
        foreach (var sendPort in model.SendPorts)
        {
            // A send port with an empty filter yields no route of its own. It can still appear as
            // an outbound adapter of a group or orchestration route that names it.
            if (sendPort.Filter.IsEmpty)
            {
                continue;
            }

            for (var groupIndex = 0; groupIndex < sendPort.Filter.Groups.Count; groupIndex++)
            {
                // The id joins the port name and the group index, for example send port "SP_Out"
                // group 1 gives "sp:SP_Out/g1". The invariant culture keeps the digits stable
                // across locales.
                var route = FilterRoute(
                    $"sp:{sendPort.Name}/g{groupIndex.ToString(CultureInfo.InvariantCulture)}",
                    BizTalkRouteSubscriberKind.SendPort,
                    sendPort.Name,
                    sendPort.ApplicationName,
                    groupIndex,
                    sendPort.Filter.Groups[groupIndex],
                    receivePorts);

                // A filter group without a receive port source is evidence of a message type, not a source -
                // its publishers are matched against the orchestration publishes.
                if (route.IsMessageTypeOnly)
                {
                    // The subscriber is null because a send port is not an orchestration, so no
                    // publish is excluded as the subscriber's own.
                    AddPublishers(route, sendPort.Filter.Groups[groupIndex], publishers, subscriber: null);
                }

                // The status is stored as the enum member's name, so it is a string rather than
                // the enum value.
                route.Status = sendPort.Status.ToString();
                route.IsDynamicSendPort = sendPort.IsDynamic;
                route.TargetAddress = sendPort.PrimaryTransport?.Address;
                route.TargetAdapterName = sendPort.PrimaryTransport?.AdapterName;
                // A one-element collection lets the port share the helper with groups and
                // orchestrations. A dynamic port contributes "dynamic", and a port with no parsed
                // transport contributes nothing.
                AddOutboundAdapters(route, [sendPort.Name], sendPortAdapters);

                // Transport-loopback continuation: the port sends to an endpoint that a receive port's
                // location picks up from.
                if (loopbacks != null && sendPort.PrimaryTransport != null
                    && LoopbackKey(sendPort.PrimaryTransport.AdapterName, sendPort.PrimaryTransport.Address) is { } lk
                    && loopbacks.TryGetValue(lk, out var resuming))
                {
                    // This records only the receive port name found through the endpoint key. For
                    // example, a FILE address "C:\Drop\*.xml" and a location "C:\Drop\in.xml" both
                    // reduce to "FILE|c:\drop" and join, provided no other receive port shares
                    // that key.
                    route.ContinuesInReceivePortName = resuming;
                }

                routes.Add(route);
            }
        }

        // ===== 2. One route per filter group of every send port group. =====
        foreach (var group in model.SendPortGroups)
        {
            // An empty filter is skipped here for the same reason as for send ports: no group
            // means no route.
            if (group.Filter.IsEmpty)
            {
                continue;
            }

            for (var groupIndex = 0; groupIndex < group.Filter.Groups.Count; groupIndex++)
            {
                // The "spg:" prefix keeps group ids distinct from a send port of the same name.
                var route = FilterRoute(
                    $"spg:{group.Name}/g{groupIndex.ToString(CultureInfo.InvariantCulture)}",
                    BizTalkRouteSubscriberKind.SendPortGroup,
                    group.Name,
                    group.ApplicationName,
                    groupIndex,
                    group.Filter.Groups[groupIndex],
                    receivePorts);
                if (route.IsMessageTypeOnly)
                {
                    AddPublishers(route, group.Filter.Groups[groupIndex], publishers, subscriber: null);
                }

                // Group routes get no target address, adapter or loopback, since those come from a
                // single port's transport.
                route.Status = group.Status.ToString();
                // The adapters come from the group's member send ports; a member name with no
                // entry in the adapter map contributes nothing.
                AddOutboundAdapters(route, group.SendPortNames, sendPortAdapters);
                routes.Add(route);
            }
        }

        // ===== 3. One route per activating receive port of every orchestration. =====
        foreach (var orchestration in model.Orchestrations)
        {
            foreach (var port in orchestration.Ports)
            {
                // Only activating receive ports create routes. Send ports of the orchestration
                // feed only the outbound adapters further down, and non-activating receives are
                // ignored.
                if (port.Polarity != BizTalkPortPolarity.Receive || !port.IsActivating)
                {
                    continue;
                }

                // For example, orchestration "Ns.Proc" with port "RcvOrder" gives the id
                // "orch:Ns.Proc/pRcvOrder". IsDirectBound later decides whether publishers are
                // matched and whether the route can be flagged unresolved.
                var route = new BizTalkRouteModel
                {
                    Id = $"orch:{orchestration.FullName}/p{port.Name}",
                    SubscriberKind = BizTalkRouteSubscriberKind.Orchestration,
                    SubscriberName = orchestration.Name,
                    SubscriberFullName = orchestration.FullName,
                    SubscriberApplicationName = orchestration.ApplicationName,
                    PortName = port.Name,
                    Status = orchestration.Status.ToString(),
                    IsDirectBound = port.BindingKind == BizTalkPortBindingKind.Direct,
                };

                // The activation message types are the evidence for which schema can enter this lane.
                foreach (var type in port.Activations
                    .Select(a => a.MessageTypeFullName)
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Distinct(System.StringComparer.Ordinal)
                    .OrderBy(t => t, System.StringComparer.Ordinal))
                {
                    // Activation types are blank-filtered, de-duplicated and ordinally sorted, so
                    // the list is stable between runs.
                    route.MessageTypes.Add(type);
                }

                // A physical-bound port with a named receive port takes that receive port as its binding source.
                if (port.BindingKind == BizTalkPortBindingKind.Physical
                    && !string.IsNullOrEmpty(port.BoundReceivePortName))
                {
                    // Recorded as a Binding source. AddActivationFilter compares source names
                    // case-insensitively, so a filter naming the same receive port does not add a
                    // second, Filter-kind entry.
                    route.Sources.Add(Source(port.BoundReceivePortName, BizTalkRouteSourceKind.Binding, receivePorts));
                }

                // This is the first copy of the activation types. AddActivationFilter replaces
                // both lists when subscriptions were read and the activating receives name schema
                // types.
                route.ActivationMessageTypes.AddRange(route.MessageTypes);
                // For example, "logical port RcvOrder (A#Order)". Without message types it is just
                // "logical port RcvOrder".
                route.FilterText = $"logical port {port.Name}"
                    + (route.MessageTypes.Count > 0 ? $" ({string.Join(", ", route.MessageTypes)})" : string.Empty);

                // Sets ActivationFilterKnown, ActivationFilter and a first value of
                // IsPublisherUnresolved. The next call reads and may overwrite all of them, so the
                // order matters.
                AddActivationFilter(route, orchestration, port, receivePorts);

                AddOrchestrationPublishers(route, orchestration, port, publishers);

                // Only send-polarity ports bound to a named send port contribute, and the helper
                // drops names it cannot find in the adapter map.
                AddOutboundAdapters(route, orchestration.Ports
                    .Where(p => p.Polarity == BizTalkPortPolarity.Send && p.BoundSendPortName != null)
                    .Select(p => p.BoundSendPortName!), sendPortAdapters);

                routes.Add(route);
            }
        }

        // Routes keep creation order: all send ports, then groups, then orchestrations.
        return new BizTalkRouteIndex(routes);
    }

    /// <summary>
    /// Adds the publishers of a direct-bound orchestration receive port whose activation filter is known.
    /// A filter group naming <c>BTS.ReceivePortName</c> needs no publisher; every other group is matched
    /// against the orchestration publishes. The route is flagged unresolved when an activating receive of
    /// the port is unfiltered (or none exists), or when a group matched no publisher - missing evidence,
    /// never a guessed chain partner.
    /// </summary>
    private static void AddOrchestrationPublishers(
        BizTalkRouteModel route,
        BizTalkOrchestrationModel orchestration,
        BizTalkOrchestrationPortModel port,
        List<(BizTalkOrchestrationModel Orchestration, BizTalkOrchestrationPublishModel Publish)> publishers)
    {
        // An early return keeps whatever IsPublisherUnresolved AddActivationFilter left:
        // physical-bound routes stay unflagged, and unread subscriptions stay flagged. With no
        // publishes anywhere, the flag from the activation filter pass stands.
        if (!route.IsDirectBound || !route.ActivationFilterKnown || publishers.Count == 0)
        {
            return;
        }

        // Each activating receive of the port is its own catch site with its own filter: if one site is
        // unfiltered every schema could arrive, so the port stays unresolved.
        var hasUnfilteredSite = orchestration.ActivatingReceives
                                    .Where(r => string.Equals(r.PortName, port.Name, System.StringComparison.Ordinal))
                                    .DefaultIfEmpty(null)
                                    .Any(r => r == null || r.Filter == null || r.Filter.IsEmpty);

        // Before this loop, DefaultIfEmpty(null) makes a port with no activating receive count as
        // unfiltered. Each copied activation group is then checked on its own.
        foreach (var group in route.ActivationFilter.Groups)
        {
            // A group with a BTS.ReceivePortName equality already has its receive port as a
            // source, so it needs no publisher. Non-equality statements on that property do not
            // count.
            var considersWholePort = group.Statements.Any(s => s.Operator == EqualsOperator
                && string.Equals(s.Property, ReceivePortNameProperty, System.StringComparison.OrdinalIgnoreCase));

            // AddPublishers is called only for groups without a port equality. It adds every
            // publish it matches, and a group that matches none marks the route unresolved.
            if (!considersWholePort && !AddPublishers(route, group, publishers, orchestration))
            {
                hasUnfilteredSite = true;
            }
        }

        // This overwrites the flag AddActivationFilter set. For example, a single activating
        // receive filtered on "Ns.Prop == 1" and one publish declaring Ns.Prop leaves the route
        // resolved.
        route.IsPublisherUnresolved = hasUnfilteredSite;
    }

    /// <summary>
    /// Adds the publishers a filter group can reach, returning whether any were added.
    /// A type-only group (<c>BTS.MessageType</c> equality alone) matches a publish of exactly that message
    /// type and marks it certain. A group with other properties matches a publish declaring all of them,
    /// with the message type compared only when both sides declare one. A group with neither matches nothing.
    /// </summary>
    private static bool AddPublishers(
        BizTalkRouteModel route,
        BizTalkFilterGroupModel branch,
        List<(BizTalkOrchestrationModel Orchestration, BizTalkOrchestrationPublishModel Publish)> publishers,
        BizTalkOrchestrationModel? subscriber)
    {
        // Every property except BTS.MessageType is kept whatever its operator, so a non-equality
        // statement still has to be present on the publish.
        var properties = branch.Statements
            .Where(s => !string.Equals(s.Property, MessageTypeProperty, System.StringComparison.OrdinalIgnoreCase))
            .Select(s => s.Property)
            .Distinct(System.StringComparer.Ordinal)
            .ToList();
        // Only the first BTS.MessageType equality counts; any later ones in the same group are
        // ignored.
        var branchType = branch.Statements.FirstOrDefault(s =>
            s.Operator == EqualsOperator && string.Equals(s.Property, MessageTypeProperty, System.StringComparison.OrdinalIgnoreCase))
            ?.Value;
        // For example, a group holding only "BTS.MessageType == A#Order" is type-only. Adding any
        // other property turns it into a property band.
        var typeOnlyBand = properties.Count == 0 && branchType != null;

        var added = false;
        foreach (var (orchestration, publish) in publishers)
        {
            // The comparison is by reference, so only the same orchestration object is skipped; a
            // separate model with an equal name would still match.
            if (ReferenceEquals(orchestration, subscriber))
            {
                continue; // never the subscriber's own publish
            }

            bool matched;
            // The message type is compared ordinally and case-sensitively, and a publish without a
            // type never matches.
            if (typeOnlyBand)
            {
                // Type-only band: BTS.MessageType = X alone - the publish must name exactly that message type.
                matched = string.Equals(publish.BizTalkMessageType, branchType, System.StringComparison.Ordinal);
            }
            else
            {
                // Property band: ALL band properties must be on the publish, and if both declare a
                // BTS.MessageType it must agree.
                matched = properties.Count > 0
                    && properties.All(p => publish.Properties.Contains(p, System.StringComparer.Ordinal))
                    && (branchType == null || publish.BizTalkMessageType == null
                        || string.Equals(publish.BizTalkMessageType, branchType, System.StringComparison.Ordinal));
            }

            if (!matched)
            {
                continue;
            }

            added = true;
            // There is one entry per orchestration and shape. A publish reached through several
            // groups merges into the same entry instead of being listed twice.
            var entry = route.PublishingOrchestrations.FirstOrDefault(p =>
                string.Equals(p.OrchestrationFullName, orchestration.FullName, System.StringComparison.Ordinal)
                && string.Equals(p.ShapeName, publish.ShapeName, System.StringComparison.Ordinal));
            if (entry == null)
            {
                entry = new BizTalkRoutePublisherModel
                {
                    OrchestrationFullName = orchestration.FullName,
                    OrchestrationName = orchestration.Name,
                    ApplicationName = orchestration.ApplicationName,
                    PortName = publish.PortName,
                    ShapeName = publish.ShapeName,
                };
                route.PublishingOrchestrations.Add(entry);
                // Re-sorting after each insert keeps the list in ordinal "name/shape" order while
                // it grows.
                route.PublishingOrchestrations.Sort((a, b) => string.CompareOrdinal(
                    $"{a.OrchestrationName}/{a.ShapeName}", $"{b.OrchestrationName}/{b.ShapeName}"));
            }

            // Once any type-only group has matched this entry it stays certain; a later property
            // match never clears the flag.
            entry.IsCertain |= typeOnlyBand;
            if (!typeOnlyBand)
            {
                // Matched properties accumulate across groups without duplicates, in the order
                // they were first met.
                entry.MatchedProperties.AddRange(properties.Where(p => !entry.MatchedProperties.Contains(p, System.StringComparer.Ordinal)));
            }
        }

        // Reports whether this group matched any publish at all, including publishes that were
        // already listed.
        return added;
    }

    /// <summary>
    /// The message schemas an activating orchestration receive port can admit, from its activating receives.
    /// <see cref="BizTalkSubscriptionsState.Read"/> is the only state that carries trusted activation rows:
    /// every other state returns no evidence.
    /// </summary>
    public static List<string> ActivationSchemaTypes(BizTalkOrchestrationModel orchestration, string portName)
    {
        // The orchestration must be non-null; the port name may be null, which then simply matches
        // no receive.
        System.ArgumentNullException.ThrowIfNull(orchestration);

        // Subscriptions in any other state give an empty list, so callers keep their port-derived
        // message types.
        if (orchestration.SubscriptionsState != BizTalkSubscriptionsState.Read)
        {
            return [];
        }

        // The port name is compared ordinally and case-sensitively, and the types are
        // de-duplicated and sorted so the result is stable.
        return orchestration.ActivatingReceives
            .Where(r => string.Equals(r.PortName, portName, System.StringComparison.Ordinal)
                && !string.IsNullOrEmpty(r.MessageTypeFullName))
            .Select(r => r.MessageTypeFullName!)
            .Distinct(System.StringComparer.Ordinal)
            .OrderBy(t => t, System.StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Lifts an orchestration activation into the route's activation filter: the filter groups of the
    /// port's activating receives are copied onto it, their shapes are listed, and their
    /// <c>BTS.ReceivePortName</c> and <c>BTS.MessageType</c> equalities add sources and message types.
    /// When the subscriptions were not read, the reason is recorded instead.
    /// </summary>
    private static void AddActivationFilter(
        BizTalkRouteModel route,
        BizTalkOrchestrationModel orchestration,
        BizTalkOrchestrationPortModel port,
        Dictionary<string, BizTalkReceivePortModel> receivePorts)
    {
        // Every later step of this method assumes the subscriptions were read; this flag is what
        // AddOrchestrationPublishers checks.
        route.ActivationFilterKnown = orchestration.SubscriptionsState == BizTalkSubscriptionsState.Read;
        if (!route.ActivationFilterKnown)
        {
            // Never-read is NOT "no constraint" - the reason travels with the unresolved flag.
            route.ActivationFilterNotReadReason = orchestration.SubscriptionsNotReadReason;
            // Only direct-bound routes are flagged unresolved here. A physical-bound route has its
            // binding source and is left unflagged.
            route.IsPublisherUnresolved = route.IsDirectBound;
            return;
        }

        // Only the activating receives of this port count, matched ordinally by name.
        var activations = orchestration.ActivatingReceives
            .Where(r => string.Equals(r.PortName, port.Name, System.StringComparison.Ordinal))
            .ToList();
        // Shape names are blank-filtered, de-duplicated and ordinally sorted.
        route.ActivatingReceiveShapes.AddRange(activations
            .Select(r => r.ShapeName).Where(n => !string.IsNullOrEmpty(n)).Distinct(System.StringComparer.Ordinal)
            .OrderBy(n => n, System.StringComparer.Ordinal));

        // The schema(s) the activating receives can admit replace the port's activation message types.
        var schemaTypes = ActivationSchemaTypes(orchestration, port.Name);
        // If the schema list is empty, the port activation types set in Resolve stay as they are.
        if (schemaTypes.Count > 0)
        {
            route.MessageTypes.Clear();
            route.MessageTypes.AddRange(schemaTypes);
            route.ActivationMessageTypes.Clear();
            route.ActivationMessageTypes.AddRange(schemaTypes);
            route.FilterText = $"logical port {port.Name} ({string.Join(", ", schemaTypes)})";
        }

        // A port no activation names - or any unfiltered activation - can take every message the port receives.
        var portHasUnfilteredActivation = activations.Count == 0 || activations.Any(r => r.Filter == null || r.Filter.IsEmpty);
        // Groups are de-duplicated by their text. For example, two receives with the same
        // "BTS.MessageType == A#X" group add it once, and empty groups are dropped.
        var seen = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (var group in activations.Where(r => r.Filter != null).SelectMany(r => r.Filter!.Groups))
        {
            if (group.Statements.Count > 0 && seen.Add(group.Text))
            {
                route.ActivationFilter.Groups.Add(group);
            }
        }

        // The message types are seeded with the route's current types, so the schema or port types
        // survive the merge with filter equalities.
        var receivePortNames = new SortedSet<string>(System.StringComparer.Ordinal);
        var messageTypes = new SortedSet<string>(route.MessageTypes, System.StringComparer.Ordinal);
        var filterProperties = new SortedSet<string>(System.StringComparer.Ordinal);
        // This starts as true when the port has no activating receive or an unfiltered one, and
        // each group lacking a port equality can only set it.
        var unrecognizedProperties = portHasUnfilteredActivation;
        foreach (var group in route.ActivationFilter.Groups)
        {
            var portBranch = false;
            foreach (var statement in group.Statements)
            {
                // Every property is recorded, including those on non-equality statements, so they
                // remain visible and searchable.
                filterProperties.Add(statement.Property);

                // Non-equality statements stay on the group for display but are excluded from resolution.
                if (statement.Operator != EqualsOperator || string.IsNullOrEmpty(statement.Value))
                {
                    // Statements that are not equalities, or that have no value, are excluded from
                    // resolution.
                    continue;
                }

                if (string.Equals(statement.Property, ReceivePortNameProperty, System.StringComparison.OrdinalIgnoreCase))
                {
                    receivePortNames.Add(statement.Value);
                    // Marks this group as covered by a receive port source.
                    portBranch = true;
                }
                else if (string.Equals(statement.Property, MessageTypeProperty, System.StringComparison.OrdinalIgnoreCase))
                {
                    messageTypes.Add(statement.Value);
                }
            }

            // For example, groups [RP == A] and [Ns.Prop == 1] set this to true because the second
            // group names no port.
            unrecognizedProperties |= !portBranch;
        }

        // BTS.ReceivePortName = X names a filter source unless the route already has it.
        foreach (var name in receivePortNames)
        {
            // The case-insensitive check keeps a Binding source from being duplicated as a Filter
            // source.
            if (!route.Sources.Any(s => string.Equals(s.ReceivePortName, name, System.StringComparison.OrdinalIgnoreCase)))
            {
                route.Sources.Add(Source(name, BizTalkRouteSourceKind.Filter, receivePorts));
            }
        }

        // The route's types are replaced by the merged, sorted, de-duplicated set.
        route.MessageTypes.Clear();
        route.MessageTypes.AddRange(messageTypes);
        route.FilterProperties.AddRange(filterProperties);
        // This is a provisional flag for direct-bound routes; AddOrchestrationPublishers
        // recomputes it when it gets past its early return.
        route.IsPublisherUnresolved = route.IsDirectBound && unrecognizedProperties;
        if (!route.ActivationFilter.IsEmpty)
        {
            // For example, "logical port RcvOrder (A#X) where " followed by the combined filter
            // text.
            route.FilterText = $"{route.FilterText} where {route.ActivationFilter.Text}";
        }

        // All correlated receives of the orchestration are copied, except parallel-convoy receives
        // on this same port.
        route.CorrelatedReceives.AddRange(orchestration.CorrelatedReceives
            .Where(r => r.Kind != BizTalkCorrelationKind.ParallelConvoy || !string.Equals(r.PortName, port.Name, System.StringComparison.Ordinal)));
    }

    /// <summary>
    /// The adapter a send port sends through: one parsed from binding XML, <c>dynamic</c> for a
    /// dynamic send port, or <c>null</c> when neither is known - never derived from the send port's name.
    /// </summary>
    public static string? OutboundAdapterName(BizTalkSendPortModel sendPort)
        => sendPort.IsDynamic ? "dynamic" : sendPort.PrimaryTransport?.AdapterName;

    /// <summary>
    /// Adds the distinct, known outbound adapters of the named send ports to the route, in ordinal order.
    /// </summary>
    private static void AddOutboundAdapters(
        BizTalkRouteModel route,
        IEnumerable<string> sendPortNames,
        Dictionary<string, string?> sendPortAdapters)
    {
        // The map lookup is case-insensitive. Unknown names and null adapters are dropped, and the
        // rest is de-duplicated and sorted before being appended.
        foreach (var adapter in sendPortNames
            .Select(name => sendPortAdapters.TryGetValue(name, out var a) ? a : null)
            .Where(a => !string.IsNullOrEmpty(a))
            .Distinct(System.StringComparer.Ordinal)
            .OrderBy(a => a, System.StringComparer.Ordinal))
        {
            // Appends without checking entries that are already on the route; each route calls
            // this once.
            route.OutboundAdapterNames.Add(adapter!);
        }
    }

    /// <summary>
    /// The stable endpoint key joining a transport hop's target to the receive location it lands on, or
    /// <c>null</c> when the endpoint cannot be normalised (a blank value or an adapter other than FILE and MSMQ).
    /// Prefix joins and globs are deliberately out: a guessed loopback is worse than a missed one.
    /// </summary>
    public static string? LoopbackKey(string? adapterName, string? address)
    {
        // Blank adapter or address gives no key, so such a location or port never takes part in a
        // loopback.
        if (string.IsNullOrWhiteSpace(adapterName) || string.IsNullOrWhiteSpace(address))
        {
            return null;
        }

        // The adapter is upper-cased so "file" and "File" both take the FILE branch.
        var adapter = adapterName.Trim().ToUpperInvariant();
        var raw = address.Trim();
        if (adapter == "FILE")
        {
            // A trailing file name or mask is dropped so the key names the directory.
            var slash = raw.LastIndexOfAny(['\\', '/']);
            // For example, "C:\Out\%MessageID%.xml" ends in a segment with '%' or '.', so it cuts
            // to "C:\Out". "C:\Out\Sub" keeps its last segment as a directory. The bounds skip a
            // leading or trailing separator.
            if (slash > 0 && slash < raw.Length - 1 && raw[(slash + 1)..] is { } file
                && (file.IndexOf('*') >= 0 || file.IndexOf('%') >= 0 || file.IndexOf('.', System.StringComparison.Ordinal) >= 0))
            {
                raw = raw[..slash];
            }

            // Trailing separators are trimmed and the path lower-cased, so "C:\Out\" and "c:\out"
            // give the same key "FILE|c:\out".
            return $"FILE|{raw.TrimEnd('\\', '/').ToLowerInvariant()}";
        }

        if (adapter == "MSMQ")
        {
            // FormatName:DIRECT=OS:<path> strips to the queue path.
            if (raw.StartsWith("FORMATNAME:DIRECT=OS:", System.StringComparison.OrdinalIgnoreCase))
            {
                // For example, "FormatName:DIRECT=OS:host\private$\q" keeps "host\private$\q",
                // matched case-insensitively; other formats keep the whole address.
                raw = raw["FORMATNAME:DIRECT=OS:".Length..];
            }

            return $"MSMQ|{raw.ToLowerInvariant()}";
        }

        // Any other adapter gives no key, so it can never produce a continuation.
        return null;
    }

    /// <summary>
    /// Builds one filter-group route: the group's <c>BTS.ReceivePortName</c> statements are the routing sources,
    /// its <c>BTS.MessageType</c> statements the message types, and every filtered property is a filter property.
    /// </summary>
    private static BizTalkRouteModel FilterRoute(
        string id,
        BizTalkRouteSubscriberKind kind,
        string subscriberName,
        string? applicationName,
        int groupIndex,
        BizTalkFilterGroupModel group,
        Dictionary<string, BizTalkReceivePortModel> receivePorts)
    {
        // FilterGroupIndex and the raw group text are kept so the route can be traced back to its
        // group.
        var route = new BizTalkRouteModel
        {
            Id = id,
            SubscriberKind = kind,
            SubscriberName = subscriberName,
            SubscriberApplicationName = applicationName,
            FilterGroupIndex = groupIndex,
            FilterText = group.Text,
        };

        // Sorted sets give ordinal order and drop duplicates, for example two identical
        // ReceivePortName equalities produce one source.
        var receivePortNames = new SortedSet<string>(System.StringComparer.Ordinal);
        var messageTypes = new SortedSet<string>(System.StringComparer.Ordinal);
        var properties = new SortedSet<string>(System.StringComparer.Ordinal);

        foreach (var statement in group.Statements)
        {
            // Properties are recorded for every operator; only blank property names are skipped.
            if (!string.IsNullOrEmpty(statement.Property))
            {
                properties.Add(statement.Property);
            }

            // Only equality statements with a value are resolved.
            if (statement.Operator != EqualsOperator || string.IsNullOrEmpty(statement.Value))
            {
                continue;
            }

            if (string.Equals(statement.Property, ReceivePortNameProperty, System.StringComparison.OrdinalIgnoreCase))
            {
                receivePortNames.Add(statement.Value);
            }
            else if (string.Equals(statement.Property, MessageTypeProperty, System.StringComparison.OrdinalIgnoreCase))
            {
                messageTypes.Add(statement.Value);
            }
        }

        foreach (var name in receivePortNames)
        {
            // Sources are added in ordinal name order, and each is resolved through the receive
            // port lookup.
            route.Sources.Add(Source(name, BizTalkRouteSourceKind.Filter, receivePorts));
        }

        route.MessageTypes.AddRange(messageTypes);
        route.FilterProperties.AddRange(properties);

        // No BTS.ReceivePortName statement - a pure message-property filter: evidence of a message type,
        // never of a source.
        route.IsMessageTypeOnly = receivePortNames.Count == 0;

        // IsMessageTypeOnly is true when no port equality was found; Resolve reads it to decide
        // whether to match publishers.
        return route;
    }

    /// <summary>
    /// Resolves a configured receive port name to its receive port and application. An unknown name keeps
    /// its literal value.
    /// </summary>
    private static BizTalkRouteSourceModel Source(
        string receivePortName,
        BizTalkRouteSourceKind kind,
        Dictionary<string, BizTalkReceivePortModel> receivePorts)
    {
        // An absent name leaves receivePort null, which the fallbacks below handle.
        receivePorts.TryGetValue(receivePortName, out var receivePort);
        // For example, "rpin" with a port "RPIn" in application "App" gives "RPIn"/"App". An
        // unknown "X" keeps "X" with a null application.
        return new BizTalkRouteSourceModel
        {
            ReceivePortName = receivePort?.Name ?? receivePortName,
            ApplicationName = receivePort?.ApplicationName,
            Kind = kind,
        };
    }

    /// <summary>
    /// Indexes every receive location endpoint key to its receive port. An endpoint two receive ports
    /// share is dropped as ambiguous: a guessed continuation is worse than a missed one.
    /// </summary>
    private static Dictionary<string, string> BuildLoopbackIndex(BizTalkEnvironmentModel model)
    {
        // Keys are compared ordinally; LoopbackKey has already lower-cased the path part.
        var index = new Dictionary<string, string>(System.StringComparer.Ordinal);
        var ambiguous = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (var receivePort in model.ReceivePorts)
        {
            foreach (var location in receivePort.Locations)
            {
                // Locations whose endpoint yields no key are skipped.
                var key = LoopbackKey(location.AdapterName, location.Address);
                if (key == null)
                {
                    continue;
                }

                // Two locations of the same port on one key are not ambiguous. A second port on
                // the key marks it, and later ports keep it marked.
                if (index.TryGetValue(key, out var existing) && !string.Equals(existing, receivePort.Name, System.StringComparison.Ordinal))
                {
                    ambiguous.Add(key);
                }
                else
                {
                    index[key] = receivePort.Name;
                }
            }
        }

        // Ambiguous keys are removed only after the full scan, so a third port cannot bring a key
        // back.
        foreach (var key in ambiguous)
        {
            index.Remove(key);
        }

        // Maps "FILE|…" or "MSMQ|…" keys to exactly one receive port name.
        return index;
    }
}
