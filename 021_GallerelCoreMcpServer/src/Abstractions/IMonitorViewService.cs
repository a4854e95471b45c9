namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.MonitorViews.Application;

/// <summary>Read-only access to monitor view configuration (CONFIG.MONITORVIEW).</summary>
public interface IMonitorViewService
{
    /// <summary>Lists monitor views ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<MonitorViewDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns monitor views whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<MonitorViewDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a monitor view by exact name (case-insensitive) or null.</summary>
    Task<MonitorViewDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>Lists monitor views whose linked integration metadata matches <paramref name="metadataValueSubstring"/>. Use take/skip for paging.</summary>
    Task<IReadOnlyList<MonitorViewWithIntegrationsDto>> ListWithIntegrationMetadataAsync(string metadataValueSubstring, int take, int skip, CancellationToken ct = default);

    /// <summary>MonitorView explainer composing the monitor view with its related context.</summary>
    Task<MonitorViewExplainResult> ExplainAsync(string name, CancellationToken ct = default);
}
