namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Storage resources (Queues, Blobs, File Shares) against thresholds and returning evaluation results.
/// </summary>
public class StorageEvaluationService : IStorageEvaluationService
{
    private readonly IThresholdEvaluationService _thresholdService;

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageEvaluationService"/> class.
    /// </summary>
    /// <param name="thresholdService">The threshold evaluation service for performing threshold comparisons.</param>
    public StorageEvaluationService(IThresholdEvaluationService thresholdService)
    {
        // The storage evaluator depends on the threshold service for every count and age
        // comparison, so a null service is rejected here rather than failing later on the first
        // evaluation.
        _thresholdService = thresholdService ?? throw new ArgumentNullException(nameof(thresholdService));
    }

    /// <summary>
    /// Evaluates an Azure Storage Queue against message count and message age thresholds.
    /// Combines count and age evaluations, returning the worst status.
    /// </summary>
    /// <param name="queueData">The queue monitoring data including message count and first message timestamp.</param>
    /// <param name="messageCountWarning">The message count warning threshold.</param>
    /// <param name="messageCountError">The message count error threshold.</param>
    /// <param name="messageAgeWarning">The message age warning threshold. Optional - if null, age is not evaluated.</param>
    /// <param name="messageAgeError">The message age error threshold. Optional - if null, age is not evaluated.</param>
    /// <param name="clearDateTime">The clear date/time. If set and still in the future, returns OK regardless of values.</param>
    /// <returns>A <see cref="StorageEvaluationResult"/> containing the evaluated status and message count/age metrics.</returns>
    public StorageEvaluationResult EvaluateQueue(
        DataPipelines.Storage.Monitoring.Models.QueueMonitoringData queueData,
        long messageCountWarning,
        long messageCountError,
        TimeSpan? messageAgeWarning = null,
        TimeSpan? messageAgeError = null,
        DateTimeOffset? clearDateTime = null)
    {
        ArgumentNullException.ThrowIfNull(queueData);

        var messageCount = queueData.MessageCount;
        // A missing insertion time gives a null age, which later skips the age check entirely, so
        // an empty queue is judged on message count alone.
        var oldestMessageAge = this.CalculateAge(queueData.FirstMessageInsertionTime);

        return this.EvaluateStorageResource(
            count: messageCount,
            oldestItemAge: oldestMessageAge,
            countWarning: messageCountWarning,
            countError: messageCountError,
            ageWarning: messageAgeWarning,
            ageError: messageAgeError,
            clearDateTime: clearDateTime,
            countLabel: "messages",
            ageLabel: "oldest message age");
    }

    /// <summary>
    /// Evaluates an Azure Storage Blob Container against blob count and blob age thresholds.
    /// Combines count and age evaluations, returning the worst status.
    /// </summary>
    /// <param name="blobData">The blob container monitoring data including blob count and oldest blob timestamp.</param>
    /// <param name="blobCountWarning">The blob count warning threshold.</param>
    /// <param name="blobCountError">The blob count error threshold.</param>
    /// <param name="blobAgeWarning">The blob age warning threshold. Optional - if null, age is not evaluated.</param>
    /// <param name="blobAgeError">The blob age error threshold. Optional - if null, age is not evaluated.</param>
    /// <param name="clearDateTime">The clear date/time. If set and still in the future, returns OK regardless of values.</param>
    /// <returns>A <see cref="StorageEvaluationResult"/> containing the evaluated status and blob count/age metrics.</returns>
    public StorageEvaluationResult EvaluateBlob(
        DataPipelines.Storage.Monitoring.Models.BlobMonitoringData blobData,
        long blobCountWarning,
        long blobCountError,
        TimeSpan? blobAgeWarning = null,
        TimeSpan? blobAgeError = null,
        DateTimeOffset? clearDateTime = null)
    {
        ArgumentNullException.ThrowIfNull(blobData);

        var blobCount = blobData.BlobCount;
        // A null oldest-blob timestamp yields a null age, so the age thresholds are ignored and
        // only the blob count can raise a warning or error.
        var oldestBlobAge = this.CalculateAge(blobData.OldestBlobTimestamp);

        return this.EvaluateStorageResource(
            count: blobCount,
            oldestItemAge: oldestBlobAge,
            countWarning: blobCountWarning,
            countError: blobCountError,
            ageWarning: blobAgeWarning,
            ageError: blobAgeError,
            clearDateTime: clearDateTime,
            countLabel: "blobs",
            ageLabel: "oldest blob age");
    }

