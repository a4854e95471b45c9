namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;

/// <summary>
/// Represents monitoring data for a single Azure Function (individual function).
/// </summary>
public class FunctionMonitoringData
{
    /// <summary>
    /// Name of the Azure Function.
    /// </summary>
    public required string FunctionName { get; set; }

    /// <summary>
    /// Name of the Function App containing this function.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Resource group of the Function App.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Function execution success count.
    /// </summary>
    public int SuccessCount { get; set; }

    /// <summary>
    /// Function execution failure count.
    /// </summary>
    public int FailureCount { get; set; }

    /// <summary>
    /// Average duration of successful function executions.
    /// </summary>
    public TimeSpan? AverageDuration { get; set; }

    /// <summary>
    /// Last execution timestamp.
    /// </summary>
    public DateTimeOffset? LastExecutionTime { get; set; }

    /// <summary>
    /// Last error message if any.
    /// </summary>
    public string? LastError { get; set; }
}
