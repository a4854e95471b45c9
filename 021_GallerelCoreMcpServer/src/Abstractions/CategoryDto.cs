namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Represents a BPM category with its metadata.
/// </summary>
/// <param name="Id">The database ID of the category.</param>
/// <param name="Name">The unique name of the category (e.g., "TransportTypes", "InterfaceTypes").</param>
/// <param name="Description">Human-readable description of the category.</param>
/// <param name="CreatedUtc">UTC timestamp when the category was created.</param>
public record CategoryDto(
    int Id,
    string Name,
    string Description,
    DateTime CreatedUtc);
