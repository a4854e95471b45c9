/*
 * Checks the pipeline capacities and the LogAPI timeout of a settings model against fixed
 * inclusive ranges, and collects one error for each broken rule instead of stopping at the first.
 * Each section is checked only when it is present, so a null settings object or missing sections
 * give an empty list. The logging channel capacity is also compared with the batch size, but only
 * after the capacity itself has passed its range check.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.IBM.Settings;

/// <summary>
/// Validation for the pipeline configuration sections (logging / monitoring batch + channel capacities,
/// and the LogAPI send timeout).
/// </summary>
public static class PipelineSettingsValidator
{
    /// <summary>
    /// Inclusive bounds. Each pair is used both in the comparison and in the error message, so
    /// changing a constant updates both.
    /// </summary>
    public const int MaxBatchSizeMin = 1;
    public const int MaxBatchSizeMax = 2000;
    public const int LogChannelCapacityMin = 1;
    public const int LogChannelCapacityMax = 5000;
    public const int MonitorChannelCapacityMin = 1;
    public const int MonitorChannelCapacityMax = 10000;
    public const int LogApiTimeoutSecondsMin = 10;
    public const int LogApiTimeoutSecondsMax = 600;

    /// <summary>
    /// Validates a settings model. NOTE: checks are cross-field (ChannelCapacity vs MaxBatchSize).
    /// Returns the list of validation errors (empty when valid).
    /// </summary>
    public static List<ErrorDto> Validate(AgentSettingsModel settings)
    {
        List<ErrorDto> errors = new();

        LogPipelinesConfiguration? loggingPipelines = settings?.Logging?.LogPipelinesConfiguration;
        if (loggingPipelines is not null)
        {
            // An out-of-range batch size does not stop the capacity checks below. MaxBatchSize
            // 5000 with ChannelCapacity 3000 gives both SET-PIPE-001 and SET-PIPE-003.
            if (loggingPipelines.MaxBatchSize < MaxBatchSizeMin || loggingPipelines.MaxBatchSize > MaxBatchSizeMax)
            {
                errors.Add(new ErrorDto { Code = "SET-PIPE-001", Title = "Invalid Max Batch Size", Message = $"Logging Max Batch Size must be between {MaxBatchSizeMin} and {MaxBatchSizeMax} (current={loggingPipelines.MaxBatchSize})." });
            }

            // The cross-field check sits in the else branch, so an out-of-range capacity reports
            // only SET-PIPE-002. Capacity 500 with batch size 1000 passes this range check and
            // then fails with SET-PIPE-003.
            if (loggingPipelines.ChannelCapacity < LogChannelCapacityMin || loggingPipelines.ChannelCapacity > LogChannelCapacityMax)
            {
                errors.Add(new ErrorDto { Code = "SET-PIPE-002", Title = "Invalid Channel Capacity", Message = $"Logging Channel Capacity must be between {LogChannelCapacityMin} and {LogChannelCapacityMax} (current={loggingPipelines.ChannelCapacity}). Larger values can exceed the queue manager's MAXUMSGS limit of uncommitted messages." });
            }
            else if (loggingPipelines.ChannelCapacity < loggingPipelines.MaxBatchSize)
            {
                errors.Add(new ErrorDto { Code = "SET-PIPE-003", Title = "Channel Capacity below Max Batch Size", Message = $"Logging Channel Capacity ({loggingPipelines.ChannelCapacity}) must be at least the Max Batch Size ({loggingPipelines.MaxBatchSize})." });
            }
        }

        LogApiConfig? logApi = settings?.Logging?.LogApi;
        // A null LogApi is skipped. A timeout of 10 or 600 is accepted, while 9 or 601 is
        // rejected.
        if (logApi is not null && (logApi.TimeoutSeconds < LogApiTimeoutSecondsMin || logApi.TimeoutSeconds > LogApiTimeoutSecondsMax))
        {
            errors.Add(new ErrorDto { Code = "SET-PIPE-004", Title = "Invalid LogAPI Timeout", Message = $"LogAPI Timeout must be between {LogApiTimeoutSecondsMin} and {LogApiTimeoutSecondsMax} seconds (current={logApi.TimeoutSeconds})." });
        }

        MonitorPipelinesConfiguration? monitoringPipelines = settings?.Monitoring?.MonitorPipelinesConfiguration;
        // Only the monitoring capacity is checked here, because this section has no batch-size
        // rule.
        if (monitoringPipelines is not null && (monitoringPipelines.ChannelCapacity < MonitorChannelCapacityMin || monitoringPipelines.ChannelCapacity > MonitorChannelCapacityMax))
        {
            errors.Add(new ErrorDto { Code = "SET-PIPE-005", Title = "Invalid Monitoring Channel Capacity", Message = $"Monitoring Channel Capacity must be between {MonitorChannelCapacityMin} and {MonitorChannelCapacityMax} (current={monitoringPipelines.ChannelCapacity})." });
        }

        return errors;
    }
}
