using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;

/// <summary>
/// MCP-DEV-024 application service for the <c>get_documentation_context</c> full-dump tool
/// (<c>Features/DocumentationGeneration/Tools/DocumentationContextMcpTools.cs</c>). Assembles the
/// bounded read-only context bundle for one anchor.
/// </summary>
/// <remarks>
/// ENV-SCOPE LOCK (GD-C4-06/07, MCP-DEV-002): every context source method resolves the environment
/// database from the request on each call; ambient <c>DefaultDB</c> is never mutated.
/// </remarks>
public interface IDocumentationContextToolService
{
    /// <summary>
    /// Full-dump context for one anchor (exactly one of resource / C4 diagram / C4 node).
    /// 404 on an unknown anchor. Read-only.
    /// </summary>
    Task<object> GetAsync(
        [Description("Monitor Group (Resource) id — the §3.1.3 primary production anchor.")]
        int? resourceId,
        [Description("C4 Diagram id (Container+ production path / Resource↔Diagram cross-view).")]
        int? c4DiagramId,
        [Description("C4 Node id (Component detail path).")]
        int? c4NodeId,
        CancellationToken ct = default);
}
