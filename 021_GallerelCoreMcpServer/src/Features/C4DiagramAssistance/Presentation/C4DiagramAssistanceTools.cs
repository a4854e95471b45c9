/*
 * Exposes eight read-only MCP tools in the c4-diagrams group, each forwarding its arguments
 * unchanged to IC4DiagramAssistanceToolService and returning the service result as the tool
 * response. The class-level Authorize attribute applies the repository read policy to every tool.
 * Errors follow one pattern: cancellation passes through untouched, while any other exception is
 * logged with its id and replaced by an InvalidOperationException carrying a generic retry
 * message. Only the set overview and diagram context tools turn a null result into a not-found
 * text message; the others return whatever the service gives.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;
using Gallerel.Core.McpServer.Tools;
using ModelContextProtocol.Server;
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Presentation;

/// <summary>
/// Presentation: MCP tools that expose C4 diagram assistance capabilities
/// for coverage reports, entity usage, missing candidates, and impact analysis.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramAssistanceTools
{
    /// <summary>
    /// All domain logic sits behind this service; the tool methods only add logging, error shaping
    /// and not-found messages.
    /// </summary>
    private readonly IC4DiagramAssistanceToolService _service;
    /// <summary>
    /// Used only in the catch blocks, so successful calls log nothing here.
    /// </summary>
    private readonly ILogger<C4DiagramAssistanceTools> _logger;

    public C4DiagramAssistanceTools(
        IC4DiagramAssistanceToolService service,
        ILogger<C4DiagramAssistanceTools> logger)
    {
        _service = service;
        // The logger is typed to this class, so its entries carry this class as their category.
        _logger = logger;
    }

    /// <summary>
    /// These flags tell MCP clients the tool only reads state and reaches no outside systems; every
    /// tool in this class sets the same values.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns a high-level overview of a C4 diagram set: set metadata, all diagrams in the set, and per-diagram assistance summaries with coverage percentages, suggestion counts, and impact counts. The result also explains each diagram's scope requirement so L2 Container diagrams are understood as System-scoped and L3 Component diagrams as Service-scoped. Use when the user wants to understand the overall state of a diagram set.")]
    public async Task<object> GetC4DiagramSetOverview(
        [Description("The C4 diagram set ID to get an overview for")] int setId,
        CancellationToken ct = default)
    {
        // The try wraps the service call, so anything the service throws is shaped by the catch
        // below.
        try
        {
            // The set id is not range-checked here; zero or negative ids go straight to the
            // service.
            var overview = await _service.GetSetOverviewAsync(setId, ct);

            // Null is treated as an unknown set id, and a plain string is returned so the client
            // gets a readable answer instead of an error.
            if (overview is null)
                return $"No C4 diagram set found with ID {setId}.";

            return overview;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter above lets OperationCanceledException escape unlogged; every
            // other failure is logged here with the full exception and the set id.
            _logger.LogError(ex, "Failed to get C4 diagram set overview for set {SetId}", setId);
            // The original exception is not attached as the inner exception, so the client sees
            // only this generic text and the details stay in the log.
            throw new InvalidOperationException(
                $"Failed to retrieve C4 diagram set overview for set {setId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns a coverage matrix for a C4 diagram set showing per-element, per-rule coverage status for every diagram. Each cell indicates whether a specific element satisfies a coverage rule (e.g., missing description, missing technology). Use to assess completeness of diagrams in a set.")]
    public async Task<object> GetC4DiagramCoverageMatrix(
        [Description("The C4 diagram set ID to get coverage for")] int setId,
        CancellationToken ct = default)
    {
        try
        {
            // There is no null check here: whatever the service returns, including null, goes back
            // to the client as is.
            var matrix = await _service.GetCoverageMatrixAsync(setId, ct);
            return matrix;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get C4 coverage matrix for set {SetId}", setId);
            // Each tool uses its own message text, so the client can tell which operation failed
            // even without the log.
            throw new InvalidOperationException(
                $"Failed to retrieve C4 coverage matrix for set {setId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns entity usage across all diagrams in a C4 diagram set. Shows which repository entities (systems, services) appear on which diagrams. Optionally filter to a specific entity. Use to understand entity coverage and find entities that appear on multiple or zero diagrams.")]
    public async Task<object> GetC4DiagramEntityUsage(
        [Description("The C4 diagram set ID")] int setId,
        [Description("Optional: filter to a specific entity ID")] int? entityId = null,
        CancellationToken ct = default)
    {
        try
        {
            // entityId may be null and is forwarded unchanged; any filtering happens inside the
            // service.
            var usage = await _service.GetEntityUsageAsync(setId, entityId, ct);
            return usage;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get C4 entity usage for set {SetId}", setId);
            throw new InvalidOperationException(
                $"Failed to retrieve C4 entity usage for set {setId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns related entity candidates that could be added to a specific C4 diagram. Includes missing services, missing systems, missing integrations, and boundary suggestions. Candidates come from the deterministic, scope-aware rule engine, so Component diagrams are evaluated in Service terms and Container diagrams in System terms. Use when the user asks what else could be added to a diagram.")]
    public async Task<object> GetC4RelatedEntityCandidates(
        [Description("The C4 diagram ID to get candidates for")] int diagramId,
        CancellationToken ct = default)
    {
        try
        {
            // This tool is keyed by diagram id rather than set id, like ExplainC4DiagramContext.
            var candidates = await _service.GetRelatedEntityCandidatesAsync(diagramId, ct);
            return candidates;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Logs the diagram id, since this tool has no set argument.
            _logger.LogError(ex, "Failed to get C4 related entity candidates for diagram {DiagramId}", diagramId);
            throw new InvalidOperationException(
                $"Failed to retrieve C4 related entity candidates for diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns impact records for a C4 diagram set. Impacts flag cross-diagram consequences when structural changes occur (entity removed, rebound, promoted, stale). Optionally filter by status (Pending, Reviewed, Dismissed, Reopened) or risk level (Info, Low, Medium, High, Critical). Use to review pending impacts before promoting diagrams.")]
    public async Task<object> GetC4ImpactReview(
        [Description("The C4 diagram set ID")] int setId,
        [Description("Optional status filter: Pending, Reviewed, Dismissed, or Reopened")] string? status = null,
        [Description("Optional risk level filter: Info, Low, Medium, High, or Critical")] string? riskLevel = null,
        CancellationToken ct = default)
    {
        try
        {
            // status and riskLevel are raw strings forwarded without parsing or validation here,
            // so the service decides what an unrecognised value does.
            var review = await _service.GetImpactReviewAsync(setId, status, riskLevel, ct);
            return review;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the set id is logged, not the filter values.
            _logger.LogError(ex, "Failed to get C4 impact review for set {SetId}", setId);
            throw new InvalidOperationException(
                $"Failed to retrieve C4 impact review for set {setId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns deterministic static candidates for diagrams that may be missing from a C4 diagram set. Includes unmapped repository entities and missing baseline layer coverage such as L1 context, L2 container, and L3 component diagrams. Static baseline candidates also encode the intended scope semantics: L2 Container diagrams are System-scoped and L3 Component diagrams are Service-scoped. This tool does not invent AI-driven or dynamic suggestions; those should only be produced when the user explicitly asks for them.")]
    public async Task<object> GetC4MissingDiagramCandidates(
        [Description("The C4 diagram set ID")] int setId,
        CancellationToken ct = default)
    {
        try
        {
            // Returns the service's candidate list directly, with no mapping from null to a
            // message.
            var candidates = await _service.GetMissingDiagramCandidatesAsync(setId, ct);
            return candidates;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get C4 missing diagram candidates for set {SetId}", setId);
            throw new InvalidOperationException(
                $"Failed to retrieve C4 missing diagram candidates for set {setId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Compares C4 diagrams in a set by their scope, grouping them by scope entity (system or service). Use to understand which diagrams share the same scope and identify overlaps or gaps between Active and Draft versions.")]
    public async Task<object> CompareC4DiagramsByScope(
        [Description("The C4 diagram set ID")] int setId,
        CancellationToken ct = default)
    {
        try
        {
            // Grouping by scope entity is done entirely in the service; this method adds only
            // error handling.
            var comparison = await _service.CompareDiagramsByScopeAsync(setId, ct);
            return comparison;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to compare C4 diagrams by scope for set {SetId}", setId);
            throw new InvalidOperationException(
                $"Failed to compare C4 diagrams by scope for set {setId}. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Explains the full context of a single C4 diagram: metadata, structure (nodes, boundaries, connectors), set membership, current scope, expected scope requirement, and improvement suggestions. Use when the user asks to understand or explain a specific diagram in depth.")]
    public async Task<object> ExplainC4DiagramContext(
        [Description("The C4 diagram ID to explain")] int diagramId,
        CancellationToken ct = default)
    {
        try
        {
            var context = await _service.ExplainDiagramContextAsync(diagramId, ct);

            // Null is read as an unknown diagram id and turned into a text reply rather than an
            // exception, matching GetC4DiagramSetOverview.
            if (context is null)
                return $"No C4 diagram found with ID {diagramId}.";

            return context;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation again bypasses this path through the exception filter.
            _logger.LogError(ex, "Failed to explain C4 diagram context for diagram {DiagramId}", diagramId);
            // As in the other tools, there is no inner exception; the detail exists only in the
            // log entry above.
            throw new InvalidOperationException(
                $"Failed to explain C4 diagram context for diagram {diagramId}. Please try again.");
        }
    }
}
