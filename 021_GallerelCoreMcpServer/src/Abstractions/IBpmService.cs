namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to BPM configuration (CONFIG.BPM).</summary>
public interface IBpmService
{
    /// <summary>Lists BPMs ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<BpmDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns BPMs whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<BpmDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a BPM detail, or null if not found.</summary>
    Task<BpmDetailDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
