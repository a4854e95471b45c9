namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to category configuration (CONFIG.CATEGORY).</summary>
public interface ICategoryService
{
    /// <summary>Lists categories ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<CategoryDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns categories whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<CategoryDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a category by exact name (case-insensitive) or null.</summary>
    Task<CategoryDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
