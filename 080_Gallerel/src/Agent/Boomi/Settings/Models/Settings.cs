using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Boomi.Settings.Models;

/// <summary>
/// Represents a Boomi account configuration.
/// </summary>
public class BoomiAccount
{
    /// <summary>
    /// Enables or disables the account.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the name of the account used by Gallerel to identify the account in monitoring and logging. This name should be unique and descriptive to help with account management.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the unique identifier for the for Boomi account.
    /// </summary>
    public string AccountId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the username associated with this account.
    /// </summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the password token for API Token authentication.
    /// </summary>
    [Protect]
    public string PasswordToken { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether to use token-based authentication instead of traditional password basic authentication.
    /// </summary>
    public bool UseTokenAuthentication { get; set; } = false;

    /// <summary>
    /// Gets or sets a value indicating whether threshold evaluation is enabled.
    /// </summary>
    public bool EnableThresholdEvaluation { get; set; } = true; // Default value

    /// <summary>
    /// Gets or sets the maximum number of days to look back when searching Boomi for executions
    /// </summary>
    public int MaxLookbackTime { get; set; } = 7; // Default value

    /// <summary>
    /// Gets or sets the warning time span, which is used to determine if a process is considered to be running late.
    /// </summary>
    public TimeSpan WarningTimeSpan { get; set; } = TimeSpan.FromHours(4); // Default value: 4 hours

    /// <summary>
    /// Gets or sets the error time span, which is used to determine if a process is considered to have failed.
    /// </summary>
    public TimeSpan ErrorTimeSpan { get; set; } = TimeSpan.FromHours(1); // Default value: 1 hour

    /// <summary>
    /// Gets or sets the maximum number of days to look back when searching Boomi for new certificates.
    /// </summary>
    public int CertificateWarningDays { get; set; } = 60; // Default value

    /// <summary>
    /// Gets or sets the maximum number of days to look back when searching Boomi for new certificates.
    /// </summary>
    public int CertificateErrorDays { get; set; } = 30; // Default value

    /// <summary>
    /// Gets or sets the number of retries before message is no longer sent to service due to failure.
    /// </summary>
    public int NumberOfRetries { get; set; } = 1; // Default value

    /// <summary>
    /// Gets or sets the TotalTime before message is no longer sent to service due to failure.
    /// </summary>
    public int TotalTimeForRetrying { get; set; } = 180; // Default value

    /// <summary>
    /// Enables so that the agent can produce <c>RUNNING</c> or <c>COMPLETED_ERROR</c> based on threshold value rather than waiting
    /// for the execution to be completed before calculating status.
    /// </summary>
    public bool EnabledTrendErrorEvaluation { get; set; } = false;

    /// <summary>
    /// Gets or sets a collection of process-specific thresholds.
    /// </summary>
    public List<ProcessThreshold> ProcessSpecific { get; set; } = [];

    /// <summary>
    /// Gets or sets a collection of certificate-specific thresholds.
    /// </summary>
    public List<CertificateThreshold> CertificateSpecific { get; set; } = [];
}

/// <summary>
/// WarningDays and ErrorDays are nullable, so an entry can leave either unset. Null is stored and
/// converted separately from 0.
/// </summary>
public class CertificateThreshold
{
    /// <summary>
    /// Conversion maps null old names to an empty string, so a converted entry never has a null
    /// Name. Empty names are not rejected here.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Copied unchanged from legacy entries, including null.
    /// </summary>
    public string? EnvironmentName { get; set; } = default;

    /// <summary>
    /// Gets or sets the number of days to send warnings to service bus at certificate expiration.
    /// </summary>
    public int? WarningDays { get; set; } = default;

    /// <summary>
    /// Gets or sets the number of days to send errors to service bus at certificate expiration.
    /// </summary>
    public int? ErrorDays { get; set; } = default;

    /// <summary>
    /// Gets or sets description of the certificate threshold.
    /// </summary>
    public string? Description { get; set; } = default;
}
