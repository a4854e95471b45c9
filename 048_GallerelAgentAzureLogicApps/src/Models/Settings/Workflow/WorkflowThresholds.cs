/*
 * Carries the warning and error limits for workflow monitoring as a settings model that
 * System.Text.Json reads and writes under camelCase names. Each integer limit accepts either a
 * JSON number or a numeric string and is always written back as a string. So a stored "5" and a
 * stored 5 load alike, and both save as "5". UseGlobalThresholds, LookbackTimeSpan and
 * ClearDateTimeUTC travel beside the limits as a flag and two plain strings, and nothing in this
 * class parses or checks them.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

/// <summary>
/// Every property has a public setter and the class has a parameterless constructor, so the
/// deserializer can fill any subset of keys; absent non-nullable limits stay at 0 and absent
/// strings stay null.
/// </summary>
public class WorkflowThresholds
{
    /// <summary>Gets or sets the UseGlobalThresholds.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("useGlobalThresholds")]
    public bool UseGlobalThresholds { get; set; }

    /// <summary>Gets or sets the LookbackTimeSpan.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("lookbackTimeSpan")]
    public string LookbackTimeSpan { get; set; }

    /// <summary>Gets or sets the ClearDateTimeUTC.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("clearDateTimeUTC")]
    public string ClearDateTimeUTC { get; set; }

    /// <summary>Gets or sets the MaxExecutionCountWarning.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("maxExecutionCountWarning")]
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    public int MaxExecutionCountWarning { get; set; }

    /// <summary>Gets or sets the MaxExecutionCountError.</summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("maxExecutionCountError")]
    public int MaxExecutionCountError { get; set; }

    /// <summary>Gets or sets the MinExecutionCountWarning.</summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("minExecutionCountWarning")]
    public int MinExecutionCountWarning { get; set; }

    /// <summary>Gets or sets the MinExecutionCountError.</summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("minExecutionCountError")]
    public int MinExecutionCountError { get; set; }

    /// <summary>Gets or sets the MaxInvocationCountWarning.</summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("maxInvocationCountWarning")]
    public int MaxInvocationCountWarning { get; set; }

    /// <summary>Gets or sets the MaxInvocationCountError.</summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("maxInvocationCountError")]
    public int MaxInvocationCountError { get; set; }
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// DurationError is a non-nullable int: when its key is absent it stays 0, which cannot be told
    /// apart from a configured 0, and a JSON null for it makes deserialization fail.
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("durationError")]
    public int DurationError { get; set; }

    /// <summary>
    /// DurationWarning has the same handling, so "30" and 30 in the input both load as 30, while
    /// the output always writes "30".
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("durationWarning")]
    public int DurationWarning { get; set; }

    /// <summary>
    /// Description is free text with no number handling and no default value, so it stays null when
    /// the key is missing.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// The retention limits are int? unlike the other limits, so a missing key or a JSON null
    /// leaves them null, which keeps an unset limit apart from a limit of 0.
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("minRetentionDaysWarning")]
    public int? MinRetentionDaysWarning { get; set; }

    /// <summary>
    /// With WriteAsString a null value is still written as JSON null rather than a string; only
    /// present numbers turn into strings, so 7 becomes "7".
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("minRetentionDaysError")]
    public int? MinRetentionDaysError { get; set; }

    /// <summary>
    /// The setters accept any int, negative values included, and no ordering against the minimum or
    /// error limits is applied.
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("maxRetentionDaysWarning")]
    public int? MaxRetentionDaysWarning { get; set; }

    /// <summary>
    /// A numeric string outside the int range, such as "3000000000", fails deserialization just as
    /// the same bare number would.
    /// </summary>
    [System.Text.Json.Serialization.JsonNumberHandling(System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString | System.Text.Json.Serialization.JsonNumberHandling.WriteAsString)]
    [System.Text.Json.Serialization.JsonPropertyName("maxRetentionDaysError")]
    public int? MaxRetentionDaysError { get; set; }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
