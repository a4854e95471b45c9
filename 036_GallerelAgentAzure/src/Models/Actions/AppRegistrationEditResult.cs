namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Response model for AAD App Registration edit action.
/// Contains result of updating thresholds for an Azure AD application registration.
/// </summary>
public class AppRegistrationEditResult
{
    /// <summary>
    /// Indicates whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Human-readable success or error message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The application's unique identifier (application ID / client ID).
    /// </summary>
    public required string ApplicationId { get; set; }

    /// <summary>
    /// The updated warning threshold in days.
    /// </summary>
    public int? WarningDaysThreshold { get; set; }

    /// <summary>
    /// The updated error threshold in days.
    /// </summary>
    public int? ErrorDaysThreshold { get; set; }

    /// <summary>
    /// Checks if thresholds were successfully updated.
    /// </summary>
    public bool HasThresholdsConfigured => WarningDaysThreshold.HasValue && ErrorDaysThreshold.HasValue;

    /// <summary>
    /// Error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// UTC timestamp when the operation was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful edit result.
    /// </summary>
    public static AppRegistrationEditResult Succeeded(string applicationId, string message, int warningDaysThreshold, int errorDaysThreshold)
    {
        // Non-nullable parameters mean a successful edit always sets both thresholds.
        return new AppRegistrationEditResult
        {
            Success = true,
            ApplicationId = applicationId,
            Message = message,
            WarningDaysThreshold = warningDaysThreshold,
            ErrorDaysThreshold = errorDaysThreshold
        };
    }

    /// <summary>
    /// Creates a failed edit result.
    /// </summary>
    public static AppRegistrationEditResult Failed(string applicationId, string message, string? errorMessage = null)
    {
        return new AppRegistrationEditResult
        {
            Success = false,
            ApplicationId = applicationId,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}
