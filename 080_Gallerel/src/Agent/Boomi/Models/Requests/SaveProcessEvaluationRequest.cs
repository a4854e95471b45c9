namespace Gallerel.Agent.Boomi.Models.Requests;

/// <summary>
/// The Data of SaveProcessEvaluation: a process's evaluation thresholds as the process edit form sends them.
/// </summary>
public class SaveProcessEvaluationRequest
{
    public bool IsNew { get; set; }

    public TimeSpan WarningTimeSpan { get; set; }

    public TimeSpan ErrorTimeSpan { get; set; }

    public bool EnableClearDateTime { get; set; }

    /// <summary>
    /// Text; an empty or unreadable value clears the stored date.
    /// </summary>
    public string? ClearDateTime { get; set; }

    public bool EnabledTrendErrorEvaluation { get; set; }

    public int NumberOfRetries { get; set; }

    public int TotalTimeForRetrying { get; set; }

    public bool IgnoreFailedExecutions { get; set; }
}

/// <summary>
/// The Data of SaveCertificateThreshold: a certificate's expiry thresholds as the certificate edit form sends them.
/// </summary>
public class SaveCertificateThresholdRequest
{
    public bool IsNew { get; set; }

    public int? WarningDays { get; set; }

    public int? ErrorDays { get; set; }

    public string? Description { get; set; }
}
