/*
 * Carries the explanation of one integration as a positional record: its own name, description,
 * active flag and creation time, plus read-only lists of related systems, services, contracts,
 * monitor views, resources, metadata entries and service relations, each item shaped by one of the
 * nested records.
 */
namespace Gallerel.Core.McpServer.Features.Integrations.Application;

/// <summary>
/// Record equality compares these lists by reference, not by their contents, so two results built
/// from separate but equal lists are not equal.
/// </summary>
public record IntegrationExplainResult(
    string Name,
    string? Description,
    bool IsActive,
    DateTime Created,
    IReadOnlyList<IntegrationExplainResult.SystemInfo> Systems,
    IReadOnlyList<IntegrationExplainResult.ServiceInfo> Services,
    IReadOnlyList<IntegrationExplainResult.ContractInfo> Contracts,
    IReadOnlyList<IntegrationExplainResult.MonitorViewInfo> MonitorViews,
    IReadOnlyList<IntegrationExplainResult.ResourceInfo> Resources,
    IReadOnlyList<IntegrationExplainResult.MetadataEntry> Metadata,
    IReadOnlyList<IntegrationExplainResult.ServiceRelationInfo> ServiceRelations)
{
    public record IntegrationInfo(int Id, string Name, string? Description, bool IsActive, DateTime CreatedUtc);

    public record MetadataEntry(string Name, string Value, string? Description);

    public record SystemInfo(int Id, string Name, bool IsActive, string? Description, string? WebSite);

    public record ServiceInfo(int Id, string Name, string? Description, int Direction, string? SystemName);

    /// <summary>
    /// The system and service are held by name only, and TransportContract may be null.
    /// </summary>
    public record ContractInfo(int Id, string Name, string? Description, bool IsActive, string? SystemName, string? ServiceName, TransportContractInfo? TransportContract);

    /// <summary>
    /// Endpoints and message types are held as names, not records.
    /// </summary>
    public record TransportContractInfo(int Id, string Name, string? Description, IReadOnlyList<string> EndPointNames, IReadOnlyList<string> MessageTypeNames);

    public record FlowInfo(string? From, string? To, bool IsInitiating);

    public record LogViewInfo(int Id, string Name);

    public record MonitorViewInfo(int Id, string Name, int AlarmCount);

    /// <summary>
    /// StatusCode is always present, while PreviousStatusCode may be null.
    /// </summary>
    public record ResourceInfo(int Id, string Name, int StatusCode, string? Description, int ErrorCode, int? PreviousStatusCode, string? LogText, string? ApplicationName, string? CategoryName);

    /// <summary>
    /// Each relation links a sending and a receiving service by name.
    /// </summary>
    public record ServiceRelationInfo(string SendServiceName, string ReceiveServiceName, bool WithinSystem);
}
