/*
 * Turns a discovered topology graph into an ordered list of flow steps that reads from inbound
 * endpoint to outbound endpoint. Reconstruct gives each node an artifact type through
 * ResolveArtifactType and derives its role from that type. It drops nodes whose role is Unknown
 * and builds a step with an adapter family and a readable label from DeriveBusinessLabel. Steps
 * are then sorted by a fixed position per artifact type, with name as tie-breaker, and numbered
 * from zero. Every method is static and depends only on its arguments, so the same graph always
 * yields the same steps.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Reconstructs a read-only flow story from discovered BizTalk topology.
/// </summary>
public static class BizTalkFlowReconstruction
{
    /// <summary>
    /// Reconstructs the specified topology.
    /// </summary>
    /// <param name="topology">The topology.</param>
    public static RuntimeFlowModel Reconstruct(BizTalkTopologyGraphDto topology)
    {
        ArgumentNullException.ThrowIfNull(topology);

        var steps = new List<RuntimeFlowStepModel>();

        foreach (var node in topology.Nodes)
        {
            // Three kinds of node are left out of the flow entirely. These are nodes of
            // unrecognised type, pipelines without a Send or Receive PipelineType, and external
            // endpoints whose Direction is neither Inbound nor Outbound.
            var role = ResolveFlowRole(node);
            if (role == FlowRole.Unknown)
            {
                continue;
            }

            var artifactType = ResolveArtifactType(node);
            steps.Add(new RuntimeFlowStepModel
            {
                Role = role,
                ArtifactType = artifactType,
                ArtifactName = node.Label,
                TopologyNodeId = node.Id,
                AdapterFamily = ResolveAdapterFamily(node),
                BusinessLabelCandidate = DeriveBusinessLabel(node.Label),
                SourceSchema = NullIfBlank(node.Properties?.GetValueOrDefault("SourceSchema")),
                TargetSchema = NullIfBlank(node.Properties?.GetValueOrDefault("TargetSchema")),
                IsLinkAnchor = IsAnchor(artifactType)
            });
        }

        // Stable reading order so the same payload always reconstructs the same story.
        var ordered = steps.OrderBy(step => FlowPosition(step.Role, step.ArtifactType))
            .ThenBy(step => step.ArtifactName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // OrderIndex is set after sorting, so it is the zero-based position in the final order,
        // not the node's position in the graph.
        for (var index = 0; index < ordered.Count; index++)
        {
            ordered[index].OrderIndex = index;
        }

        return new RuntimeFlowModel
        {
            ApplicationName = topology.ApplicationName,
            Steps = ordered
        };
    }

    /// <summary>
    /// Resolves the flow role from the artifact type; external endpoints take their role from their direction.
    /// </summary>
    /// <param name="node">The node.</param>
    public static FlowRole ResolveFlowRole(BizTalkTopologyNodeDto node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // Maps and schemas share the Validation role, and pipelines fall into Ingress or Egress by
        // the type that ResolvePipelineArtifact gave them.
        return ResolveArtifactType(node) switch
        {
            FlowArtifactType.ExternalEndpoint => ResolveEndpointRole(node),
            FlowArtifactType.ReceiveLocation => FlowRole.Ingress,
            FlowArtifactType.ReceivePipeline => FlowRole.Ingress,
            FlowArtifactType.ReceivePort => FlowRole.Ingress,
            FlowArtifactType.Orchestration => FlowRole.Processing,
            FlowArtifactType.Map => FlowRole.Validation,
            FlowArtifactType.Schema => FlowRole.Validation,
            FlowArtifactType.SendPipeline => FlowRole.Egress,
            FlowArtifactType.SendPort => FlowRole.Egress,
            FlowArtifactType.SendPortGroup => FlowRole.Egress,
            _ => FlowRole.Unknown
        };
    }

    /// <summary>
    /// The node type is lowercased before matching, so ReceivePort and RECEIVEPORT are the same,
    /// and a null type becomes Unknown. A generic pipeline node is refined into a send or receive
    /// pipeline.
    /// </summary>
    public static FlowArtifactType ResolveArtifactType(BizTalkTopologyNodeDto node)
    {
        ArgumentNullException.ThrowIfNull(node);

        return (node.NodeType ?? string.Empty).ToLowerInvariant() switch
        {
            "externalendpoint" => FlowArtifactType.ExternalEndpoint,
            "receivelocation" => FlowArtifactType.ReceiveLocation,
            "receiveport" => FlowArtifactType.ReceivePort,
            "orchestration" => FlowArtifactType.Orchestration,
            "map" => FlowArtifactType.Map,
            "schema" => FlowArtifactType.Schema,
            "sendport" => FlowArtifactType.SendPort,
            "sendportgroup" => FlowArtifactType.SendPortGroup,
            "pipeline" => ResolvePipelineArtifact(node),
            _ => FlowArtifactType.Unknown
        };
    }

    /// <summary>
    /// Derives a readable business-label candidate from an artifact name.
    /// </summary>
    /// <param name="artifactName">The artifact name.</param>
    public static string DeriveBusinessLabel(string artifactName)
    {
        // Returns null for blank input or when nothing but separators remains.
        if (string.IsNullOrWhiteSpace(artifactName))
        {
            return null;
        }

        var trimmed = artifactName.Trim();

        // Only the segment after the last dot is kept, e.g. App.Orders.ProcessXMLOrder_v2 becomes
        // ProcessXMLOrder_v2; a trailing dot leaves the name whole.
        var dotIndex = trimmed.LastIndexOf('.');
        if (dotIndex >= 0 && dotIndex < trimmed.Length - 1)
        {
            trimmed = trimmed[(dotIndex + 1)..];
        }

        // Underscores and hyphens become spaces before the CamelCase pass, so ProcessXMLOrder_v2
        // ends as Process XML Order v2. Spaces go before X, which follows lower-case s, and before
        // O, which ends the acronym before lower-case r, but not before M or L.
        trimmed = trimmed.Replace('_', ' ').Replace('-', ' ');

        var builder = new System.Text.StringBuilder(trimmed.Length + 8);
        for (var index = 0; index < trimmed.Length; index++)
        {
            // Split CamelCase at every boundary: a new word opens where an upper-case letter either
            // follows a lower-case letter or ends an acronym before a lower-case letter.
            var current = trimmed[index];
            if (index > 0 && char.IsUpper(current) && IsWordBoundary(trimmed, index))
            {
                builder.Append(' ');
            }

            builder.Append(current);
        }

        // Splitting and rejoining collapses runs of spaces left by adjacent separators into single
        // spaces.
        var words = builder.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return words.Length == 0 ? null : string.Join(' ', words);
    }

    public static string ResolveAdapterFamily(BizTalkTopologyNodeDto node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // TransportType takes precedence over Technology; both are trimmed, and a blank value
        // counts as missing.
        return NullIfBlank(node.Properties?.GetValueOrDefault("TransportType")) ?? NullIfBlank(node.Technology);
    }

    private static FlowArtifactType ResolvePipelineArtifact(BizTalkTopologyNodeDto node)
    {
        // Only Send or Receive, ignoring case, resolves; any other value leaves the pipeline
        // Unknown, so Reconstruct drops it.
        var pipelineType = node.Properties?.GetValueOrDefault("PipelineType");
        if (string.Equals(pipelineType, "Send", StringComparison.OrdinalIgnoreCase))
        {
            return FlowArtifactType.SendPipeline;
        }

        if (string.Equals(pipelineType, "Receive", StringComparison.OrdinalIgnoreCase))
        {
            return FlowArtifactType.ReceivePipeline;
        }

        return FlowArtifactType.Unknown;
    }

    private static FlowRole ResolveEndpointRole(BizTalkTopologyNodeDto node)
    {
        var direction = node.Properties?.GetValueOrDefault("Direction");

        if (string.Equals(direction, "Inbound", StringComparison.OrdinalIgnoreCase))
        {
            return FlowRole.Ingress;
        }

        if (string.Equals(direction, "Outbound", StringComparison.OrdinalIgnoreCase))
        {
            return FlowRole.Egress;
        }

        return FlowRole.Unknown;
    }

    /// <summary>
    /// Lightweight ordering so the sequence reads top-down:
    /// inbound endpoint -> receive location -> receive pipeline -> receive port -> orchestration -> map
    /// -> schema -> send pipeline -> send port -> send port group -> outbound endpoint.
    /// Unknown facts sink to the end instead of being invented a position.
    /// </summary>
    /// <param name="role">The role.</param>
    /// <param name="artifactType">The artifact type.</param>
    private static int FlowPosition(FlowRole role, FlowArtifactType artifactType)
    {
        // Inbound endpoints sort first at 0 and outbound endpoints last among known types at 100.
        // Steps with equal positions are ordered by artifact name.
        return artifactType switch
        {
            FlowArtifactType.ExternalEndpoint => role == FlowRole.Egress ? 100 : 0,
            FlowArtifactType.ReceiveLocation => 10,
            FlowArtifactType.ReceivePipeline => 20,
            FlowArtifactType.ReceivePort => 30,
            FlowArtifactType.Orchestration => 40,
            FlowArtifactType.Map => 50,
            FlowArtifactType.Schema => 55,
            FlowArtifactType.SendPipeline => 60,
            FlowArtifactType.SendPort => 70,
            FlowArtifactType.SendPortGroup => 75,
            _ => 200
        };
    }

    /// <summary>
    /// Link anchors are limited to receive locations, receive ports, orchestrations and send ports.
    /// </summary>
    private static bool IsAnchor(FlowArtifactType artifactType) => artifactType switch
    {
        FlowArtifactType.ReceiveLocation => true,
        FlowArtifactType.ReceivePort => true,
        FlowArtifactType.Orchestration => true,
        FlowArtifactType.SendPort => true,
        _ => false
    };

    /// <summary>
    /// Requires i greater than zero, which DeriveBusinessLabel checks first. The last character has
    /// no following letter, so it never ends an acronym, and an all-capitals name such as ABC stays
    /// one word.
    /// </summary>
    private static bool IsWordBoundary(string value, int i)
    {
        var previousIsLower = char.IsLower(value[i - 1]);
        var nextIsLower = i + 1 < value.Length && char.IsLower(value[i + 1]);
        return previousIsLower || (char.IsUpper(value[i - 1]) && nextIsLower);
    }

    private static string NullIfBlank(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