    /// <summary>
    /// Evaluates an Azure File Share against file count and file age thresholds.
    /// Combines count and age evaluations, returning the worst status.
    /// </summary>
    /// <param name="fileShareData">The file share monitoring data including file count and oldest file timestamp.</param>
    /// <param name="fileCountWarning">The file count warning threshold.</param>
    /// <param name="fileCountError">The file count error threshold.</param>
    /// <param name="fileAgeWarning">The file age warning threshold. Optional - if null, age is not evaluated.</param>
    /// <param name="fileAgeError">The file age error threshold. Optional - if null, age is not evaluated.</param>
    /// <param name="clearDateTime">The clear date/time. If set and still in the future, returns OK regardless of values.</param>
    /// <returns>A <see cref="StorageEvaluationResult"/> containing the evaluated status and file count/age metrics.</returns>
    public StorageEvaluationResult EvaluateFileShare(
        DataPipelines.Storage.Monitoring.Models.FileShareMonitoringData fileShareData,
        long fileCountWarning,
        long fileCountError,
        TimeSpan? fileAgeWarning = null,
        TimeSpan? fileAgeError = null,
        DateTimeOffset? clearDateTime = null)
    {
        ArgumentNullException.ThrowIfNull(fileShareData);

        var fileCount = fileShareData.FileCount;
        // A null oldest-file timestamp yields a null age, so only the file count is evaluated for
        // that share.
        var oldestFileAge = this.CalculateAge(fileShareData.OldestFileTimestamp);

        return this.EvaluateStorageResource(
            count: fileCount,
            oldestItemAge: oldestFileAge,
            countWarning: fileCountWarning,
            countError: fileCountError,
            ageWarning: fileAgeWarning,
            ageError: fileAgeError,
            clearDateTime: clearDateTime,
            countLabel: "files",
            ageLabel: "oldest file age");
    }

    /// <summary>
    /// Generic storage resource evaluation that combines count and age evaluations.
    /// </summary>
    private StorageEvaluationResult EvaluateStorageResource(
        long count,
        TimeSpan? oldestItemAge,
        long countWarning,
        long countError,
        TimeSpan? ageWarning,
        TimeSpan? ageError,
        DateTimeOffset? clearDateTime,
        string countLabel,
        string ageLabel)
    {
        // Check if we're overriding the evaluation until a specific date/time
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            // Return OK status - values are overridden
            return StorageEvaluationResult.Ok(count, oldestItemAge);
        }

        // Evaluate count threshold (higher is worse)
        var countStatus = _thresholdService.EvaluateCount(count, countWarning, countError);
        // This flag records whether the count alone breached a threshold; the reason text and the
        // result depend on it, separately from the combined status.
        var countTriggered = countStatus != Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;

        // Evaluate age threshold if provided (older is worse)
        Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto ageStatus = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        var ageTriggered = false;

        // All three values must be present for the age check to run; supplying only a warning age
        // or only an error age silently disables age evaluation.
        if (oldestItemAge.HasValue && ageWarning.HasValue && ageError.HasValue)
        {
            // No clear date is passed here, because the mute period has already been handled at
            // the top of this method.
            ageStatus = _thresholdService.EvaluateDuration(oldestItemAge.Value, ageWarning.Value, ageError.Value);
            ageTriggered = ageStatus != Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        }

        // Return the worst status (Error > Warning > Ok)
        var finalStatus = GetWorstStatus(countStatus, ageStatus);

