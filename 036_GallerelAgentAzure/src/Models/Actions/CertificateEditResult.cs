namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of a certificate edit operation.
/// </summary>
public class CertificateEditResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the result message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Gets or sets the certificate ID (for tracking the request).
    /// </summary>
    public required string CertificateId { get; set; }

    /// <summary>
    /// Gets or sets the Amber (warning) threshold in days.
    /// </summary>
    public int? WarningDaysThreshold { get; set; }

    /// <summary>
    /// Gets or sets the Red (error) threshold in days.
    /// </summary>
    public int? ErrorDaysThreshold { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the result was generated.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static CertificateEditResult Succeeded(
        string certificateId,
        string message,
        int warningDaysThreshold,
        int errorDaysThreshold)
    {
        // Both thresholds are non-nullable parameters here, so a success result always has
        // HasThresholdsConfigured set to true.
        return new CertificateEditResult
        {
            Success = true,
            CertificateId = certificateId,
            Message = message,
            WarningDaysThreshold = warningDaysThreshold,
            ErrorDaysThreshold = errorDaysThreshold
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static CertificateEditResult Failed(
        string certificateId,
        string message,
        string? errorMessage = null)
    {
        // A failed edit leaves both thresholds null, so HasThresholdsConfigured is false.
        return new CertificateEditResult
        {
            Success = false,
            CertificateId = certificateId,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    // ==================== Derived Metrics ====================

    /// <summary>
    /// Gets whether thresholds are configured.
    /// </summary>
    public bool HasThresholdsConfigured => WarningDaysThreshold.HasValue && ErrorDaysThreshold.HasValue;
}
