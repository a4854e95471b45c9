/*
 * Reports one app registration's identity, sign-in settings, credentials and expiry thresholds,
 * built through Succeeded or Failed. Credential counts and credential lists are independent
 * fields: Succeeded stores both as given without deriving one from the other, and HasCredentials
 * and TotalCredentialCount read only the counts. IsEnabled treats an unknown Disabled as enabled,
 * and HasThresholdsConfigured is true when either threshold has a value. Status, StatusIcon,
 * CategoryName and Description are plain text supplied by the caller; nothing here computes them.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an App Registration details retrieval.
/// </summary>
public class AppRegistrationDetailsResult
{
    /// <summary>
    /// Indicates whether the operation succeeded or failed.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// A human-readable status message describing the result.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// The application (client) ID of the App Registration.
    /// </summary>
    public required string ApplicationId { get; set; }

    /// <summary>
    /// The display name of the App Registration.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// The object ID of the application object in Microsoft Entra ID.
    /// </summary>
    public string? ObjectId { get; set; }

    /// <summary>
    /// The tenant ID where the App Registration is registered.
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// The sign-in audience of the App Registration.
    /// </summary>
    public string? SignInAudience { get; set; }

    /// <summary>
    /// The identifier URIs for the application.
    /// </summary>
    public string? IdentifierUri { get; set; }

    /// <summary>
    /// The home page URL of the application.
    /// </summary>
    public string? Homepage { get; set; }

    /// <summary>
    /// The publisher domain of the application.
    /// </summary>
    public string? PublisherDomain { get; set; }

    /// <summary>
    /// Indicates whether the service principal is disabled.
    /// </summary>
    public bool? Disabled { get; set; }

    /// <summary>
    /// Indicates whether the App Registration is enabled.
    /// </summary>
    public bool IsEnabled => !Disabled.GetValueOrDefault();

    /// <summary>
    /// Indicates whether the App Registration has any credentials.
    /// </summary>
    public bool HasCredentials => PasswordCredentialCount > 0 || KeyCredentialCount > 0;

    /// <summary>
    /// Indicates whether warning and error thresholds are configured.
    /// </summary>
    public bool HasThresholdsConfigured => WarningDaysThreshold.HasValue || ErrorDaysThreshold.HasValue;

    /// <summary>
    /// The date and time when the App Registration was created.
    /// </summary>
    public DateTimeOffset? CreatedDateTime { get; set; }

    /// <summary>
    /// Number of password credentials configured.
    /// </summary>
    public int PasswordCredentialCount { get; set; }

    /// <summary>
    /// Number of key (certificate) credentials configured.
    /// </summary>
    public int KeyCredentialCount { get; set; }

    /// <summary>
    /// Details of password credentials.
    /// </summary>
    public List<AppRegistrationCredentialInfo> PasswordCredentials { get; set; } = new();

    /// <summary>
    /// Details of key (certificate) credentials.
    /// </summary>
    public List<AppRegistrationCredentialInfo> KeyCredentials { get; set; } = new();

    /// <summary>
    /// Total number of credentials configured.
    /// </summary>
    public int TotalCredentialCount => PasswordCredentialCount + KeyCredentialCount;

    /// <summary>
    /// The warning days threshold for credential expiration.
    /// </summary>
    public int? WarningDaysThreshold { get; set; }

    /// <summary>
    /// The error days threshold for credential expiration.
    /// </summary>
    public int? ErrorDaysThreshold { get; set; }

    /// <summary>
    /// A URL to the application in the Azure Portal.
    /// </summary>
    public string? LinkToAzurePortal { get; set; }

    /// <summary>
    /// The status icon representing the App Registration's status.
    /// </summary>
    public string? StatusIcon { get; set; }

    /// <summary>
    /// The current status of the App Registration.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// The category name for the App Registration.
    /// </summary>
    public string? CategoryName { get; set; }

    /// <summary>
    /// A description of the App Registration status.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Detailed error information (populated on failure).
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Creates a result instance for successful details retrieval.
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
        // Example: passwordCredentialCount 2 and keyCredentialCount 1 give TotalCredentialCount 3
        // and HasCredentials true even if both lists are null and become empty, while counts of 0
        // with non-empty lists give HasCredentials false. warningDaysThreshold 30 with no
        // errorDaysThreshold still makes HasThresholdsConfigured true. A null or false disabled
        // gives IsEnabled true; only true gives false. Null lists are replaced with empty ones,
        // and non-null lists are stored as the same instances.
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
    /// Creates a result instance for a failed details retrieval operation.
    /// </summary>
    public static AppRegistrationDetailsResult Failed(
        string applicationId,
        string message,
        string? errorMessage = null)
    {
        // Only the ID, message and error text are set, so on a failure IsEnabled reads true from
        // the null Disabled, HasCredentials and HasThresholdsConfigured read false,
        // TotalCredentialCount is 0, and both credential lists are the empty initializer lists;
        // check Success before relying on these values.
        return new AppRegistrationDetailsResult
        {
            Success = false,
            ApplicationId = applicationId,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// Gets the timestamp when the details were retrieved.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
}
