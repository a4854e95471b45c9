/*
 * Derives extra edges for a discovered topology graph from route models: receive port to
 * orchestration edges for direct-bound orchestration subscribers, and orchestration to subscriber
 * edges for publishers, marked certain or likely. Add walks the routes in Id order and resolves
 * node ids through NodeResolver against the graph's own nodes. It collects new edges in
 * dictionaries keyed by source/target pair, so each pair appears once. Pairs already in the graph
 * are skipped. Publisher data for one pair is merged across routes, and the edges are appended to
 * graph.Edges only at the end.
 */
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Adds the route derived edges of the Topology route graph to a discovered BizTalk topology graph.
/// </summary>
public static class BizTalkRouteTopologyEdges
{
    /// <summary>The Edge type of a receive port activation filter.</summary>
    public const string ActivationFilterEdgeType = "activation-filter";

    /// <summary>The Edge type of a publisher that runs in another orchestration.</summary>
    public const string PublishesEdgeType = "publishes-to";

    /// <summary>The Label of a receive port activation filter Edge.</summary>
    public const string ActivationFilterLabel = "Activation filter";

    /// <summary>The Label of a certain MessageBox based publisher Edge.</summary>
    public const string CertainPublisherLabel = "Publishes via MessageBox";

    /// <summary>The Edge Property that marks an Edge as dashed in the diagram.</summary>
    public const string DashedPropertyKey = "Dashed";

    /// <summary>The Edge Property holding a receive port activation filter expression.</summary>
    public const string FilterPropertyKey = "FilterExpression";

    /// <summary>The Edge Property holding the Send Shape names of an inferred publisher.</summary>
    public const string SendShapesPropertyKey = "SendShapes";

    /// <summary>Returns whether an Edge is marked as dashed in the diagram.</summary>
    public static bool IsDashedByProperty(BizTalkTopologyEdgeDto edge)
        => string.Equals(
            edge.Properties?.GetValueOrDefault(DashedPropertyKey),
            "true",
            StringComparison.OrdinalIgnoreCase);

