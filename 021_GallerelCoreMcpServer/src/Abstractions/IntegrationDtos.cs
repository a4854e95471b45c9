using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Lightweight service summary for relationship projections.
/// </summary>
/// <param name="Id">Service identifier.</param>
/// <param name="Name">Service name.</param>
/// <param name="Direction">Integration pattern direction (0=Undefined, 1=Inbound, 2=Outbound, 3=BiDirections).</param>
/// <param name="IsActive">Whether the service endpoint is enabled.</param>
public record IntegrationServiceSummaryDto(
    int Id,
    string Name,
    int Direction,
    bool IsActive);

/// <summary>
/// Lightweight business system summary for relationship projections.
/// </summary>
/// <param name="Id">Business system identifier.</param>
/// <param name="Name">Business system name.</param>
/// <param name="IsActive">Whether the business system is marked active.</param>
public record IntegrationSystemSummaryDto(
    int Id,
    string Name,
    bool IsActive);

/// <summary>
/// Lightweight contract summary for relationship projections.
/// </summary>
/// <param name="Id">Contract definition identifier.</param>
/// <param name="Name">Contract name.</param>
/// <param name="IsActive">Whether the contract is marked active.</param>
public record IntegrationContractSummaryDto(
    int Id,
    string Name,
    bool IsActive);

/// <summary>
/// Integration with all related Services, Systems, and Contracts.
/// Lighter weight than the full IntegrationDetail DTO.
/// </summary>
/// <param name="Id">Integration identifier.</param>
/// <param name="Name">Integration name.</param>
/// <param name="Description">Optional description.</param>
/// <param name="IsActive">Whether the integration is marked active.</param>
/// <param name="CreatedUtc">Creation timestamp (UTC).</param>
/// <param name="Services">Associated services (empty if none).</param>
/// <param name="Systems">Associated business systems (empty if none).</param>
/// <param name="Contracts">Associated contract definitions (empty if none).</param>
public record IntegrationWithRelationshipsDto(
    int Id,
    string Name,
    string? Description,
    bool IsActive,
    DateTime CreatedUtc,
    IReadOnlyList<IntegrationServiceSummaryDto> Services,
    IReadOnlyList<IntegrationSystemSummaryDto> Systems,
    IReadOnlyList<IntegrationContractSummaryDto> Contracts);
