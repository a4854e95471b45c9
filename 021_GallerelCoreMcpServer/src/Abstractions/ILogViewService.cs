namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.LogViews.Application;

/// <summary>Read-only access to log view configuration (CONFIG.LOGVIEW).</summary>
public interface ILogViewService
{
    /// <summary>Lists log views ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<LogViewDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns log views whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<LogViewDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a log view by exact name (case-insensitive) or null.</summary>
    Task<LogViewDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>LogView explainer composing the log view with its related context.</summary>
    Task<LogViewExplainResult> ExplainAsync(string name, CancellationToken ct = default);
}
