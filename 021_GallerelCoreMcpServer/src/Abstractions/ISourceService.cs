namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to source configuration (CONFIG.SOURCE).</summary>
public interface ISourceService
{
    /// <summary>Lists sources ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<SourceDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns sources whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<SourceDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a source by exact name (case-insensitive) or null.</summary>
    Task<SourceDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
