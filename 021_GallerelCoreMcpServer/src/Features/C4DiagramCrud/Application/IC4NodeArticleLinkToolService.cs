using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>MCP-CRM-011 application service for C4 node ⇄ article link management.</summary>
[Description("Application service for C4 node-to-article link management.")]
public interface IC4NodeArticleLinkToolService
{
    /// <summary>Create or reactivate a node ⇄ article link.</summary>
    [Description("Create or reactivate a C4 node ⇄ article link.")]
    Task<object> LinkAsync(
        [Description("Diagram id.")]                                          int          diagramId,
        [Description("Node id.")]                                             int          nodeId,
        [Description("Target article slug (e.g. \"gaming-canteen\").")]       string       slug,
        CancellationToken ct = default);
}
