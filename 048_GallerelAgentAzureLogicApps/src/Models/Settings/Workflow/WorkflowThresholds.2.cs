using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

/// <summary>
/// JSON shape of thresholds with camelCase names fixed by attributes. Unlike
/// ExecutionAndDurationSettings, LookbackTimeSpan and ClearDateTimeUTC are plain strings here, not
/// an enum and a DateTime. The integer thresholds are read from either JSON numbers or strings and
/// are always written as strings, so -1 is written as "-1". The string properties have no defaults
/// and stay null when absent from the input. UseGlobalThresholds defaults to false here, whereas
/// SpecificWorkflowSetting defaults it to true.
/// </summary>
public class WorkflowThresholds
{
    /// <summary>
    /// True if a Logic App Workflow should use the same thresholds as Global Workflow settings.
    /// </summary>
    [JsonPropertyName("useGlobalThresholds")]
    public bool UseGlobalThresholds { get; set; }

    /// <summary>
    /// Span of time to lookbackwards when verifying the Log Analytics query.
    /// Examples: P5M = 5 min, P15M = 15 min, P1H = 1 hr, P1D = 1 day.
    /// </summary>
    [JsonPropertyName("lookbackTimeSpan")]
    public string LookbackTimeSpan { get; set; }

    /// <summary>
    /// Current UTC Date Time when this setting was cleared.
    /// </summary>
    [JsonPropertyName("clearDateTimeUTC")]
    public string ClearDateTimeUTC { get; set; }

    /// <summary>
    /// Workflow is Reliable if run count ex retrieves are lower than this value. 
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonPropertyName("maxExecutionCountWarning")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    public int MaxExecutionCountWarning { get; set; }

    /// <summary>
    /// Workflow is Reliable if run count ex retrieves are lower than this value.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("maxExecutionCountError")]
    public int MaxExecutionCountError { get; set; }

    /// <summary>
    /// Workflow is Reliable if run count ex retrieves are greater than this value. 
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("minExecutionCountWarning")]
    public int MinExecutionCountWarning { get; set; }

    /// <summary>
    /// Workflow is Reliable if run count ex retrieves are greater than this value. 
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("minExecutionCountError")]
    public int MinExecutionCountError { get; set; }

    /// <summary>
    /// Workflow is Reliable if invocation count (ex triggers) are lower than this value.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("maxInvocationCountWarning")]
    public int MaxInvocationCountWarning { get; set; }

    /// <summary>
    /// Workflow is Reliable if invocation count (ex triggers) are lower than this value. 
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("maxInvocationCountError")]
    public int MaxInvocationCountError { get; set; }

    /// <summary>
    /// Workflow is Reliable if the duration of individual ex retrieves are lower than this value. 
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("durationError")]
    public int DurationError { get; set; }

    /// <summary>
    /// Workflow is Reliable if the duration of individual ex retrieves are lower than this value. 
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString)]
    [JsonPropertyName("durationWarning")]
    public int DurationWarning { get; set; }

    /// <summary>
    /// Describes the thresholds
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }
}
