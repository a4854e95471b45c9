using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Represents a node in a BizTalk architecture topology.</summary>
public record TopologyNode(
	/// <summary>Unique node identifier (e.g., "receive-file-in").</summary>
	string Id,
	/// <summary>Node type: "ApplicationHost", "ReceiveLocation", "ReceivePort", "Orchestration", "SendPort", "SendPortGroup".</summary>
	[Description("Node type: ApplicationHost, ReceiveLocation, ReceivePort, Orchestration, SendPort, SendPortGroup")] string NodeType,
	/// <summary>Display label.</summary>
	[Description("Display label")] string Label,
	/// <summary>Technical adapter type (e.g., "FILE", "SOAP", "HTTP").</summary>
	[Description("Technical adapter type (e.g., 'FILE', 'SOAP', 'HTTP')")] string Technology,
	/// <summary>Detailed description or metadata.</summary>
	[Description("Detailed description or metadata")] string Description,
	/// <summary>Additional metadata properties.</summary>
	[Description("Additional metadata properties")] Dictionary<string, string> Properties);

/// <summary>Represents an edge (connection) in a BizTalk architecture topology.</summary>
public record TopologyEdge(
	/// <summary>Source node ID.</summary>
	string SourceId,
	/// <summary>Target node ID.</summary>
	string TargetId,
	/// <summary>Edge type: "Orchestration-ReceivePort", "Orchestration-SendPort", etc.</summary>
	[Description("Edge type: Orchestration-ReceivePort, Orchestration-SendPort, etc.")] string EdgeType,
	/// <summary>Optional label for the connection.</summary>
	string Label,
	/// <summary>Technical adapter type at destination.</summary>
	[Description("Technical adapter type at destination")] string Technology,
	/// <summary>Additional edge properties (e.g., EnableTracking for orchestrations).</summary>
	[Description("Additional edge properties (e.g., EnableTracking for orchestrations)")] Dictionary<string, string>? Properties = null);
