namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Result DTO for log-point activity summary.
/// </summary>
/// <param name="TotalLogPointCount">Total count of message log-points.</param>
/// <param name="EarliestActivity">Earliest activity across all log-points.</param>
/// <param name="LatestActivity">Latest activity across all log-points.</param>
/// <param name="EndPointsWithActivity">Count of log-points with recorded activity.</param>
/// <param name="EndPointsWithoutActivity">Count of log-points without recorded activity.</param>
public record LogPointActivitySummaryDto(
    long TotalLogPointCount,
    DateTime? EarliestActivity,
    DateTime? LatestActivity,
    int EndPointsWithActivity,
    int EndPointsWithoutActivity);
