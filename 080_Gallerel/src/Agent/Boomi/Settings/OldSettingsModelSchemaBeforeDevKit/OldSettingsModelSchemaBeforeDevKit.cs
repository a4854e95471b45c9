namespace Gallerel.Agent.Boomi.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Represents old settings model version 1.1. Used for migration purposes.
/// </summary>
public class SettingsModelVersion11
{
    /// <summary>
    /// Environment, Debug and CultureInfo are read from the old file but never carried over by
    /// conversion.
    /// </summary>
    public string Environment { get; set; } = default!;

    public bool Debug { get; set; } = default!;

    /// <summary>
    /// Must be exactly "1.1" for conversion to run.
    /// </summary>
    public string Version { get; set; } = default!;

    public string CultureInfo { get; set; } = default!;

    /// <summary>
    /// Only values above zero replace the new defaults; a missing value reads as 0 and is ignored.
    /// </summary>
    public double GlobalRateOfApiRequests { get; set; } = default!;

    public double ExecutionRecordsRateOfApiRequests { get; set; } = default!;

    /// <summary>
    /// Null when the old file lacks the property, despite the initializer. Conversion handles it
    /// with a null-conditional call.
    /// </summary>
    public List<BoomiAccountVersion11> Boomies { get; set; } = default!;
}

/// <summary>
/// Represents a Boomi account configuration for version 1.1 settings. Used for migration purposes.
/// </summary>
public class BoomiAccountVersion11
{
    /// <summary>
    /// Enables or disables the agent.
    /// </summary>
    public bool Enabled { get; set; } = default;

    /// <summary>
    /// May be null when absent in the old JSON; conversion maps null to an empty string.
    /// </summary>
    public string Name { get; set; } = default!;

    /// <summary>
    /// Gets or sets the unique identifier for the for Boomi account.
    /// </summary>
    public string AccountId { get; set; } = default!;

    /// <summary>
    /// Gets or sets the username associated with this account.
    /// </summary>
    public string Username { get; set; } = default!;

    /// <summary>
    /// Gets or sets the password token for API Token authentication.
    /// </summary>
    public string PasswordToken { get; set; } = default!;

    /// <summary>
    /// Gets or sets a value indicating whether to use token-based authentication instead of traditional password basic authentication.
    /// </summary>
    public bool UseTokenAuthentication { get; set; } = default;

    /// <summary>
    /// Gets or sets a value indicating whether threshold evaluation is enabled.
    /// </summary>
    public bool EnableThresholdEvaluation { get; set; } = default;

    /// <summary>
    /// Gets or sets the maximum number of days to look back when searching Boomi for new certificates.
    /// </summary>
    public int CertificateWarningDays { get; set; } = 60; // Default value

    /// <summary>
    /// Gets or sets the maximum number of days to look back when searching Boomi for new certificates.
    /// </summary>
    public int CertificateErrorDays { get; set; } = 30; // Default value

    /// <summary>
    /// Gets or sets the maximum number of days to look back when searching Boomi for executions.
    /// </summary>
    public int MaxLookbackTime { get; set; } = default!;

    /// <summary>
    /// Gets or sets the warning time span, which is used to determine if a process is considered to be running late in a execution.
    /// </summary>
    public TimeSpan WarningTimeSpan { get; set; } = default!;

    /// <summary>
    /// Gets or sets the error time span, which is used to determine if a process is considered to have failed.
    /// </summary>
    public TimeSpan ErrorTimeSpan { get; set; } = default!;

    /// <summary>
    /// Enables so that the agent can produce <c>RUNNING</c> or <c>COMPLETED_ERROR</c> based on threshold value rather than waiting
    /// for the execution to be completed before calculating status.
    /// </summary>
    public bool EnabledTrendErrorEvaluation { get; set; } = default;

    /// <summary>
    /// Gets or sets the number of retries before message is no longer sent to service due to failure.
    /// </summary>
    public int NumberOfRetries { get; set; } = default!;

    /// <summary>
    /// Gets or sets the TotalTime before message is no longer sent to service due to failure.
    /// </summary>
    public int TotalTimeForRetrying { get; set; } = default!;

    /// <summary>
    /// Gets or sets a collection of process-specific thresholds.
    /// </summary>
    public List<ProcessThresholdVersion11> ProcessSpecific { get; set; } = default!;

    /// <summary>
    /// Gets or sets a collection of certificate-specific thresholds.
    /// </summary>
    public List<CertificateThresholdVersion11> CertificateSpecific { get; set; } = default!;
}

/// <summary>
/// Represents thresholds for a specific process.
/// </summary>
public class ProcessThresholdVersion11
{
    /// <summary>
    /// Null string fields here become empty strings in the converted ProcessThreshold.
    /// </summary>
    public string Name { get; set; } = default!;

    public string AtomName { get; set; } = default!;

    public string FolderFullPath { get; set; } = default!;

    public TimeSpan WarningTimeSpan { get; set; } = default!;

    public TimeSpan ErrorTimeSpan { get; set; } = default!;

    public bool EnableThresholdEvaluation { get; set; } = default!;

    public bool EnableClearDateTime { get; set; } = default!;

    /// <summary>
    /// Copied as-is, so null stays null after conversion.
    /// </summary>
    public DateTimeOffset? ClearDateTime { get; set; } = default;

    public bool EnabledTrendErrorEvaluation { get; set; } = default;

    public int NumberOfRetries { get; set; } = default!;

    public int TotalTimeForRetrying { get; set; } = default!;
}

/// <summary>
/// Represents thresholds for a specific certificate in Boomi.
/// </summary>
public class CertificateThresholdVersion11
{
    /// <summary>
    /// A null Name becomes an empty string. The nullable fields below are copied unchanged, nulls
    /// included.
    /// </summary>
    public string Name { get; set; } = default!;

    public string? EnvironmentName { get; set; }

    /// <summary>
    /// A null value is carried into the new model as null, not replaced by an account-level
    /// default.
    /// </summary>
    public int? WarningDays { get; set; }

    public int? ErrorDays { get; set; }

    public string? Description { get; set; }
}
