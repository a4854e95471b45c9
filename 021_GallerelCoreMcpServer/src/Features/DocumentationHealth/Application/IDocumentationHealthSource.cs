using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

/// <summary>
/// Read seam over the generic <c>ArticleConfigurationService</c> for the
/// MCP-DEV-028 health-check read pass.
/// </summary>
/// <remarks>
/// Split out from the tool service for the same reason as
/// <c>IDocumentationContextSource</c> (MCP-DEV-024/025): the generic service is
/// ~65 methods and cannot be stubbed alongside the MCP-DEV-014
/// semantic-search factory constructor. Production implementation reads the
/// already environment-scoped generic service, so environment isolation and
/// Draft overlay behavior are inherited verbatim.
/// </remarks>
public interface IDocumentationHealthSource
{
    /// <summary>
    /// All documentation-health findings of the environment, ordered by rule
    /// code then article display name then article id (deterministic report),
    /// optionally filtered by rule and by article document type.
    /// </summary>
    /// <param name="rule">Optional rule filter; <c>null</c> = all five rules.</param>
    /// <param name="documentType">Optional article document type filter; <c>null</c> = all types.</param>
    List<DocumentationHealthFinding> GetFindings(
        DocumentationHealthRule? rule,
        ArticleDocumentType? documentType);
}
