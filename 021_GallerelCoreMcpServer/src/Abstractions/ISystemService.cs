namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.Systems.Application;

/// <summary>Read-only access to system configuration (CONFIG.SYSTEM).</summary>
public interface ISystemService
{
    /// <summary>Lists systems ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<SystemDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns systems whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<SystemDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a system by exact name (case-insensitive) or null.</summary>
    Task<SystemDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>Returns a system with its services, or null when the system is not found.</summary>
    Task<SystemWithServicesDto?> GetWithServicesAsync(string name, CancellationToken ct = default);

    /// <summary>System explainer composing the system with its related context.</summary>
    Task<SystemExplainResult> ExplainAsync(string name, CancellationToken ct = default);
}
