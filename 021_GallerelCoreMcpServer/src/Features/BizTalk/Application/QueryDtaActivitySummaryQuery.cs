namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Per-service activity summary within a BizTalk application.
/// </summary>
/// <param name="ServiceName">Full service name (e.g. <c>MyApp.Orders.OrderProcess</c>).</param>
/// <param name="AssemblyName">Short assembly/component name (e.g. <c>MyApp.Orders</c>).</param>
/// <param name="FirstSeen">Earliest service-instance start time observed for this service.</param>
/// <param name="LastSeen">Most recent service-instance start time observed for this service.</param>
/// <param name="InstanceCount">Total number of service instances.</param>
/// <param name="CompletedCount">Instances that completed successfully.</param>
/// <param name="FailedOrTerminatedCount">Instances that failed or were terminated.</param>
public record DtaServiceActivityDto(
    string ServiceName,
    string AssemblyName,
    DateTime FirstSeen,
    DateTime LastSeen,
    int InstanceCount,
    int CompletedCount,
    int FailedOrTerminatedCount);

/// <summary>
/// Result DTO for the application-level DTA activity summary.
/// </summary>
/// <param name="ApplicationName">Resolved BizTalk application name.</param>
/// <param name="FirstSeen">Overall earliest activity across all services.</param>
/// <param name="LastSeen">Overall latest activity across all services.</param>
/// <param name="TotalInstanceCount">Sum of InstanceCount across all services.</param>
/// <param name="TotalCompletedCount">Sum of CompletedCount across all services.</param>
/// <param name="TotalFailedOrTerminatedCount">Sum of FailedOrTerminatedCount across all services.</param>
/// <param name="Services">Per-service breakdown.</param>
public record DtaApplicationActivitySummaryDto(
    string? ApplicationName,
    DateTime? FirstSeen,
    DateTime? LastSeen,
    int TotalInstanceCount,
    int TotalCompletedCount,
    int TotalFailedOrTerminatedCount,
    List<DtaServiceActivityDto> Services);
