namespace Gallerel.Core.McpServer.Features.Services.Application;

/// <summary>
/// Represents the result of the Service Explain feature, containing service information, system details, integrations,
/// contracts, relationships, and metadata.
/// </summary>
public record ServiceExplainResult(
    int Id,
    string Name,
    string? Description,
    short Direction,
    bool IsActive,
    DateTime Created,
    int? SystemId,
    string? SystemName,
    IReadOnlyList<ServiceExplainResult.IntegrationInfo> Integrations,
    IReadOnlyList<ServiceExplainResult.ContractInfo> Contracts,
    IReadOnlyList<ServiceExplainResult.ServiceRelationInfo> Relations,
    IReadOnlyList<ServiceExplainResult.MetadataEntry> Metadata
)
{
    /// <summary>
    /// Contains information about a service, including its unique identifier, name, description, direction, status, and
    /// creation timestamp.
    /// </summary>
    public record ServiceInfo(int Id, string Name, string Description, int Direction, bool IsActive, DateTime CreatedUtc);

    /// <summary>
    /// Represents basic identifying information for a System.
    /// </summary>
    public record SystemInfo(int Id, string Name, string Description);

    /// <summary>
    /// Provides basic information about an integration, including its unique identifier, name, and description.
    /// </summary>
    public record IntegrationInfo(int Id, string Name, string? Description, string? RuntimeIntegrationType);

    /// <summary>
    /// Represents information about a contract, including its unique identifier, name, description, and associated system
    /// name.
    /// </summary>
    public record ContractInfo(int Id, string Name, string Description, string SystemName);

    /// <summary>
    /// Represents the relationship between two services, indicating the sending and receiving services and whether they
    /// operate within the same system.
    /// </summary>
    public record ServiceRelationInfo(int Id, int LhsServiceId, int RhsServiceId, string? Description, string? RelationType, string? MetadataRelationKey, string? MetadataRelationValue);

    /// <summary>
    /// Represents a metadata entry consisting of a name and a corresponding value.
    /// </summary>
    public record MetadataEntry(string Name, string Value);
}
