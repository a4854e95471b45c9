namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.LogEvents.Application;

/// <summary>
/// Windowed failure analytics over log events. Read-only.
/// </summary>
public interface ILogEventService
{
    /// <summary>
    /// Group-by summary across the selected window with optional scope filters and paging.
    /// </summary>
    Task<FailureSummary> SummarizeAsync(
        string groupBy,
        FailureWindow window,
        string name,
        int take,
        int skip,
        CancellationToken ct);

    /// <summary>
    /// Lists failed log events across a window.
    /// Supports take/skip paging.
    /// </summary>
    Task<FailedEventPage> ListAsync(
        FailureWindow window,
        string? integrationName,
        string? systemName,
        string? serviceName,
        int take,
        int skip,
        CancellationToken ct);
}
