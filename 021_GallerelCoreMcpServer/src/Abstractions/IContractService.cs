namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to contract configuration (CONFIG.CONTRACT).</summary>
public interface IContractService
{
    /// <summary>Lists contracts ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ContractDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns contracts whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<ContractDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a contract by exact name (case-insensitive) or null.</summary>
    Task<ContractDto?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>Lists contracts related to the named service. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ContractDto>> ListByServiceAsync(string serviceName, int take, int skip, CancellationToken ct = default);

    /// <summary>Lists contracts in the named system, ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<ContractDto>> ListBySystemAsync(string systemName, int take, int skip, CancellationToken ct = default);
}
