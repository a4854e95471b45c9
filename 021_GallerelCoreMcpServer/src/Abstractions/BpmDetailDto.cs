namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Represents a BPM reference data item with key-value pair and metadata.
/// </summary>
/// <param name="Id">The database ID of the BPM item.</param>
/// <param name="Name">The unique key/name of the BPM item within its category.</param>
/// <param name="Description">Human-readable description of the BPM item.</param>
/// <param name="JsonData">JSON-serialized representation of the BPM item.</param>
/// <param name="IsActive">Whether the BPM item is active.</param>
/// <param name="CreatedUtc">UTC timestamp when the BPM item was created.</param>
public record BpmDetailDto(
    int Id,
    string Name,
    string Description,
    string JsonData,
    bool IsActive,
    DateTime CreatedUtc);
