/*
 * Declares the count and duration threshold checks, each turning a measured value, its warning and
 * error thresholds and an optional clear time into a monitoring status.
 */
namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Threshold checks the evaluation services share.
/// </summary>
public interface IThresholdEvaluationService
{
    Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto EvaluateCount(long count, long warningThreshold, long errorThreshold, DateTimeOffset? clearDateTime = null);
    Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto EvaluateDuration(TimeSpan duration, TimeSpan warningThreshold, TimeSpan errorThreshold, DateTimeOffset? clearDateTime = null);
}