    /// <summary>Builds the likely publisher Edge Label out of the message Properties that point to the Receive Port.</summary>
    public static string LikelyPublisherLabel(IEnumerable<string> matchedProperties)
    {
        // Cuts each matched property to the text after its last dot, drops names left empty by a
        // trailing dot, and keeps the first occurrence of each name. Example: ["A.B.Target",
        // "C.Target", "X."] gives ["Target"], so the label is "Likely publishes via MessageBox
        // (sets Target)".
        var names = matchedProperties
            .Select(property =>
            {
                var dot = property.LastIndexOf('.');
                return dot < 0 ? property : property[(dot + 1)..];
            })
            .Where(name => name.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // When no usable name remains, for example on empty input, the label has no parenthesised
        // list.
        return names.Count == 0
            ? "Likely publishes via MessageBox"
            : "Likely publishes via MessageBox (sets " + string.Join(", ", names) + ")";
    }

    /// <summary>
    /// Adds an Edge to the Activation filter of each direct bound Orchestration subscriber and an Edge to
    /// each MessageBox based publisher of every Route.
    /// </summary>
    /// <returns>The amount of added Edges.</returns>
    public static BizTalkRouteTopologyEdgeCounts Add(
        BizTalkTopologyGraphDto graph,
        IEnumerable<BizTalkRouteModel> routes)
    {
        ArgumentNullException.ThrowIfNull(graph);
        ArgumentNullException.ThrowIfNull(routes);

        var resolver = new NodeResolver(graph);
        // Snapshot of the pairs in the graph before any route edges are added; case is ignored, so
        // ids that differ only in case count as the same pair.
        var existingPairs = graph.Edges
            .Select(edge => PairKey(edge.SourceId, edge.TargetId))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // A filter edge is kept once per pair, and the first route in Id order that produces it
        // wins; a publisher pair instead gathers data from every route through Merge.
        var filterEdges = new Dictionary<string, BizTalkTopologyEdgeDto>(StringComparer.OrdinalIgnoreCase);
        var publisherEdges = new Dictionary<string, PublisherEdge>(StringComparer.OrdinalIgnoreCase);

        // Ordinal Id order makes it deterministic which route supplies a filter edge's
        // FilterExpression.
        foreach (var route in routes.OrderBy(route => route.Id, StringComparer.Ordinal))
        {
            // Activation filter edges are made only for direct-bound orchestration subscribers,
            // while publisher edges are considered for every subscriber kind.
            if (route.SubscriberKind == BizTalkRouteSubscriberKind.Orchestration && route.IsDirectBound)
                AddActivationFilters(route, resolver, existingPairs, filterEdges);

            AddPublishers(route, resolver, existingPairs, publisherEdges);
        }

        // Edges are appended only after all routes are processed, so existingPairs never holds
        // route-derived edges; the dictionaries keep those from repeating.
        graph.Edges.AddRange(filterEdges.Values);
        graph.Edges.AddRange(publisherEdges.Values.Select(publisher => publisher.ToEdge()));

        // Counts are filter edges, certain publisher edges and likely publisher edges, in that
        // order.
        return new BizTalkRouteTopologyEdgeCounts(
            filterEdges.Count,
            publisherEdges.Values.Count(publisher => publisher.IsCertain),
            publisherEdges.Values.Count(publisher => !publisher.IsCertain));
    }

    private static void AddActivationFilters(
        BizTalkRouteModel route,
        NodeResolver resolver,
        HashSet<string> existingPairs,
        Dictionary<string, BizTalkTopologyEdgeDto> edges)
    {
        // Without exactly one matching subscriber node, the route adds no filter edges.
        var subscriberNodeId = resolver.Orchestration(
            route.SubscriberFullName,
            route.SubscriberName,
            route.SubscriberApplicationName);

        if (subscriberNodeId is null)
            return;

        // Only receive port sources that exist produce an edge; other source kinds are ignored
        // here.
        foreach (var source in route.Sources.Where(source => source.Kind == BizTalkRouteSourceKind.ReceivePort && source.Exists))
        {
            var receiveNodeId = resolver.Find(
                "ReceivePort",
                source.ReceivePortName,
                source.ApplicationName);

            // An unresolved receive port gives a null key and is skipped below.
            var key = receiveNodeId is null ? null : PairKey(receiveNodeId, subscriberNodeId);

            // An Edge that Discovery already added is never duplicated by the route derived Edges.
            if (key is null || existingPairs.Contains(key) || edges.ContainsKey(key))
                continue;

            // An empty activation filter leaves Properties as an empty dictionary rather than
            // null.
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (!route.ActivationFilter.IsEmpty)
                properties[FilterPropertyKey] = route.ActivationFilter.Text;

            // receiveNodeId cannot be null here, because a null id gave a null key and was skipped
            // above.
            edges[key] = new BizTalkTopologyEdgeDto
            {
                SourceId = receiveNodeId!,
                TargetId = subscriberNodeId,
                EdgeType = ActivationFilterEdgeType,
                Label = ActivationFilterLabel,
                Properties = properties
            };
        }
    }

    private static void AddPublishers(
        BizTalkRouteModel route,
        NodeResolver resolver,
        HashSet<string> existingPairs,
        Dictionary<string, PublisherEdge> edges)
    {
        // A route without publishers adds nothing, and no subscriber lookup is made.
        if (route.PublishingOrchestrations.Count == 0)
            return;

        // Send ports and send port groups are looked up by name and application; every other
        // subscriber kind is resolved as an orchestration.
        var subscriberNodeId = route.SubscriberKind switch
        {
            BizTalkRouteSubscriberKind.SendPort => resolver.Find("SendPort", route.SubscriberName, route.SubscriberApplicationName),

            BizTalkRouteSubscriberKind.SendPortGroup => resolver.Find("SendPortGroup", route.SubscriberName, route.SubscriberApplicationName),

            _ => resolver.Orchestration(route.SubscriberFullName, route.SubscriberName, route.SubscriberApplicationName)
        };

        if (subscriberNodeId is null)
            return;

        foreach (var publisher in route.PublishingOrchestrations)
        {
            var publisherNodeId = resolver.Orchestration(
                publisher.OrchestrationFullName,
                publisher.OrchestrationName,
                publisher.ApplicationName);

            // Skips unresolved publishers and an orchestration publishing to itself, compared
            // ignoring case.
            if (publisherNodeId is null || string.Equals(publisherNodeId, subscriberNodeId, StringComparison.OrdinalIgnoreCase))
                continue;

            var key = PairKey(publisherNodeId, subscriberNodeId);

            if (existingPairs.Contains(key))
                continue;

            // Publishers from several routes that resolve to the same pair share one
            // PublisherEdge.
            if (!edges.TryGetValue(key, out var edge))
            {
                edge = new PublisherEdge(publisherNodeId, subscriberNodeId);
                edges[key] = edge;
            }

            edge.Merge(publisher);
        }
    }

    private static string PairKey(string sourceId, string targetId) => sourceId + "\u0001" + targetId;

    /// <summary>
    /// One accumulated publisher edge: certain if any merged publisher was certain, carrying the
    /// union of send shape names and matched properties.
    /// </summary>
    private sealed class PublisherEdge
    {
        private readonly string _sourceId;
        private readonly string _targetId;
        /// <summary>
        /// Sorted ordinally, so the SendShapes value does not depend on merge order.
        /// </summary>
        private readonly SortedSet<string> _shapes = new(StringComparer.Ordinal);
        private readonly List<string> _properties = [];

        public PublisherEdge(string sourceId, string targetId)
        {
            _sourceId = sourceId;
            _targetId = targetId;
        }

        public bool IsCertain { get; private set; }

        public void Merge(BizTalkRoutePublisherModel publisher)
        {
            // Once certain, the edge stays certain; a later likely publisher cannot downgrade it.
            IsCertain |= publisher.IsCertain;

            if (!string.IsNullOrEmpty(publisher.ShapeName))
                _shapes.Add(publisher.ShapeName);

            // Keeps the order in which the route found the matched promoted Properties, without duplicates.
            _properties.AddRange(publisher.MatchedProperties.Where(property => !_properties.Contains(property, StringComparer.Ordinal)));
        }

        public BizTalkTopologyEdgeDto ToEdge()
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Example: shapes "SendB" and "SendA" give "SendA, SendB".
            if (_shapes.Count > 0)
                properties[SendShapesPropertyKey] = string.Join(", ", _shapes);

            // Likely publishers are drawn dashed by the Topology route graph.
            if (!IsCertain)
                properties[DashedPropertyKey] = "true";

            // Certain edges get the fixed label and stay solid; likely edges list the matched
            // property names.
            return new BizTalkTopologyEdgeDto
            {
                SourceId = _sourceId,
                TargetId = _targetId,
                EdgeType = PublishesEdgeType,
                Label = IsCertain ? CertainPublisherLabel : LikelyPublisherLabel(_properties),
                Properties = properties
            };
        }
    }

