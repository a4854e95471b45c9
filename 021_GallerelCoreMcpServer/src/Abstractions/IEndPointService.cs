namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to endpoint configuration (CONFIG.ENDPOINTS).</summary>
public interface IEndPointService
{
    /// <summary>Lists endpoints ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<EndPointDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns endpoints whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<EndPointDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns an endpoint by exact name (case-insensitive) or null.</summary>
    Task<EndPointDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
