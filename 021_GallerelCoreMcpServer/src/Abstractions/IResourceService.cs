namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to resource configuration (CONFIG.RESOURCE).</summary>
public interface IResourceService
{
    /// <summary>Lists resources ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ResourceDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns resources whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<ResourceDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a resource by exact name (case-insensitive) or null.</summary>
    Task<ResourceDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>Lists resources in the named category, ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ResourceDto>> ListByCategoryAsync(string categoryName, int take, int skip, CancellationToken ct = default);

    /// <summary>Lists resources in the named application, ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ResourceDto>> ListByApplicationAsync(string applicationName, int take, int skip, CancellationToken ct = default);
}
