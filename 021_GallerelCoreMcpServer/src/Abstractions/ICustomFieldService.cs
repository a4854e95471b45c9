namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to custom field configuration (CONFIG.CUSTOMFIELD).</summary>
public interface ICustomFieldService
{
    /// <summary>Lists custom fields ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<CustomFieldDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns custom fields whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<CustomFieldDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a custom field by exact name (case-insensitive) or null.</summary>
    Task<CustomFieldDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
