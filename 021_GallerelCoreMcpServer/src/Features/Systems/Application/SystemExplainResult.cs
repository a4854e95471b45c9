namespace Gallerel.Core.McpServer.Features.Systems.Application;

using System;
using System.Collections.Generic;
using Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Composite result returned by <see cref="SystemQueryService.ExplainAsync"/>.
/// </summary>
public record SystemExplainResult(
    SystemDto System,
    IReadOnlyList<SystemExplainResult.ServiceInfo> Services,
    IReadOnlyList<SystemExplainResult.ContractInfo> Contracts,
    IReadOnlyList<SystemExplainResult.IntegrationInfo> Integrations,
    IReadOnlyList<SystemExplainResult.ResourceInfo> Resources,
    IReadOnlyList<SystemExplainResult.MetadataEntry> Metadata)
{
    /// <summary>System summary fields.</summary>
    public record SystemInfo(int Id, string Name, string Description, bool IsActive, string? WebSite, DateTime CreatedUtc);

    /// <summary>A named service (link / send port) that belongs to the system.</summary>
    public record ServiceInfo(int Id, string Name, string Description, int Direction);

    /// <summary>A named data contract that belongs to a service.</summary>
    public record ContractInfo(int ServiceId, int MessageId, string Name, string? MessageType, string? ProcessingDescription);

    /// <summary>An integration that is contextually assigned to the system.</summary>
    public record IntegrationInfo(int Id, string Name, string Description);

    /// <summary>A resource that is contextually assigned to the system.</summary>
    public record ResourceInfo(int Id, string Name, int StatusCode, string Description, string? ApplicationName, string? CategoryName);

    /// <summary>A custom metadata key/value pair.</summary>
    public record MetadataEntry(int Id, string Name, string Value, bool IsEncrypted, string? Description, string? Category, DateTime Created);
}