        // The reason is built before the switch so that the Warning and Error results share one
        // text; for OK it is "Within thresholds" and is not passed to the result.
        var reason = GenerateStatusReason(
            finalStatus,
            count,
            oldestItemAge,
            countTriggered,
            ageTriggered,
            countLabel,
            ageLabel,
            countWarning,
            countError,
            ageWarning,
            ageError);

        // Any status other than Warning or Error, including values the enum may add later, maps to
        // an OK result.
        return finalStatus switch
        {
            Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning =>
                StorageEvaluationResult.Warning(reason, count, oldestItemAge, countTriggered, ageTriggered),
            Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error =>
                StorageEvaluationResult.Error(reason, count, oldestItemAge, countTriggered, ageTriggered),
            _ => StorageEvaluationResult.Ok(count, oldestItemAge)
        };
    }

    /// <summary>
    /// Calculates the age from a timestamp to the current time.
    /// </summary>
    private TimeSpan? CalculateAge(DateTimeOffset? timestamp)
    {
        if (!timestamp.HasValue)
        {
            return null;
        }

        var age = DateTimeOffset.UtcNow - timestamp.Value;
        // Timestamps slightly ahead of the local clock would give a negative age, so the age is
        // clamped to zero; for example, a timestamp 2 seconds in the future reports 0 seconds.
        return age > TimeSpan.Zero ? age : TimeSpan.Zero;
    }

    /// <summary>
    /// Determines the worst status between two status codes (Error > Warning > Ok).
    /// </summary>
    private static Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto GetWorstStatus(
        Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto status1,
        Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto status2)
    {
        // Error is checked first so it outranks Warning; for example, Warning and Error combine to
        // Error.
        if (status1 == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error || status2 == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
        }

        if (status1 == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning || status2 == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning)
        {
            return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
        }

        return Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
    }

    /// <summary>
    /// Generates a human-readable status reason based on evaluation results.
    /// </summary>
    private static string GenerateStatusReason(
        Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto status,
        long count,
        TimeSpan? oldestItemAge,
        bool countTriggered,
        bool ageTriggered,
        string countLabel,
        string ageLabel,
        long countWarning,
        long countError,
        TimeSpan? ageWarning,
        TimeSpan? ageError)
    {
        if (status == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok)
        {
            return "Within thresholds";
        }

        var reasons = new List<string>();

        if (countTriggered)
        {
            // The threshold shown is the highest one the count itself reached, independent of the
            // overall status.
            var threshold = count >= countError ? countError : countWarning;
            reasons.Add($"{count} {countLabel} >= {threshold} threshold");
        }

        // The age part is added only when the age actually breached and a value exists, so a null
        // age never produces an age message.
        if (ageTriggered && oldestItemAge.HasValue)
        {
            var ageThreshold = ageError.HasValue && oldestItemAge.Value >= ageError.Value ? ageError : ageWarning;
            if (ageThreshold.HasValue)
            {
                reasons.Add($"{ageLabel} {FormatTimeSpan(oldestItemAge.Value)} >= {FormatTimeSpan(ageThreshold.Value)} threshold");
            }
        }

        // If neither flag produced text, the reason falls back to the status name, for example
        // "Warning status", so it is never empty.
        return reasons.Count > 0
            ? string.Join("; ", reasons)
            : $"{status} status";
    }

    /// <summary>
    /// Formats a TimeSpan to a human-readable string.
    /// </summary>
    private static string FormatTimeSpan(TimeSpan timeSpan)
    {
        // The largest fitting unit is chosen and shown with one decimal place; for example, 36
        // hours becomes "1.5 days" and 90 seconds becomes "1.5 minutes".
        if (timeSpan.TotalDays >= 1)
        {
            return $"{timeSpan.TotalDays:F1} days";
        }

        if (timeSpan.TotalHours >= 1)
        {
            return $"{timeSpan.TotalHours:F1} hours";
        }

        if (timeSpan.TotalMinutes >= 1)
        {
            return $"{timeSpan.TotalMinutes:F1} minutes";
        }

        return $"{timeSpan.TotalSeconds:F1} seconds";
    }
}
