namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.Integrations.Application;

/// <summary>Read-only access to integration configuration (CONFIG.INTEGRATION).</summary>
public interface IIntegrationService
{
    /// <summary>Lists integrations ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<IntegrationDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns integrations whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<IntegrationDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns an integration by exact name (case-insensitive) or null.</summary>
    Task<IntegrationDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>Lists integrations with metadata matching <paramref name="metadataValueSubstring"/>. Use take/skip for paging.</summary>
    Task<IReadOnlyList<IntegrationWithMetadataDto>> ListWithMetadataAsync(string metadataValueSubstring, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns an integration augmented with its relationships, or null when the integration is not found.</summary>
    Task<IntegrationWithRelationshipsDto?> GetWithRelationshipsAsync(string name, CancellationToken ct = default);

    /// <summary>Integration explainer composing the integration and its related context.</summary>
    Task<IntegrationExplainResult> ExplainAsync(string name, CancellationToken ct = default);
}
