namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to domain configuration (CONFIG.DOMAIN).</summary>
public interface IDomainService
{
    /// <summary>Lists domains ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<DomainDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns domains whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<DomainDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a domain by exact name (case-insensitive) or null.</summary>
    Task<DomainDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
