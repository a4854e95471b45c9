namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Service contract for listing and resolving Gallerel application configurations.
/// </summary>
public interface IApplicationService
{
    /// <summary>List applications using pagination.</summary>
    Task<IReadOnlyList<ApplicationDto>> ListAsync(
        int take,
        int skip,
        CancellationToken ct = default);

    /// <summary>Search applications by a term matched against the configuration name.</summary>
    Task<IReadOnlyList<ApplicationDto>> SearchByNameAsync(
        string term,
        int take,
        int skip,
        CancellationToken ct = default);

    /// <summary>Load one application by name. Returns <see langword="null"/> when missing.</summary>
    Task<ApplicationDto?> GetByNameAsync(
        string name,
        CancellationToken ct = default);

    /// <summary>Load an application by name together with its resources. Returns <see langword="null"/> when the application is missing.</summary>
    Task<ApplicationWithResourcesDto?> GetWithResourcesAsync(
        string name,
        CancellationToken ct = default);
}
