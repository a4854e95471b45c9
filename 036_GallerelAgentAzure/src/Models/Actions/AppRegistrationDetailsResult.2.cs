namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Response model for AAD App Registration details action.
/// Contains comprehensive information about an Azure AD application registration.
/// </summary>
public class AppRegistrationDetailsResult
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
    /// The application's display name.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// The application's object ID.
    /// </summary>
    public string? ObjectId { get; set; }

    /// <summary>
    /// The tenant ID where the application is registered.
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// The AAD audience type (multi-tenant or not).
    /// </summary>
    public string? SignInAudience { get; set; }

    /// <summary>
    /// The application's identifier URI.
    /// </summary>
    public string? IdentifierUri { get; set; }

    /// <summary>
    /// The application's homepage URL.
    /// </summary>
    public string? Homepage { get; set; }

    /// <summary>
    /// The application's publisher domain.
    /// </summary>
    public string? PublisherDomain { get; set; }

    /// <summary>
    /// Indicates whether the application is disabled.
    /// </summary>
    public bool? Disabled { get; set; }

    /// <summary>
    /// Checks if the application is enabled.
    /// </summary>
    public bool IsEnabled => !Disabled.GetValueOrDefault();

    /// <summary>
    /// The creation timestamp of the application registration.
    /// </summary>
    public DateTimeOffset? CreatedDateTime { get; set; }

    /// <summary>
    /// Number of password credentials (client secrets) on the application.
    /// </summary>
    public int PasswordCredentialCount { get; set; }

    /// <summary>
    /// Number of key credentials (certificates) on the application.
    /// </summary>
    public int KeyCredentialCount { get; set; }

    /// <summary>
    /// Total number of credentials (both password and key credentials).
    /// </summary>
    public int TotalCredentialCount => PasswordCredentialCount + KeyCredentialCount;

    /// <summary>
    /// Checks if the application has any credentials configured.
    /// </summary>
    public bool HasCredentials => PasswordCredentialCount > 0 || KeyCredentialCount > 0;

    /// <summary>
    /// Password credential expiration details.
    /// </summary>
    public List<AppRegistrationCredentialInfo> PasswordCredentials { get; set; } = new();

    /// <summary>
    /// Key credential (certificate) expiration details.
    /// </summary>
    public List<AppRegistrationCredentialInfo> KeyCredentials { get; set; } = new();

    /// <summary>
    /// Number of days before expiration to show WARNING status.
    /// </summary>
    public int? WarningDaysThreshold { get; set; }

    /// <summary>
    /// Number of days before expiration to show ERROR status.
    /// </summary>
    public int? ErrorDaysThreshold { get; set; }

    /// <summary>
    /// Checks if thresholds are configured.
    /// </summary>
    public bool HasThresholdsConfigured => WarningDaysThreshold.HasValue || ErrorDaysThreshold.HasValue;

    /// <summary>
    /// URL to view the application in Azure Portal.
    /// </summary>
    public string? LinkToAzurePortal { get; set; }

    /// <summary>
    /// Status icon for the application based on credential expiration.
    /// </summary>
    public string? StatusIcon { get; set; }

    /// <summary>
    /// Overall status based on credential expiration.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Category name for grouping (e.g., "AAD Apps").
    /// </summary>
    public string? CategoryName { get; set; }

    /// <summary>
    /// Description for display purposes.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// UTC timestamp when the operation was executed.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result with app registration details.
    /// </summary>
    public static AppRegistrationDetailsResult Succeeded(
        string applicationId,
        string message,
        string? displayName = null,
        string? objectId = null,
        string? tenantId = null,
        string? signInAudience = null,
        string? identifierUri = null,
        string? homepage = null,
        string? publisherDomain = null,
        bool? disabled = null,
        DateTimeOffset? createdDateTime = null,
        int passwordCredentialCount = 0,
        int keyCredentialCount = 0,
        List<AppRegistrationCredentialInfo>? passwordCredentials = null,
        List<AppRegistrationCredentialInfo>? keyCredentials = null,
        int? warningDaysThreshold = null,
        int? errorDaysThreshold = null,
        string? linkToAzurePortal = null,
        string? statusIcon = null,
        string? status = null,
        string? categoryName = null,
        string? description = null)
    {
        // Null credential lists become empty ones, but the count parameters are stored as passed
        // and are not checked against the list lengths.
        return new AppRegistrationDetailsResult
        {
            Success = true,
            ApplicationId = applicationId,
            Message = message,
            DisplayName = displayName,
            ObjectId = objectId,
            TenantId = tenantId,
            SignInAudience = signInAudience,
            IdentifierUri = identifierUri,
            Homepage = homepage,
            PublisherDomain = publisherDomain,
            Disabled = disabled,
            CreatedDateTime = createdDateTime,
            PasswordCredentialCount = passwordCredentialCount,
            KeyCredentialCount = keyCredentialCount,
            PasswordCredentials = passwordCredentials ?? new(),
            KeyCredentials = keyCredentials ?? new(),
            WarningDaysThreshold = warningDaysThreshold,
            ErrorDaysThreshold = errorDaysThreshold,
            LinkToAzurePortal = linkToAzurePortal,
            StatusIcon = statusIcon,
            Status = status,
            CategoryName = categoryName,
            Description = description
        };
    }

    /// <summary>
    /// Creates a failed result with error information.
    /// </summary>
    public static AppRegistrationDetailsResult Failed(string applicationId, string message, string? errorMessage = null)
    {
        // Counts stay 0 on failure, so HasCredentials is false and IsEnabled is true whatever the
        // real application has.
        return new AppRegistrationDetailsResult
        {
            Success = false,
            ApplicationId = applicationId,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}

/// <summary>
/// Represents credential (certificate or client secret) expiration information.
/// </summary>
public class AppRegistrationCredentialInfo
{
    /// <summary>
    /// The key ID of the credential.
    /// </summary>
    public required string KeyId { get; set; }

    /// <summary>
    /// Display name of the credential.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Type of credential: "Password" or "Certificate".
    /// </summary>
    public string? CredentialType { get; set; }

    /// <summary>
    /// Start date/time of the credential's validity period.
    /// </summary>
    public DateTimeOffset? StartDateTime { get; set; }

    /// <summary>
    /// End date/time of the credential's validity period.
    /// </summary>
    public DateTimeOffset? EndDateTime { get; set; }

    /// <summary>
    /// Checks if the credential has expired.
    /// </summary>
    public bool IsExpired => EndDateTime.HasValue && EndDateTime.Value <= DateTimeOffset.UtcNow;

    /// <summary>
    /// Number of days until expiration (null if no end date).
    /// </summary>
    public int? DaysUntilExpiration => EndDateTime.HasValue
        ? (int)(EndDateTime.Value - DateTimeOffset.UtcNow).TotalDays
        : null;

    /// <summary>
    /// Hint about the credential.
    /// </summary>
    public string? Hint { get; set; }
}
