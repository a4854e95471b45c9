namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating values against warning and error thresholds.
/// </summary>
public class ThresholdEvaluationService : IThresholdEvaluationService
{
    /// <summary>
    /// Evaluates a comparable value against warning and error thresholds.
    /// </summary>
    /// <typeparam name="T">The type of the value being evaluated.</typeparam>
    /// <param name="value">The value to evaluate.</param>
    /// <param name="warningThreshold">The warning threshold.</param>
    /// <param name="errorThreshold">The error threshold.</param>
    /// <param name="clearDateTime">The clear date/time.</param>
    /// <returns>The evaluated status code.</returns>
    public Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto Evaluate<T>(T value, T warningThreshold, T errorThreshold, DateTimeOffset? clearDateTime = null)
        where T : IComparable<T>
    {
        // While the mute period is active, every value reports OK; once the clear time is reached
        // or passed, normal comparison resumes.
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        }

        // The error threshold is compared first and the comparison is inclusive, so a value equal
        // to the error threshold is Error. If warning is set above error, Warning can never be
        // returned.
        if (value.CompareTo(errorThreshold) >= 0)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
        }

        if (value.CompareTo(warningThreshold) >= 0)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
        }

        return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
    }

    /// <summary>
    /// Evaluates a count value against warning and error thresholds.
    /// </summary>
    /// <param name="count">The count to evaluate.</param>
    /// <param name="warningThreshold">The warning threshold.</param>
    /// <param name="errorThreshold">The error threshold.</param>
    /// <param name="clearDateTime">The clear date/time.</param>
    /// <returns>The evaluated status code.</returns>
    public Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto EvaluateCount(long count, long warningThreshold, long errorThreshold, DateTimeOffset? clearDateTime = null)
    {
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        }

        // The bounds are inclusive and error is checked first; for example, with warning 10 and
        // error 20, a count of 20 is Error, 10 is Warning and 9 is OK.
        if (count >= errorThreshold)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
        }

        if (count >= warningThreshold)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
        }

        return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
    }

    /// <summary>
    /// Evaluates a duration against warning and error thresholds.
    /// </summary>
    /// <param name="duration">The duration to evaluate.</param>
    /// <param name="warningThreshold">The warning threshold.</param>
    /// <param name="errorThreshold">The error threshold.</param>
    /// <param name="clearDateTime">The clear date/time.</param>
    /// <returns>The evaluated status code.</returns>
    public Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto EvaluateDuration(TimeSpan duration, TimeSpan warningThreshold, TimeSpan errorThreshold, DateTimeOffset? clearDateTime = null)
    {
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        }

        // Durations follow the same inclusive, error-first rule; for example, with warning 5
        // minutes and error 10 minutes, exactly 10 minutes is Error.
        if (duration >= errorThreshold)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
        }

        if (duration >= warningThreshold)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
        }

        return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
    }
}