    /// <summary>
    /// Every lookup returns null unless it narrows to exactly one node, so an ambiguous name
    /// produces no edge.
    /// </summary>
    private sealed class NodeResolver
    {
        private readonly BizTalkTopologyGraphDto _graph;

        public NodeResolver(BizTalkTopologyGraphDto graph) => _graph = graph;

        public string? Orchestration(string fullName, string name, string? applicationName)
        {
            // A full name matching exactly one orchestration's FullName property, compared
            // case-sensitively, wins; zero or several matches fall back to the name and
            // application lookup.
            if (!string.IsNullOrEmpty(fullName))
            {
                var exact = _graph.Nodes
                    .Where(node => string.Equals(node.NodeType, "Orchestration", StringComparison.OrdinalIgnoreCase)
                                   && string.Equals(node.Properties?.GetValueOrDefault("FullName"), fullName, StringComparison.Ordinal))
                    .ToList();

                if (exact.Count == 1)
                    return exact[0].Id;
            }

            return Find("Orchestration", name, applicationName);
        }

        public string? Find(string nodeType, string? name, string? applicationName)
        {
            // A null or empty name never resolves.
            if (string.IsNullOrEmpty(name))
                return null;

            var candidates = _graph.Nodes
                .Where(node => string.Equals(node.NodeType, nodeType, StringComparison.OrdinalIgnoreCase)
                               && string.Equals(node.Label, name, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Nodes without an ApplicationName property remain candidates, so a node of unknown
            // application can still match.
            if (!string.IsNullOrEmpty(applicationName))
            {
                candidates = candidates
                    .Where(node => string.IsNullOrEmpty(node.Properties?.GetValueOrDefault("ApplicationName"))
                                   || string.Equals(node.Properties!["ApplicationName"], applicationName, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            // Example: send ports "Orders" in applications A and B, looked up with application A,
            // leave one candidate; with no application both remain and null is returned.
            return candidates.Count == 1 ? candidates[0].Id : null;
        }
    }
}
