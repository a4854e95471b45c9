namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Generates Mermaid Markdown from the Gallerel C4 Intermediate Layer
/// (see docs/Features/Epics/C4-AI-Generation-Mermaid-Markup-Epic.md).
/// </summary>
public interface IC4ILGeneratorService
{
    /// <summary>
    /// Run the full generation pipeline: envelope -> collect -> {scope levels: C4DSL,
    /// non-scope: selection | stitched Mermaid, full-repository: summary-index stitched
    /// Mermaid} -> repair -> refine -> template guardrails & draft/quarantine decision.
    /// </summary>
    /// <param name="request">Generation request (scope, type, options).</param>
    /// <param name="ct">Cancellation token.</param>
    Task<C4ILGenerationResult> GenerateAsync(C4ILGenerationRequest request, CancellationToken ct = default);
}
