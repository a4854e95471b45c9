/*
 * Turns a topology graph into an ordered runtime flow. Each node's NodeType string is mapped to an
 * artifact type, and that type gives a flow role. Nodes whose role comes out Ignored are dropped.
 * The remaining steps are sorted by a fixed position per artifact type, with ties broken by name,
 * and then numbered. Each step also gets a readable label built from the node label, an adapter
 * family, and source and target schemas read from the node's property bag.
 */
using System.Text;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public static class BizTalkFlowReconstruction
{
    /// <summary>
    /// Throws on a null graph. For example, a "receiveport" node named "Rp" and an "orchestration"
    /// node named "Flow" get positions 30 and 40, so they come out with OrderIndex 0 and 1.
    /// </summary>
    public static RuntimeFlowModel Reconstruct(BizTalkTopologyGraphDto topology)
    {
        ArgumentNullException.ThrowIfNull(topology);

        var steps = new List<RuntimeFlowStepModel>();

        foreach (var node in topology.Nodes)
        {
            var role = ResolveFlowRole(node);
            if (role == FlowRole.Ignored)
            {
                continue;
            }

            var artifactType = ResolveArtifactType(node);
            // A node without a property bag yields null schemas through the null-conditional
            // lookups rather than throwing.
            var properties = node.Properties;
            steps.Add(new RuntimeFlowStepModel
            {
                Role = role,
                ArtifactType = artifactType,
                ArtifactName = node.Label,
                TopologyNodeId = node.Id,
                AdapterFamily = ResolveAdapterFamily(node),
                BusinessLabelCandidate = DeriveBusinessLabel(node.Label),
                SourceSchema = NullIfBlank(properties?.GetValueOrDefault("SourceSchema")),
                TargetSchema = NullIfBlank(properties?.GetValueOrDefault("TargetSchema")),
                IsLinkAnchor = IsAnchor(artifactType)
            });
        }

        // LINQ OrderBy is stable, so steps with equal position and names that match
        // case-insensitively keep their topology order.
        var ordered = steps
            .OrderBy(step => FlowPosition(step.Role, step.ArtifactType))
            .ThenBy(step => step.ArtifactName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // OrderIndex is assigned only after sorting, so it reflects the final flow position rather
        // than the node's place in the graph.
        for (var i = 0; i < ordered.Count; i++)
        {
            ordered[i].OrderIndex = i;
        }

        return new RuntimeFlowModel
        {
            ApplicationName = topology.ApplicationName,
            Steps = ordered
        };
    }

    /// <summary>
    /// Every artifact type except ExternalEndpoint maps to a fixed role. Endpoints depend on their
    /// Direction property. Any type ResolveArtifactType reports as Ignored, including a pipeline
    /// with no recognized PipelineType, falls to the default arm.
    /// </summary>
    public static FlowRole ResolveFlowRole(BizTalkTopologyNodeDto node)
    {
        ArgumentNullException.ThrowIfNull(node);

        var artifactType = ResolveArtifactType(node);
        return artifactType switch
        {
            FlowArtifactType.ExternalEndpoint => ResolveEndpointRole(node),
            FlowArtifactType.ReceiveLocation => FlowRole.Receive,
            FlowArtifactType.ReceiveHandler => FlowRole.Receive,
            FlowArtifactType.ReceiveLocationPipelineComponent => FlowRole.Receive,
            FlowArtifactType.OrchestrationService => FlowRole.Process,
            FlowArtifactType.Map => FlowRole.Transform,
            FlowArtifactType.Schema => FlowRole.Transform,
            FlowArtifactType.SendHandler => FlowRole.Send,
            FlowArtifactType.SendLocationPipelineComponent => FlowRole.Send,
            FlowArtifactType.SendPortGroup => FlowRole.Send,
            _ => FlowRole.Ignored
        };
    }

    public static FlowArtifactType ResolveArtifactType(BizTalkTopologyNodeDto node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // A null NodeType becomes empty and falls to Ignored. Lower-casing lets "ReceivePort" and
        // "receiveport" match the same arm.
        var nodeType = (node.NodeType ?? string.Empty).ToLowerInvariant();
        return nodeType switch
        {
            "externalendpoint" => FlowArtifactType.ExternalEndpoint,
            "receivelocation" => FlowArtifactType.ReceiveLocation,
            "receiveport" => FlowArtifactType.ReceiveHandler,
            "orchestration" => FlowArtifactType.OrchestrationService,
            "map" => FlowArtifactType.Map,
            "schema" => FlowArtifactType.Schema,
            "sendport" => FlowArtifactType.SendHandler,
            "sendportgroup" => FlowArtifactType.SendPortGroup,
            "pipeline" => ResolvePipelineArtifact(node),
            _ => FlowArtifactType.Ignored
        };
    }

    /// <summary>
    /// The label is the text after the last dot, with underscores and hyphens turned into spaces
    /// and camel case split. For example, "Orders.XMLData_in" gives "XMLData_in", then "XMLData
    /// in", then "XML Data in", because only the D in XMLData starts a new word.
    /// </summary>
    public static string? DeriveBusinessLabel(string? artifactName)
    {
        if (string.IsNullOrWhiteSpace(artifactName))
        {
            return null;
        }

        var value = artifactName.Trim();
        var lastDot = value.LastIndexOf('.');
        // A trailing dot, as in "Name.", leaves the whole value in place, because there is nothing
        // after the dot to keep.
        if (lastDot >= 0 && lastDot < value.Length - 1)
        {
            value = value[(lastDot + 1)..];
        }

        value = value.Replace('_', ' ').Replace('-', ' ');
        var builder = new StringBuilder(value.Length + 8);
        for (var i = 0; i < value.Length; i++)
        {
            var ch = value[i];
            // Skipping index 0 avoids a leading space and guarantees IsWordBoundary can read
            // value[i - 1].
            if (i > 0 && char.IsUpper(ch) && IsWordBoundary(value, i))
            {
                builder.Append(' ');
            }

            builder.Append(ch);
        }

        var normalized = builder.ToString()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Input made only of separators, such as "_-_", leaves no words and returns null.
        return normalized.Length == 0 ? null : string.Join(' ', normalized);
    }

    /// <summary>
    /// The TransportType property wins over the node's Technology value. Both are trimmed, and null
    /// is returned when both are blank.
    /// </summary>
    public static string? ResolveAdapterFamily(BizTalkTopologyNodeDto node)
    {
        ArgumentNullException.ThrowIfNull(node);

        var transport = NullIfBlank(node.Properties?.GetValueOrDefault("TransportType"));
        return transport ?? NullIfBlank(node.Technology);
    }

    /// <summary>
    /// Any PipelineType other than Send or Receive, matched case-insensitively, gives Ignored, so
    /// Reconstruct drops that pipeline node.
    /// </summary>
    private static FlowArtifactType ResolvePipelineArtifact(BizTalkTopologyNodeDto node)
    {
        var pipelineType = node.Properties?.GetValueOrDefault("PipelineType");
        if (string.Equals(pipelineType, "Send", StringComparison.OrdinalIgnoreCase))
        {
            return FlowArtifactType.SendLocationPipelineComponent;
        }

        if (string.Equals(pipelineType, "Receive", StringComparison.OrdinalIgnoreCase))
        {
            return FlowArtifactType.ReceiveLocationPipelineComponent;
        }

        return FlowArtifactType.Ignored;
    }

    /// <summary>
    /// A missing or unrecognized Direction gives Ignored, so the endpoint is dropped from the flow.
    /// </summary>
    private static FlowRole ResolveEndpointRole(BizTalkTopologyNodeDto node)
    {
        var direction = node.Properties?.GetValueOrDefault("Direction");
        if (string.Equals(direction, "Inbound", StringComparison.OrdinalIgnoreCase))
        {
            return FlowRole.Receive;
        }

        if (string.Equals(direction, "Outbound", StringComparison.OrdinalIgnoreCase))
        {
            return FlowRole.Send;
        }

        return FlowRole.Ignored;
    }

    /// <summary>
    /// Inbound endpoints sort at 0, ahead of receive locations at 10, and outbound endpoints sort
    /// at 100, after send port groups at 75. The gaps between values leave room for further types.
    /// Unmatched types sort at 200, after all of these.
    /// </summary>
    private static int FlowPosition(FlowRole role, FlowArtifactType artifactType)
    {
        return artifactType switch
        {
            FlowArtifactType.ExternalEndpoint => role == FlowRole.Send ? 100 : 0,
            FlowArtifactType.ReceiveLocation => 10,
            FlowArtifactType.ReceiveLocationPipelineComponent => 20,
            FlowArtifactType.ReceiveHandler => 30,
            FlowArtifactType.OrchestrationService => 40,
            FlowArtifactType.Map => 50,
            FlowArtifactType.Schema => 55,
            FlowArtifactType.SendLocationPipelineComponent => 60,
            FlowArtifactType.SendHandler => 70,
            FlowArtifactType.SendPortGroup => 75,
            _ => 200
        };
    }

    /// <summary>
    /// Only receive locations, receive ports, orchestrations and send ports are anchors. Pipeline
    /// components, maps, schemas, endpoints and port groups are not.
    /// </summary>
    private static bool IsAnchor(FlowArtifactType artifactType)
    {
        return artifactType == FlowArtifactType.ReceiveLocation
               || artifactType == FlowArtifactType.ReceiveHandler
               || artifactType == FlowArtifactType.OrchestrationService
               || artifactType == FlowArtifactType.SendHandler;
    }

    /// <summary>
    /// A capital starts a word when it follows a lowercase letter, or when it is the last capital
    /// of an acronym before lowercase letters. In "XMLData" that is the D but not the M. The caller
    /// guarantees i is at least 1.
    /// </summary>
    private static bool IsWordBoundary(string value, int i)
    {
        var previousIsLower = char.IsLower(value[i - 1]);
        var nextIsLower = i + 1 < value.Length && char.IsLower(value[i + 1]);
        return previousIsLower || (char.IsUpper(value[i - 1]) && nextIsLower);
    }

    /// <summary>
    /// Returns the trimmed value, so callers never store surrounding whitespace.
    /// </summary>
    private static string? NullIfBlank(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
