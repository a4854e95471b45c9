namespace Gallerel.Libraries.Core;

using System.Text;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Generates Mermaid C4Dynamic diagrams from log search results (FlowSearchResult).
/// Builds relationship descriptors with message flow information.
/// </summary>
public static class C4DynamicMermaidGenerator
{
    /// <summary>
    /// Generates a Mermaid C4Dynamic diagram from C4DiagramModel as a fallback when no log data is available.
    /// Shows the container and component connectors (message flows) in a dynamic view.
    /// </summary>
    /// <param name="model">The C4DiagramModel with nodes and connectors.</param>
    /// <returns>Mermaid C4Dynamic diagram text.</returns>
    public static string Generate(C4DiagramModel model)
    {
        // An empty string signals that there is nothing to draw, and no C4Dynamic header is
        // emitted.
        if (model.Connectors.Count == 0)
        {
            return string.Empty;
        }

        // ToDictionary throws on a duplicate node id, so node ids must be unique within the model.
        var nodesById = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);
        // Connectors whose source or target node is absent are dropped, since their ends could not
        // be declared as participants.
        var eligibleConnectors = model.Connectors
            .Where(c => nodesById.ContainsKey(c.SourceC4DiagramNodeId) && nodesById.ContainsKey(c.TargetC4DiagramNodeId))
            .OrderBy(c => c.RelOrder ?? int.MaxValue)
            .ThenBy(c => c.C4DiagramConnectorId)
            .ToList();

        // Every connector may reference missing nodes, which leaves nothing to draw even though
        // Connectors was not empty.
        if (eligibleConnectors.Count == 0)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.AppendLine("C4Dynamic");
        sb.AppendLine($"    title {C4DiagramHelper.EscapeMermaid(model.Name)} - Dynamic View");

        // Participants must be declared before the Rel lines that use their aliases.
        AppendConnectorParticipants(sb, model, nodesById, eligibleConnectors);

