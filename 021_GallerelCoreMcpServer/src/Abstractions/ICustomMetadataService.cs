namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to custom metadata configuration (CONFIG.CUSTOMMETADATA).</summary>
public interface ICustomMetadataService
{
    /// <summary>Lists custom metadata ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<CustomMetaDataDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns custom metadata whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<CustomMetaDataDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a custom metadata item by exact name (case-insensitive) or null.</summary>
    Task<CustomMetaDataDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
