namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Represents a BPM contract (user-defined logical grouping).
/// </summary>
/// <param name="Id">The database ID of the contract.</param>
/// <param name="Name">The unique name of the contract.</param>
/// <param name="Description">Human-readable description of the contract.</param>
/// <param name="IsActive">Whether the contract is active.</param>
/// <param name="CreatedUtc">UTC timestamp when the contract was created.</param>
public record ContractDto(
    int Id,
    string Name,
    string Description,
    bool IsActive,
    DateTime CreatedUtc);
