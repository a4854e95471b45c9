namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Message topology information showing message flows between applications in Gallerel.
/// Includes the target application and any applications with message flow connections (senders and receivers).
/// System applications are excluded from the results.
/// Returns a JSON structure optimized for visualization tools like ReactFlow.
/// Also available as resource at gallerel://graph/topology?application={applicationName}
/// </summary>
/// <param name="PrimaryApplication">
/// The starting application for topology analysis. Use exact name from Gallerel Core API.
/// Case-insensitive matching. Examples: "FabrikamIntegration", "LOB_Sales".
/// </param>
/// <param name="ReferencedApplications">
/// List of related application names that this application exchanges messages with.
/// Includes applications that send messages TO or receive messages FROM the primary application.
/// Excludes system applications and monitoring infrastructure.
///
/// This list can be passed to McpGraphGetNetworkTopologySummary to fetch
/// topology information for all related systems in a single cohesive view.
/// </param>
/// <param name="HasDtaActivity">
/// Indicates whether DTA tracking data exists for this application.
/// When true, execution history, transaction records, and performance metrics are available.
/// </param>
/// <param name="TotalNodes">
/// Total number of nodes (applications, messages, resources) in the complete network.
/// </param>
/// <param name="TotalEdges">
/// Total number of edges (message flows) in the complete network.
/// </param>
/// <param name="Narrative">
/// AI-ready narrative text explaining this view against the complete network.
/// Helps agents understand the primary application context and how to fetch related systems.
/// </param>
public record TopologyScopeInfo(
    string PrimaryApplication,
    List<string> ReferencedApplications,
    bool HasDtaActivity,
    int TotalNodes,
    int TotalEdges,
    string Narrative);

/// <summary>
/// Topology information showing the primary application and any applications with message flow connections.
/// Returns a JSON structure optimized for visualization tools like ReactFlow.
/// </summary>
/// <param name="ApplicationName">The name of the target application that was queried</param>
/// <param name="Description">Human-readable description of the topology scope</param>
/// <param name="IncludesReferencedApplications">Whether the topology includes applications with message flow connections</param>
/// <param name="Nodes">List of nodes (applications and queues) in the network</param>
/// <param name="Edges">List of edges (message flows) between nodes</param>
/// <param name="Scope">
/// Metadata about the topology scope and related systems.
/// Contains the narrative and ReferencedApplications for fetching related systems.
/// </param>
public record BizTalkTopologyGraph(
    string ApplicationName,
    string Description,
    bool IncludesReferencedApplications,
    List<TopologyNode> Nodes,
    List<TopologyEdge> Edges,
    TopologyScopeInfo Scope);
