using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Represents core properties and timestamps for a single Gallerel application.
/// </summary>
/// <param name="Id">Numeric identifier of the application in the Gallerel configuration database.</param>
/// <param name="Name">Functional name of the application.</param>
/// <param name="Description">Optional description of the application. May be <c>null</c> if no description is available.</param>
/// <param name="CreatedUtc">Timestamp (UTC) when the application was created in the configuration database.</param>
public record ApplicationDto(
    int Id,
    string Name,
    string? Description,
    DateTime CreatedUtc);

/// <summary>
/// Represents a compact summary of a Gallerel monitored resource.
/// Intended to provide enough information for humans and LLMs without exposing large amounts of detail.
/// </summary>
/// <param name="Id">Unique resource identifier.</param>
/// <param name="Name">Functional name of the monitored resource.</param>
/// <param name="StatusCode">Status code of the resource.</param>
public record ApplicationResourceSummaryDto(
    int Id,
    string Name,
    int StatusCode);

/// <summary>
/// Represents an application together with its monitored resources.
/// Each resource is represented as an <see cref="ApplicationResourceSummaryDto"/> with status information.
/// </summary>
/// <param name="Id">Numeric identifier of the application in the Gallerel configuration database.</param>
/// <param name="Name">Functional name of the application.</param>
/// <param name="Description">Optional description of the application. May be <c>null</c> if no description is available.</param>
/// <param name="CreatedUtc">Timestamp (UTC) when the application was created in the configuration database.</param>
/// <param name="Resources">
/// List of monitored resources with compact summary information about current status.
/// </param>
public record ApplicationWithResourcesDto(
    int Id,
    string Name,
    string? Description,
    DateTime CreatedUtc,
    IReadOnlyList<ApplicationResourceSummaryDto> Resources);