        foreach (var connector in eligibleConnectors)
        {
            var source = nodesById[connector.SourceC4DiagramNodeId];
            var target = nodesById[connector.TargetC4DiagramNodeId];

            // NodeAlias is used here and in AppendConnectorParticipants, so declarations and
            // relations agree even when a node has no alias.
            string sourceAlias = NodeAlias(source);
            string targetAlias = NodeAlias(target);
            string label = C4DiagramHelper.EscapeMermaid(connector.Label ?? string.Empty);
            string technology = C4DiagramHelper.EscapeMermaid(connector.Protocol ?? string.Empty);

            sb.AppendLine($"    Rel({sourceAlias}, {targetAlias}, \"{label}\", \"{technology}\")");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Generates a Mermaid C4Dynamic diagram from log search results.
    /// </summary>
    /// <param name="model">The C4DiagramModel for metadata enrichment (containers and actors).</param>
    /// <param name="logResults">List of FlowSearchResultService items.</param>
    /// <returns>Mermaid C4Dynamic diagram text.</returns>
    public static string Generate(C4DiagramModel model, List<FlowSearchResultService> logResults)
    {
        // A null or empty log list yields an empty string instead of a diagram with only a title.
        if (logResults == null || logResults.Count == 0)
        {
            return string.Empty;
        }

        // Build service alias map from model
        var serviceAliasMap = BuildServiceAliasMap(model);
        // The actor map is passed to ExtractRelationships but not read there, so actors enter the
        // diagram only through the model nodes.
        var actorAliasMap = BuildActorAliasMap(model);

        // Extract relationships from log results
        var relationships = ExtractRelationships(logResults, serviceAliasMap, actorAliasMap);

        if (relationships.Count == 0)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.AppendLine("C4Dynamic");
        sb.AppendLine($"    title {C4DiagramHelper.EscapeMermaid(model.Name)} - Dynamic View");

        // Emit Person/Container declarations based on relationship participants
        AppendParticipants(sb, model, relationships);

        foreach (var rel in relationships)
        {
            var message = C4DiagramHelper.EscapeMermaid(rel.MessageType);
            var protocol = C4DiagramHelper.EscapeMermaid(rel.Protocol);

            sb.AppendLine($"    Rel({rel.SourceAlias}, {rel.TargetAlias}, \"{message}\", \"{protocol}\")");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds a map from ServiceId to sanitized alias for container nodes.
    /// </summary>
    private static Dictionary<int, string> BuildServiceAliasMap(C4DiagramModel model)
    {
        var map = new Dictionary<int, string>();
        var containerNodes = model.Nodes
            .Where(n => n.RepositoryEntityType == C4NodeEntityType.Service && n.RepositoryEntityId.HasValue);

        foreach (var node in containerNodes)
        {
            // TryAdd keeps the first node's alias when two service nodes share a repository entity
            // id, and later ones are ignored.
            map.TryAdd(node.RepositoryEntityId!.Value, NodeAlias(node));
        }

        return map;
    }

    /// <summary>
    /// Builds a map from actor repository entity id to sanitized alias for Person nodes.
    /// </summary>
    private static Dictionary<int, string> BuildActorAliasMap(C4DiagramModel model)
    {
        var map = new Dictionary<int, string>();
        var actorNodes = model.Nodes
            .Where(n => n.RepositoryEntityType == C4NodeEntityType.ExternalActor && n.RepositoryEntityId.HasValue);

        foreach (var node in actorNodes)
        {
            map.TryAdd(node.RepositoryEntityId!.Value, node.Alias);
        }

        return map;
    }

    /// <summary>
    /// Describes one relationship between two diagram participants.
    /// </summary>
    /// <param name="SourceAlias">The alias of the source entity.</param>
    /// <param name="TargetAlias">The alias of the target entity.</param>
    /// <param name="MessageType">The message type name.</param>
    /// <param name="Protocol">The communication protocol or endpoint name.</param>
    internal sealed record DynamicRelationship(string SourceAlias, string TargetAlias, string MessageType, string Protocol);

    /// <summary>
    /// Extracts relationship descriptors from log search results.
    /// Each FlowSearchResultService with an Event is related to every other known service found in its events.
    /// </summary>
    private static List<DynamicRelationship> ExtractRelationships(List<FlowSearchResultService> logResults, Dictionary<int, string> serviceAliasMap, Dictionary<int, string> actorAliasMap)
    {
        var relationships = new List<DynamicRelationship>();
        // Deduplication is keyed on source, target, message type and endpoint, so the same message
        // sent over a different endpoint stays as a separate relation.
        var seen = new HashSet<string>();

        foreach (var item in logResults)
        {
            if (item.Service?.ServiceId is null || item.Event is null)
            {
                continue;
            }

            // A service missing from the alias map cannot be drawn, so its whole log item is
            // skipped.
            var serviceId = item.Service.ServiceId!.GetValueOrDefault();
            if (!serviceAliasMap.TryGetValue(serviceId, out var sourceAlias))
            {
                continue;
            }

            // The "Unknown" label keeps a Rel line readable when both type names are null.
            var messageType = item.Event.MessageTypeName ?? item.Event.OriginalMessageTypeName ?? "Unknown";
            var protocol = item.Event.EndpointName ?? string.Empty;

            if (item.Events is null)
            {
                continue;
            }

            // Every other service taking part in one of the events becomes a target
            foreach (var flowEvent in item.Events)
            {
                if (flowEvent.Services is null)
                {
                    continue;
                }

                foreach (var service in flowEvent.Services)
                {
                    // Self-references are skipped, so a service is never drawn as its own target.
                    if (service.ServiceId is null || service.ServiceId == serviceId)
                    {
                        continue;
                    }

                    if (!serviceAliasMap.TryGetValue(service.ServiceId.Value, out var targetAlias))
                    {
                        continue;
                    }

                    // An event without its own endpoint name falls back to the endpoint of the
                    // item's main event.
                    var endpointName = flowEvent.EndpointName ?? protocol;

                    var dedup = $"{sourceAlias}|{targetAlias}|{messageType}|{endpointName}";
                    if (seen.Add(dedup))
                    {
                        relationships.Add(new DynamicRelationship(sourceAlias, targetAlias, messageType, endpointName));
                    }
                }
            }
        }

        // Fallback: if no relationships were found, pair send and receive events of different services
        if (relationships.Count == 0)
        {
            // The fallback is used only when the paired pass found nothing at all, never to add to
            // a partial result.
            relationships = ExtractSimplifiedRelationships(logResults, serviceAliasMap);
        }

        return relationships;
    }

    /// <summary>
    /// Extracts simplified relationships from log results when paired relationships are not available.
    /// Groups events by service and creates relationships between different services.
    /// </summary>
    private static List<DynamicRelationship> ExtractSimplifiedRelationships(List<FlowSearchResultService> logResults, Dictionary<int, string> serviceAliasMap)
    {
        var relationships = new List<DynamicRelationship>();
        var seen = new HashSet<string>();

        // Separate events by direction: SEND (1) from sender, all others count as RECEIVE
        var sendEvents = new List<(string ServiceAlias, string MessageType, string Protocol)> { };
        var receiveEvents = new List<(string ServiceAlias, string MessageType, string Protocol)> { };

        foreach (var item in logResults)
        {
            if (item.Service?.ServiceId is null || item.Event is null)
            {
                continue;
            }

            if (!serviceAliasMap.TryGetValue(item.Service.ServiceId!.GetValueOrDefault(), out var serviceAlias))
            {
                continue;
            }

            var messageType = item.Event.MessageTypeName ?? item.Event.OriginalMessageTypeName ?? "Unknown";
            var protocol = item.Event.EndpointName ?? string.Empty;

            // Only direction 1 counts as a send; any other value, including unset ones, is treated
            // as a receive.
            if (item.Event.EndpointDirection == 1) // SEND
            {
                sendEvents.Add((serviceAlias, messageType, protocol));
            }
            else // RECEIVE
            {
                receiveEvents.Add((serviceAlias, messageType, protocol));
            }
        }

        // Pair each SEND with each RECEIVE to create relationships between services
        foreach (var (sendAlias, sendMsg, sendProto) in sendEvents)
        {
            // Each send is paired with every receive, so with 3 sends and 4 receives up to 12
            // relations can appear before deduplication.
            foreach (var (receiveAlias, receiveMsg, receiveProto) in receiveEvents)
            {
                // Only create relationship if source and target are different services
                if (sendAlias != receiveAlias)
                {
                    // The receive's message type and endpoint are not part of the key, so one send
                    // reaching one receiver yields a single relation whatever was received.
                    var dedup = $"{sendAlias}|{receiveAlias}|{sendMsg}|{sendProto}";
                    if (seen.Add(dedup))
                    {
                        relationships.Add(new DynamicRelationship(sendAlias, receiveAlias, sendMsg, sendProto));
                    }
                }
            }
        }

        return relationships;
    }

    /// <summary>
    /// Appends Person and Container declarations for alias participants found in relationships.
    /// </summary>
    private static void AppendParticipants(StringBuilder sb, C4DiagramModel model, List<DynamicRelationship> relationships)
    {
        var aliasesInRelationships = new HashSet<string>(
            relationships.SelectMany(r => new[] { r.SourceAlias, r.TargetAlias }));

        foreach (var node in model.Nodes)
        {
            // Nodes are declared in model order, and only if a relation uses their alias; a
            // relation alias with no matching node gets no declaration.
            var alias = NodeAlias(node);
            if (!aliasesInRelationships.Contains(alias))
            {
                continue;
            }

            var displayName = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.NodeDisplayName(node));
            var description = C4DiagramHelper.EscapeMermaid(node.Description ?? string.Empty);

            // Actor-level nodes become Person entries, while every other kind becomes a Container
            // with a technology field.
            if (C4DiagramHelper.IsActorLevel(node.C4ElementKind))
            {
                sb.AppendLine($"    Person({alias}, \"{displayName}\", \"{description}\")");
            }
            else
            {
                var technology = C4DiagramHelper.EscapeMermaid(node.Technology ?? string.Empty);
                sb.AppendLine($"    Container({alias}, \"{displayName}\", \"{technology}\", \"{description}\")");
            }
        }

        // The blank line separates declarations from the Rel block in the output.
        sb.AppendLine();
    }

    private static string NodeAlias(C4DiagramNodeModel node)
    {
        if (!string.IsNullOrEmpty(node.Alias))
        {
            return node.Alias;
        }

        // Example: a node with id 42 and no alias becomes node_42.
        return $"node_{node.C4DiagramNodeId}";
    }

    private static void AppendConnectorParticipants(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById, List<C4DiagramConnectorModel> connectors)
    {
        var participantNodeIds = new HashSet<int>();
        foreach (var connector in connectors)
        {
            participantNodeIds.Add(connector.SourceC4DiagramNodeId);
            participantNodeIds.Add(connector.TargetC4DiagramNodeId);
        }

        foreach (var node in model.Nodes)
        {
            if (!participantNodeIds.Contains(node.C4DiagramNodeId))
            {
                continue;
            }

            var alias = NodeAlias(node);
            var displayName = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.NodeDisplayName(node));
            var description = C4DiagramHelper.EscapeMermaid(node.Description ?? string.Empty);

            if (C4DiagramHelper.IsActorLevel(node.C4ElementKind))
            {
                sb.AppendLine($"    Person({alias}, \"{displayName}\", \"{description}\")");
            }
            else
            {
                var technology = C4DiagramHelper.EscapeMermaid(node.Technology ?? string.Empty);
                sb.AppendLine($"    Container({alias}, \"{displayName}\", \"{technology}\", \"{description}\")");
            }
        }

        sb.AppendLine();
    }
}
