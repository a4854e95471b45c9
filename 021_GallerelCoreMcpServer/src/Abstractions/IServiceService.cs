namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.Services.Application;

/// <summary>Read-only access to service configuration (CONFIG.SERVICE).</summary>
public interface IServiceService
{
    /// <summary>Lists services ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ServiceDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns services whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<ServiceDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a service by exact name (case-insensitive) or null.</summary>
    Task<ServiceDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>Lists services in the named system, ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ServiceDto>> ListBySystemAsync(string systemName, int take, int skip, CancellationToken ct = default);

    /// <summary>Lists services in the named integration, ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ServiceDto>> ListByIntegrationAsync(string integrationName, int take, int skip, CancellationToken ct = default);

    /// <summary>Service explainer composing the service with its related context.</summary>
    Task<ServiceExplainResult> ExplainAsync(string name, CancellationToken ct = default);
}
