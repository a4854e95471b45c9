using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

/// <summary>
/// MCP-DEV-028 application service for the <c>get_documentation_health</c>
/// tool (<c>Features/DocumentationHealth/Tools/HealthMcpTools.cs</c>).
/// Read-only; all data environment-scoped and resolved per call from the
/// supplied environment argument.
/// </summary>
public interface IDocumentationHealthToolService
{
    /// <summary>
    /// Gets the environment-wide documentation-health report (five rule
    /// families; Draft overlay), optionally filtered by rule and document
    /// type.
    /// </summary>
    Task<object> GetAsync(
        [Description("Optional rule filter: ProfileConformance (DH-1), ArticleTypeGuess (DH-2), AuthoringTemplateCorrectness (DH-3), DomainCluster (DH-4), ContentIntent (DH-5).")] string? rule,
        [Description("Optional article document type filter (e.g. Concept, Reference, Tutorial, How-To, Explanation).")] byte? documentType,
        CancellationToken ct = default);
}
