using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

/// <summary>
/// MCP-DEV-029 application service for the <c>get_change_impact</c> tool
/// (<c>Features/DocumentationHealth/Tools/ChangeImpactDryRunMcpTools.cs</c>).
/// Read-only; all data environment-scoped and resolved per call from the
/// supplied environment argument.
/// </summary>
public interface IChangeImpactToolService
{
    /// <summary>
    /// Gets transitive helm consumers of an article — "if I change this article,
    /// what breaks", plus would-be recipients for UNPUBLISHED articles.
    /// </summary>
    Task<object> GetAsync(
        [Description("Target article slug (Article.Name) — the change target.")] string slug,
        [Description("Optional transitive depth cap (default 3, clamped 1-5).")] int? depth,
        CancellationToken ct = default);
}
